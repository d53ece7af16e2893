/*
 * Appends lines stamped with the sortable local time to NixBackgroundTask.log in the app's local
 * folder, writing exceptions in full through ToString.
 */
using Windows.Storage;

namespace Utility.Logger
{
    public static class Logger
    {
        public static void LogMessage(string message)
        {
            File.AppendAllText(Path.Combine(ApplicationData.Current.LocalFolder.Path, "NixBackgroundTask.log"), DateTime.Now.ToString("s") + " " + message + Environment.NewLine);
        }

        public static void LogException(Exception ex)
        {
            LogMessage(ex.ToString());
        }
    }
}
