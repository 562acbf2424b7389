/*
 * Keeps the app's version settings in a static string dictionary that is saved as JSON at a fixed
 * path. ReadConfigAsync must run first: it loads the file or, if the file is missing, unreadable
 * or malformed, builds defaults, so afterwards the keys currentVersionId, compatibilityVersionId
 * and isPending are always present. The getters and setters only touch the in-memory dictionary,
 * and WriteConfigAsync saves the whole dictionary back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.ReactNative.Managed;
using Microsoft.ReactNative;
using Windows.Storage;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;


namespace ValvoTor
{
    public static class Config
    {
        /// <summary>
        /// The path is resolved once, when the class is first used.
        /// </summary>
        private static string configPath = FileUtils.GetConfigPath();

        /// <summary>
        /// Stays null until ReadConfigAsync completes; every getter and setter dereferences it, so
        /// calling one earlier throws NullReferenceException.
        /// </summary>
        private static Dictionary<string, string> config;

        public static IAsyncAction ReadConfigAsync()
        {
            return AsyncInfo.Run(async cancellationToken =>
            {
                try
                {
                    // A missing file goes straight to the defaults below, and read failures reach
                    // them through the catch blocks.
                    if (File.Exists(configPath))
                    {

                        var storageFile = await Windows.Storage.StorageFile.GetFileFromPathAsync(configPath);
                        var text = await Windows.Storage.FileIO.ReadTextAsync(storageFile);
                        Utils.Log($"Read {configPath}: {text}");
                        // A file holding JSON null falls through to the defaults, as does a
                        // non-string value, which throws JsonException.
                        config = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(text);
                        // A key the read file lacks, as in one written by an older version, gets
                        // its default.
                        if (config != null)
                        {
                            config.TryAdd("currentVersionId", "");
                            config.TryAdd("compatibilityVersionId", "");
                            config.TryAdd("isPending", "false");
                            return;
                        }
                    }
                }
                catch (Newtonsoft.Json.JsonException e)
                {
                    Utils.Log($"Error parsing config.json: {e.Message}");
                }
                catch (Exception e)
                {
                    Utils.Log($"Error reading config.json: {e.Message}");
                }

                // Create Default Config
                config = new Dictionary<string, string>();
                // These must match the TryAdd keys above; a new key belongs in both places, or its
                // getter throws KeyNotFoundException for one of the two paths.
                config.Add("currentVersionId", "");
                config.Add("compatibilityVersionId", "");
                config.Add("isPending", "false");
                Utils.Log($"Creating default config: {Newtonsoft.Json.JsonConvert.SerializeObject(config)}");

            });
        }

        public static IAsyncAction WriteConfigAsync()
        {
            return AsyncInfo.Run(async cancellationToken =>
            {
                // Overwrites the file with every key in memory, including keys kept from the read
                // file that this class never uses.
                await FileUtils.WriteFileAsync(configPath, Newtonsoft.Json.JsonConvert.SerializeObject(config));
            });
        }

        public static void SetCompatibilityVersion([In] string version)
        {
            // Changes memory only; the value reaches disk on the next WriteConfigAsync.
            config["compatibilityVersionId"] = version;
        }

        public static string GetCompatibilityVersion()
        {
            return config["compatibilityVersionId"];
        }

        public static void SetCurrentVersion([In] string version)
        {
            config["currentVersionId"] = version;
        }

        public static string GetCurrentVersion()
        {
            return config["currentVersionId"];
        }

        public static void SetNotPending()
        {
            config["isPending"] = "false";
        }

        public static bool ConfigExists()
        {
            // Checks the disk only, so it returns true even for a file that ReadConfigAsync
            // rejected and replaced with defaults.
            return File.Exists(configPath);
        }
    }
}
