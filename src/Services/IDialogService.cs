// ReSharper disable InconsistentNaming

namespace Configure.Services
{
    interface IDialogService
    {
        void ShowInfoMessage(string message, string title);
        void ShowErrorMessage(string message, string title);
        /// <summary>
        /// Returns whether a path was chosen; the chosen path comes back through pathName.
        /// </summary>
        bool ShowSelectPathDialog(string title, bool createPath, ref string pathName);
        /// <summary>
        /// Returns a nullable result like the WPF file dialogs, and the file name comes back by
        /// reference.
        /// </summary>
        bool? ShowOpenFileDialog(string title, ref string fileName, string filter = null);
        bool? ShowOpenFileDialog(string title, ref string fileName, bool exists, string filter = null);
    }
}
