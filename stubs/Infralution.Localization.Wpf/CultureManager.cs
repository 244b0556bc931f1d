// Stand-in for Infralution's CultureManager (Infralution.Localization.Wpf); not the real one.
using System.Globalization;

namespace Infralution.Localization.Wpf
{
    /// <summary>
    /// The UI culture the application shows; until set, the current thread's UI culture.
    /// </summary>
    public static class CultureManager
    {
        private static CultureInfo _uiCulture;

        public static CultureInfo UICulture
        {
            get { return _uiCulture ?? CultureInfo.CurrentUICulture; }
            set { _uiCulture = value; }
        }
    }
}
