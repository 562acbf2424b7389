/*
 * Helpers for the app's storage and debugging: the full path of the config file in the per-user
 * local data folder, writing a whole text file, and debug-output lines tagged with the app's name.
 */
using System.IO;
using System.Threading.Tasks;
using Windows.Storage;

namespace ValvoTor
{
    public static class FileUtils
    {
        /// <summary>
        /// config.json in the app's local folder.
        /// </summary>
        public static string GetConfigPath()
        {
            return Path.Combine(ApplicationData.Current.LocalFolder.Path, "config.json");
        }

        public static Task WriteFileAsync(string path, string text)
        {
            // Creates the file or overwrites all of it; the folder must already exist.
            return File.WriteAllTextAsync(path, text);
        }
    }

    public static class Utils
    {
        public static void Log(string text)
        {
            System.Diagnostics.Debug.WriteLine($"ValvoTor: {text}");
        }
    }
}
