// Stand-in for the host program's ICommonDialogService (Garlavia.Melmedor.Infrastructure); not the real one.
using System.Windows;

namespace Garlavia.Melmedor.Infrastructure.Services
{
    /// <summary>
    /// The host's common dialogs. Call on the UI thread.
    /// </summary>
    public interface ICommonDialogService
    {
        MessageBoxResult ShowMessageBox(Window owner, string message, string title, MessageBoxButton button, MessageBoxImage image);

        MessageBoxResult ShowMessageBox(Window owner, string message, string title, MessageBoxImage image);

        /// <summary>
        /// Shows a folder picker starting at folderName; on OK sets folderName and returns true.
        /// </summary>
        bool ShowBrowseForFolderDialog(ref string folderName, string message);

        /// <summary>
        /// Shows a file open picker with the given filter ("AS950|*.as9"); on OK sets fileName and
        /// returns true.
        /// </summary>
        bool ShowOpenFileDialog(ref string fileName, string filter);
    }
}
