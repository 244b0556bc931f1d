// Stand-in for the host program's FileAndPathNameHelper (Garlavia.Melmedor.Infrastructure); not the real one.
using System.Text;

namespace Garlavia.Melmedor.Infrastructure
{
    public static class FileAndPathNameHelper
    {
        private const string InvalidFileNameCharacters = "\\/:*?\"<>|";

        /// <summary>
        /// Replaces each character that a Windows file name cannot hold (control characters and
        /// \ / : * ? " &lt; &gt; |) with the given character. Null gives an empty string.
        /// </summary>
        public static string StringToFileName(string name, char replacement)
        {
            var fileName = new StringBuilder(name ?? string.Empty);
            for (var i = 0; i < fileName.Length; i++)
            {
                if (fileName[i] < ' ' || InvalidFileNameCharacters.IndexOf(fileName[i]) >= 0)
                {
                    fileName[i] = replacement;
                }
            }

            return fileName.ToString();
        }
    }
}
