/*
 * Implements the dialog calls the view model uses: information and error message boxes, a WinForms
 * folder browser owned by the WPF main window, and a WPF open-file dialog. The folder and file
 * dialogs take the current value by ref and write back whatever the dialog holds when it closes.
 * Callers use the return value to decide whether to keep it.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;

namespace Configure.Services
{
	/// <summary>
	/// Invokes a dialog box for the user to select a path.
	/// </summary>
	internal class DialogService : IDialogService
	{
		/// <seealso cref="Configure.Services.IDialogService#ShowInfoMessage(string, string)"/>
		public void ShowInfoMessage(string message, string title)
		{
			System.Windows.MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information);
		}

		/// <seealso cref="Configure.Services.IDialogService#ShowErrorMessage(string, string)"/>
		public void ShowErrorMessage(string message, string title)
		{
			System.Windows.MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
		}

		/// <summary>
		/// Show dalog for 'Select Directory'.
		/// </summary>
		/// <param name="pathName">should be last folder portion with UNC path or drive</param>
		///<seealso cref="Configure.Services.IDialogService#ShowSelectPathDialog(string, bool, ref string)"/>
		public bool ShowSelectPathDialog(string title, bool createPath, ref string pathName)
		{
			string desktop;
			bool exceptionThrown = false;
			// The Desktop path is only a probe and its value is not used; if it throws, a warning
			// is shown and false is returned.
			try
			{
				desktop = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
			}
			catch
			{
				exceptionThrown = true;
			}

			if (exceptionThrown)
			{
				System.Windows.MessageBox.Show("Unable to access the system root folder.\n\nPlease enter directory field manually.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return false;
			}
			
			var folderBrowser = new FolderBrowserDialog()
			{
				Description = title,
				SelectedPath = pathName,
				ShowNewFolderButton = createPath
			};
			// The wrapper makes the WPF main window the owner of the WinForms dialog.
			var result = folderBrowser.ShowDialog(new WinFormsWrapper(System.Windows.Application.Current.MainWindow));
			// pathName is overwritten even on cancel; only the return value tells whether OK was
			// pressed.
			pathName = folderBrowser.SelectedPath;
			return result == System.Windows.Forms.DialogResult.OK;
		}

		public bool? ShowOpenFileDialog(string title, ref string fileName, string filter = null)
		{
			// This overload always requires the chosen file to exist.
			return ShowOpenFileDialog(title, ref fileName, true, filter);
		}

		public bool? ShowOpenFileDialog(String title, ref string fileName, bool exists, string filter)
		{
			var dialog = new Microsoft.Win32.OpenFileDialog();
			dialog.Title = title;
			dialog.CheckFileExists = exists;
			if (!string.IsNullOrWhiteSpace(fileName))
			{
				try
				{
					string dir = Path.GetDirectoryName(fileName);
					// A name with no usable folder, e.g. "report.txt", opens in the user's
					// documents folder. If path parsing throws, the raw text becomes the file
					// name.
					if (string.IsNullOrWhiteSpace(dir) || !Directory.Exists(dir))
						dir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
					dialog.InitialDirectory = dir;
					dialog.FileName = Path.GetFileName(fileName);
				}
				catch
				{
					dialog.FileName = fileName;
				}
			}
			if (filter != null)
				dialog.Filter = filter;
			var result = dialog.ShowDialog();
			fileName = dialog.FileName;
			return result;
		}

		/// <summary>
		/// Implements IWin32Window, needed to merge a WPF window with an WinForms window
		/// </summary>
		class WinFormsWrapper : System.Windows.Forms.IWin32Window
		{
			public WinFormsWrapper(Window owner)
			{
				Handle = new System.Windows.Interop.WindowInteropHelper(owner).Handle;
			}
			public IntPtr Handle
			{
				get;
				private set;
			}
		}
	}
}
