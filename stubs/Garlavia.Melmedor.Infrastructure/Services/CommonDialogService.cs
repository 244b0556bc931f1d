// Stand-in for the host program's common dialog service (Garlavia.Melmedor.Infrastructure); not the real one.
using System.ComponentModel.Composition;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace Garlavia.Melmedor.Infrastructure.Services
{
    /// <summary>
    /// WPF message boxes, the Windows folder picker and the WPF file open dialog.
    /// </summary>
    [Export(typeof(ICommonDialogService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CommonDialogService : ICommonDialogService
    {
        public MessageBoxResult ShowMessageBox(Window owner, string message, string title, MessageBoxButton button, MessageBoxImage image)
        {
            return owner != null
                       ? MessageBox.Show(owner, message, title, button, image)
                       : MessageBox.Show(message, title, button, image);
        }

        public MessageBoxResult ShowMessageBox(Window owner, string message, string title, MessageBoxImage image)
        {
            return ShowMessageBox(owner, message, title, MessageBoxButton.OK, image);
        }

        public bool ShowBrowseForFolderDialog(ref string folderName, string message)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = message, SelectedPath = folderName ?? string.Empty })
            {
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return false;
                }

                folderName = dialog.SelectedPath;
                return true;
            }
        }

        public bool ShowOpenFileDialog(ref string fileName, string filter)
        {
            var dialog = new OpenFileDialog { Filter = filter, CheckFileExists = true };
            if (!string.IsNullOrEmpty(fileName))
            {
                dialog.InitialDirectory = Path.GetDirectoryName(Path.GetFullPath(fileName));
                dialog.FileName = Path.GetFileName(fileName);
            }

            if (dialog.ShowDialog() != true)
            {
                return false;
            }

            fileName = dialog.FileName;
            return true;
        }
    }
}
