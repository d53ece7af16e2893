/*
 * Fetches the app's push channel, reads server URL, customer and device IDs from the managed
 * settings and hands them to BackgroundHelper.ExecuteChannelOperation. A deferral is taken because
 * async void Run returns at its first unfinished await. Absent settings make the indexing throw,
 * which is logged.
 */
using System;
using Windows.ApplicationModel.Background;
using Windows.Networking.PushNotifications;
using Windows.Storage;
using Utility.Logger;

namespace NixBackgroundTask
{
    public sealed class PushNotificationMaintenanceTask : IBackgroundTask
    {
        // called from OS on the maintenance trigger: posts a changed channel URI to the MDM
        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            BackgroundTaskDeferral deferral = taskInstance.GetDeferral();
            try
            {
                PushNotificationChannel channel = await PushNotificationChannelManager.CreatePushNotificationChannelForApplicationAsync();
                IDictionary<string, object> settings = Utility.Common.Utility.GetManagedSettings();

                new BackgroundHelper().ExecuteChannelOperation(channel, (string)settings["MDMUrl"], (string)settings["CustomerID"], (string)settings["DeviceID"]);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            // Ends the deferral after success or after a logged failure alike.
            deferral.Complete();
        }
    }
}
