// Stand-in for the host program's IApplicationSettings (Garlavia.Melmedor.Infrastructure); not the real one.
namespace Garlavia.Melmedor.Infrastructure.Services.ApplicationSettings
{
    /// <summary>
    /// Named string settings shared by the host and its drivers.
    /// </summary>
    public interface IApplicationSettings
    {
        /// <summary>A setting that does not exist reads as null.</summary>
        string this[string key] { get; set; }

        bool SettingExists(string key);

        void SaveSettings();
    }
}
