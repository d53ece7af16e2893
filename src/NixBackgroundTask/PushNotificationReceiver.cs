/*
 * Handles raw push notifications delivered to the background task. Run parses the notification
 * content into a key-to-list dictionary and reads the notification type and job ID. It then calls
 * LaunchSureVideo, launches an installer URI built from the ResponseData field, or deletes the
 * local settings container and the stored channel URI. A deferral keeps the task alive across the
 * awaited launches until the end of Run.
 */
using System;
using Windows.ApplicationModel.Background;
using Windows.Networking.PushNotifications;
using Windows.Storage;
using Utility.Common;
using Utility.Logger;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace NixBackgroundTask
{
    public sealed class PushNotificationReceiver : IBackgroundTask
    {
        // called from OS to launch background task
        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            // Run is async void, so the deferral is what keeps the task running past its first
            // await until Complete is called.
            BackgroundTaskDeferral deferral = taskInstance.GetDeferral();
            taskInstance.Canceled += TaskInstance_Canceled;
            RawNotification psdetails = (RawNotification)taskInstance.TriggerDetails;

            // A null TriggerDetails leaves nothing to do except complete the deferral.
            if (psdetails != null)
            {
                string notification = psdetails.Content;
                    
                Dictionary<string, List<string>> notificationDict = new Dictionary<string, List<string>>();

                // DomView receives the empty dictionary and the payload, and the keys below are
                // read from that dictionary afterwards.
                Utility.Common.Utility.DomView(notificationDict, notification);

                string NotificationType = Utility.Common.Utility.GetKeyValue(notificationDict, "ResponseNotificationType");

                // A blank or missing type, or any type not matched below, does nothing.
                if (!string.IsNullOrWhiteSpace(NotificationType))
                {
                    string JobID = Utility.Common.Utility.GetKeyValue(notificationDict, "ResponseJobID");

                    switch (NotificationType)
                    {
                        case "LaunchApplication":
                            {
                                // The launch result is ignored, and the job is reported only after
                                // the launch attempt.
                                await LaunchSureVideo();

                                Utility.Common.Utility.SendResponseToMDM(JobID);

                                Logger.LogMessage("Application Launched From PushNotification");
                            }
                            break;
                        case "InstallApplication":
                            {
                                Logger.LogMessage("Install Application Initiated From PushNotification");
                                // Here the job is reported before the installer is launched, so
                                // the response goes out whether or not the launch succeeds.
                                Utility.Common.Utility.SendResponseToMDM(JobID);

                                string DataToBeSearched = Utility.Common.Utility.GetKeyValue(notificationDict, "ResponseData");

                                await LaunchApplication(DataToBeSearched);

                                Logger.LogMessage("Installer Launched From PushNotification");
                            }
                            break;
                        case "DeleteDevice":
                            {
                                // No response is sent for this type.
                                DeleteContainer();
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            deferral.Complete();
        }

        private void DeleteContainer()
        {
            try
            {
                ApplicationData.Current.LocalSettings.DeleteContainer("Managed.App.Settings");
                // Removing ChannelUri makes the next BackgroundHelper.ExecuteChannelOperation see
                // no stored URI and post the channel again.
                ApplicationData.Current.LocalSettings.Values.Remove("ChannelUri");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        private void TaskInstance_Canceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            Logger.LogMessage("Task cancled");
        }

        private async Task<bool> LaunchSureVideo()
        {
            try
            {
                var uri = new Uri(@"calnevan-surevideotask://MainPage");

                return await Windows.System.Launcher.LaunchUriAsync(uri);
            }
            catch (Exception)
            {
            }
            // Any exception from building the URI or launching it yields false instead of
            // propagating.
            return false;
        }

        private async Task<bool> LaunchApplication(string Url)
        {
            // A null ResponseData concatenates as an empty string, which leaves only the scheme
            // prefix.
            var uri = new Uri("calnevan.nix://" + Url);

            return await Windows.System.Launcher.LaunchUriAsync(uri);
        }
    }
}
