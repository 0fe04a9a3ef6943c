/*
 * Works out the program's data folders under the machine-wide and per-user application data
 * folders, in a MitaTo subfolder named after ApplicationName. The paths are worked out again on
 * each read, so changing ApplicationName moves them.
 */
using System;
using System.IO;

namespace dotTime
{
    /// <summary>
    /// The application's name and its data folders.
    /// </summary>
    public static class ApplicationSettings
    {
        public static string ApplicationName { get; set; } = "TimeSummit";

        public static string CommonPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MitaTo", ApplicationName);

        public static string UserPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MitaTo", ApplicationName);

        public static string ApplicationDataPath => CommonPath;

        public static void CreateApplicationDataPath()
        {
            Directory.CreateDirectory(CommonPath);
            Directory.CreateDirectory(UserPath);
        }
    }
}
