// Stand-in for the host program's DefaultSettings (Garlavia.Melmedor.Infrastructure); not the real one.
using System;
using System.IO;

namespace Garlavia.Melmedor.Infrastructure.Services.ApplicationSettings
{
    /// <summary>
    /// The host's default folders. When the environment variable MELMEDOR_HOME names a folder,
    /// it is the application folder and its "Data" subfolder the data folder.
    /// </summary>
    public static class DefaultSettings
    {
        public const string HomeVariable = "MELMEDOR_HOME";

        /// <summary>Where the host keeps its own files, such as the settings file.</summary>
        public static string GetApplicationFolder()
        {
            var home = Environment.GetEnvironmentVariable(HomeVariable);
            return string.IsNullOrEmpty(home)
                       ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Garlavia", "Melmedor")
                       : home;
        }

        /// <summary>Where data files go unless the user chose another folder.</summary>
        public static string GetDefaultDataFolder()
        {
            var home = Environment.GetEnvironmentVariable(HomeVariable);
            return string.IsNullOrEmpty(home)
                       ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Melmedor Data")
                       : Path.Combine(home, "Data");
        }
    }
}
