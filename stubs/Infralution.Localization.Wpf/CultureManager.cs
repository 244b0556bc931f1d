// Stand-in for Infralution's CultureManager (Infralution.Localization.Wpf); not the real one.
using System.Globalization;

namespace Infralution.Localization.Wpf
{
    /// <summary>
    /// The UI culture the application shows: the calling thread's UI culture.
    /// </summary>
    public static class CultureManager
    {
        public static CultureInfo UICulture
        {
            get { return CultureInfo.CurrentUICulture; }
        }
    }
}
