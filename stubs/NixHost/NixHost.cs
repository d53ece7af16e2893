// Stand-in for the hosts (arguments: MDM URL, customer ID, device ID): the MDM's settings, the Nix app's call,
// and Windows firing the push trigger for each line of input, or the maintenance trigger for "maintenance".
using NixBackgroundTask;
using Windows.ApplicationModel.Background;
using Windows.Networking.PushNotifications;
using Windows.Storage;

ApplicationDataContainer localSettings = ApplicationData.Current.LocalSettings;
ApplicationDataContainer settings = localSettings.CreateContainer("Managed.App.Settings");
settings.Values["MDMUrl"] = args[0];
settings.Values["CustomerID"] = args[1];
settings.Values["DeviceID"] = args[2];

new BackgroundHelper().InitPushNotification(args[0], args[1], args[2]);
Console.WriteLine("ChannelUri: " + localSettings.Values["ChannelUri"]);
Console.WriteLine("Tasks: " + string.Join(", ", BackgroundTaskRegistration.AllTasks.Values.Select(task => task.EntryPoint)));

string line;
while ((line = Console.ReadLine()) != null)
{
    if (line == "maintenance")
    {
        BackgroundTaskRegistration.Fire<MaintenanceTrigger>(null);
    }
    else
    {
        BackgroundTaskRegistration.Fire<PushNotificationTrigger>(new RawNotification(line));
    }
}
Console.WriteLine("ChannelUri: " + localSettings.Values["ChannelUri"]);
