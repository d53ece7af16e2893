/*
 * xUnit tests that drive BackgroundHelper and the background tasks through the Windows stubs. A
 * stub MDM server, started once, records each post in a static list. Every test starts from
 * freshly registered tasks and managed settings, and pushes are simulated by firing the registered
 * triggers. Assertions placed right after a Fire rely on the stubbed awaits completing at once.
 */
using NixBackgroundTask;
using Windows.ApplicationModel.Background;
using Windows.Networking.PushNotifications;
using Windows.Storage;
using Xunit;
using static Utility.Common.Utility;

public class JobTests
{
    private const string Mdm = "http://127.0.0.1:18631";
    /// <summary>
    /// Static because the server's callback is bound once in the static constructor, while xUnit
    /// builds a new instance for each test.
    /// </summary>
    private static readonly List<string> posts = new();
    private readonly StringWriter output = new();
    private readonly ApplicationDataContainer localSettings = ApplicationData.Current.LocalSettings;
    /// <summary>
    /// The stub channel lasts for the whole process, so this matches the URI BackgroundHelper
    /// receives.
    /// </summary>
    private readonly string channelUri = PushNotificationChannelManager.CreatePushNotificationChannelForApplicationAsync().Result.Uri;
    private string ChannelPost => "/PushNotificationHandler ChannelUri=" + channelUri + " CustomerID=C1 DeviceID=D1";

    static JobTests()
    {
        MdmServer.Start(Mdm + "/", posts.Add);
    }

    public JobTests()
    {
        posts.Clear();
        Console.SetOut(output);
        // The stub registry is static, so without this, tasks registered by earlier tests would
        // fire again alongside the new ones.
        new BackgroundHelper().UnRegisterAllTask();
        // Dropping the saved ChannelUri makes the InitPushNotification below treat the channel as
        // new and post it, so each test begins with that one post recorded.
        localSettings.Values.Clear();
        ApplicationDataContainer managed = localSettings.CreateContainer("Managed.App.Settings");
        managed.Values["MDMUrl"] = Mdm;
        managed.Values["CustomerID"] = "C1";
        managed.Values["DeviceID"] = "D1";
        new BackgroundHelper().InitPushNotification(Mdm, "C1", "D1");
    }

    private static void Push(string type, string data = "")
    {
        BackgroundTaskRegistration.Fire<PushNotificationTrigger>(new RawNotification("<NixMessage><ResponseNotificationType>" + type
            + "</ResponseNotificationType><ResponseJobID>7</ResponseJobID>" + data + "</NixMessage>"));
    }

    [Fact]
    public void StartPostsNewChannelOnceAndRegistersBothTasksOnce()
    {
        // This second call sees an unchanged URI and posts nothing more.
        new BackgroundHelper().InitPushNotification(Mdm, "C1", "D1");
        Assert.Equal(new[] { ChannelPost }, posts);
        Assert.Equal(channelUri, localSettings.Values["ChannelUri"]);
        Assert.Equal(new[] { "NixBackgroundTask.PushNotificationMaintenanceTask", "NixBackgroundTask.PushNotificationReceiver" },
            BackgroundTaskRegistration.AllTasks.Values.Select(task => task.EntryPoint).Order());

        localSettings.Values.Clear();
        // The stub server answers Refused to an empty CustomerID; the post is still recorded, but
        // the URI must stay unsaved.
        new BackgroundHelper().InitPushNotification(Mdm, "", "D1");
        Assert.Equal(2, posts.Count);
        Assert.Null(localSettings.Values["ChannelUri"]);
    }

    [Fact]
    public void LaunchApplicationLaunchesSureVideoAndAnswersJob()
    {
        Push("LaunchApplication");
        Assert.Equal("Launch calnevan-surevideotask://MainPage", output.ToString().Trim());
        Assert.Equal("/JobResponse JobID=7 CustomerID=C1 DeviceID=D1", posts.Last());
    }

    [Fact]
    public void InstallApplicationAnswersJobAndLaunchesInstaller()
    {
        Push("InstallApplication", "<ResponseData>SureLock</ResponseData>");
        Assert.Equal("/JobResponse JobID=7 CustomerID=C1 DeviceID=D1", posts.Last());
        Assert.Equal("Launch calnevan.nix://SureLock", output.ToString().Trim());
    }

    [Fact]
    public void DeleteDeviceWipesSettingsSoJobsAnswerNothing()
    {
        Push("DeleteDevice");
        Assert.Empty(localSettings.Containers);
        Assert.Null(localSettings.Values["ChannelUri"]);

        Push("LaunchApplication");
        // The single post is still the constructor's channel post, so neither push sent a job
        // response once the managed settings were gone.
        Assert.Single(posts);
    }

    [Fact]
    public void MaintenancePostsAndSavesChangedChannel()
    {
        // A differing saved URI makes the maintenance task see a changed channel.
        localSettings.Values["ChannelUri"] = "stale";
        BackgroundTaskRegistration.Fire<MaintenanceTrigger>(null);
        Assert.Equal(ChannelPost, posts.Last());
        Assert.Equal(channelUri, localSettings.Values["ChannelUri"]);
    }

    [Fact]
    public void UnRegisterAllTaskRemovesRegistrations()
    {
        new BackgroundHelper().UnRegisterAllTask();
        Assert.Empty(BackgroundTaskRegistration.AllTasks);
    }

    [Fact]
    public void DomViewSkipsContentThatIsNotXml()
    {
        Dictionary<string, List<string>> values = new();
        DomView(values, "LaunchApplication");
        Assert.Empty(values);
    }
}
