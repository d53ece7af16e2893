// Stand-in for Windows' launcher: writes the URI it is given to standard output.
namespace Windows.System
{
    public static class Launcher
    {
        /// <summary>
        /// Launches nothing and always returns true, unlike Windows.
        /// </summary>
        public static Task<bool> LaunchUriAsync(Uri uri)
        {
            Console.WriteLine("Launch " + uri.OriginalString);
            return Task.FromResult(true);
        }
    }
}
