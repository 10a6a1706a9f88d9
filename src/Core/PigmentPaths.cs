/*
 * Resolves the per-user folder where the plugin keeps its data and makes sure the folder exists
 * before returning its path. On macOS the path is built from the HOME variable under
 * Library/Application Support. Elsewhere it is built from the roaming application-data folder
 * under Grasshopper.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace PigmentsCore.Core
{
    public static class PigmentPaths
    {
        public static string GetOrCreateApplicationDataPath()
        {
            // Check if running on macOS
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                // Use Library/Application Support for macOS
                string home = Environment.GetEnvironmentVariable("HOME")!;
                // The HOME value is only checked here, after the null-forgiving read, so an unset
                // or empty variable throws instead of producing a relative path.
                if (string.IsNullOrEmpty(home))
                    throw new InvalidOperationException("Cannot determine home directory on macOS.");

                string appPath = Path.Combine(home, "Library", "Application Support", "PigMent");
                // CreateDirectory also succeeds on an existing folder; the Exists check only skips
                // that call.
                if (!Directory.Exists(appPath))
                {
                    Directory.CreateDirectory(appPath);
                }
                return appPath;
            }
            else
            {
                // Windows (or non-macOS) uses AppData
                string appPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Grasshopper",
                    "PigMents"
                );
                if (!Directory.Exists(appPath))
                {
                    Directory.CreateDirectory(appPath);
                }
                return appPath;
            }
        }
    }
}
