using System.Windows.Forms;

namespace Thorlabs.Device.Plugin.ClassesShared
{
    public static class FolderBrowserLauncher
    {
        /// <summary>
        /// Shows the folder browser modally; a null owner uses the active window.
        /// </summary>
        public static DialogResult ShowFolderBrowser(FolderBrowserDialog dlg, IWin32Window owner)
        {
            return dlg.ShowDialog(owner);
        }
    }
}
