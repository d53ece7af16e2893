/*
 * Sets up the app's push channel and the background tasks that serve it. InitPushNotification gets
 * a channel and passes it to ExecuteChannelOperation, which posts a changed channel URI to the
 * server handler and stores it in local settings under "ChannelUri" only after a success reply. It
 * then registers a push-triggered task and a recurring maintenance task. Registration is skipped
 * for a name that is already registered, so repeated calls add no duplicates. UnRegisterAllTask
 * removes both tasks by the same names.
 */
using Windows.ApplicationModel.Background;
using Windows.Networking.PushNotifications;
using Utility.Logger;
using Utility.Common;
using System;
using Windows.Storage;

namespace NixBackgroundTask
{
    // helper class used to Initialize PushNotification and Register background tasks
    public sealed class BackgroundHelper
    {
        public BackgroundHelper() { }

        /// <summary>
        /// The task names are how existing registrations are found and removed, and each entry
        /// point is the full class name the system loads to run that task.
        /// </summary>
        private static string PushNotificationTaskName = "NixBackgroundTaskPushNotificationTask";
        private static string PushNotificationEntryPoint = "NixBackgroundTask.PushNotificationReceiver";

        private static string PushNotificationMaintenanceTaskName = "NixBackgroundTaskPushNotificationMaintenanceTask";
        private static string PushNotificationMaintenanceEntryPoint = "NixBackgroundTask.PushNotificationMaintenanceTask";

        /// <summary>
        /// MaintenanceTrigger takes its freshness time in minutes, so 14400 / 60 = 240 hours, and
        /// the maintenance task runs about every ten days.
        /// </summary>
        private static uint MaintenanceInterval = 14400;

        public async void InitPushNotification(string mdmUrl, string customerID, string deviceID)
        {
            try
            {
                PushNotificationChannel channel = await PushNotificationChannelManager.CreatePushNotificationChannelForApplicationAsync();

                ExecuteChannelOperation(channel, mdmUrl, customerID, deviceID);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            // These calls come after the try/catch, so both tasks are registered even when channel
            // creation or the URI update throws.
            RegisterPushNotificationTask();
            RegisterPushNotificationMaintenanceTask();
        }

        public void ExecuteChannelOperation(PushNotificationChannel channel, string mdmUrl, string customerID, string deviceId)
        {
            try
            {
                string currentUri = GetCurrentUri();
                string channelUri = channel.Uri;

                // A null stored URI, as on first run or after PushNotificationReceiver removes it,
                // always differs from the channel URI, so the channel is posted; an unchanged URI
                // skips the network call.
                if (currentUri != channelUri)
                {
                    // The URI is saved only when the reply matches this exact text, so a failed
                    // post keeps the old value and the next call posts again.
                    if (Utility.Common.Utility.PostToPushNotificationHandler(channelUri, mdmUrl, customerID, deviceId)
                        .Equals("PushNotification Uri Updated Succesfully"))
                    {
                        UpdateUri(channelUri);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private string GetCurrentUri()
        {
            try
            {
                // A missing, blank or non-string value, or a read that throws, all lead to a null
                // return.
                string channelUri = (string)ApplicationData.Current.LocalSettings.Values["ChannelUri"];
                if (!string.IsNullOrWhiteSpace(channelUri))
                {
                    return channelUri;
                }
            }
            catch (Exception)
            {
                return null;
            }
            
            return null;
        }
       
        private void UpdateUri(string uri)
        {
            ApplicationData.Current.LocalSettings.Values["ChannelUri"] = uri;
        }

        private void RegisterPushNotificationTask()
        {
            IBackgroundTrigger pushNotificationTrigger = new PushNotificationTrigger();

            RegisterBackgroundTask(PushNotificationTaskName,
                                    PushNotificationEntryPoint,
                                    pushNotificationTrigger, null);
        }

        private void RegisterPushNotificationMaintenanceTask()
        {
            // Passing false makes the trigger recurring rather than one-shot.
            IBackgroundTrigger pushNotificationTrigger = new MaintenanceTrigger(MaintenanceInterval, false);

            // The system runs the maintenance task only while internet access is available.
            SystemCondition pushNotificationCondition = new SystemCondition(SystemConditionType.InternetAvailable);

            RegisterBackgroundTask(PushNotificationMaintenanceTaskName,
                                    PushNotificationMaintenanceEntryPoint,
                                    pushNotificationTrigger, pushNotificationCondition);
        }

        public void UnRegisterAllTask()
        {
            UnRegisterTask(PushNotificationTaskName);
            UnRegisterTask(PushNotificationMaintenanceTaskName);
        }

        public void UnRegisterTask(string taskName)
        {
            //Loop through all the tasks
            foreach (var task in BackgroundTaskRegistration.AllTasks)
            {
                if (task.Value.Name == taskName)
                {
                    // Passing true also cancels a running instance, and every registration with
                    // this name is removed, not just the first.
                    task.Value.Unregister(true);
                }
            }
        }

        //To register task
        private async void RegisterBackgroundTask(string taskName, string entryPoint, IBackgroundTrigger trigger, IBackgroundCondition condition)
        {
            try
            {
                bool isRegistered = false;

                // A registration with the same name means nothing further is done, which keeps one
                // registration per name across calls.
                foreach (var task in BackgroundTaskRegistration.AllTasks)
                {
                    if (task.Value.Name == taskName)
                    {
                        isRegistered = true;
                        break;
                    }
                }

                if (!isRegistered)
                {
                    // Access is requested only when a task is actually about to be registered.
                    var accessStatus = await BackgroundExecutionManager.RequestAccessAsync();

                    switch (accessStatus)
                    {
                        // Denied or unspecified access skips registration without logging; any
                        // other status, including ones not listed here, goes on to build and
                        // register the task.
                        case BackgroundAccessStatus.DeniedByUser:
                        case BackgroundAccessStatus.Unspecified:
                            break;
                        default:
                            {
                                var builder = new BackgroundTaskBuilder();
                                builder.Name = taskName;
                                builder.TaskEntryPoint = entryPoint;
                                builder.SetTrigger(trigger);
                                // The push task passes null here and gets no condition.
                                if (condition != null)
                                {
                                    builder.AddCondition(condition);
                                }
                                builder.Register();
                            }
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
