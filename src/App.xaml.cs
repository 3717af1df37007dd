/*
 * Starts the configuration program either as a window or, when the first argument is "silent", as
 * a run with no window that edits files under the install folder and then exits.
 * Application_Startup reads the arguments. In silent mode it parses --port=, --host= and
 * --configs=. SilentPortHost writes port@host into ts_env.bat, and SilentConfiguration rewrites
 * the Theorem.CommonConfigurations line of bin\TheoremProps.txt. Both write a temp copy and pass
 * it to TempFileCleanup, which swaps it in for the original behind a .bak backup. Otherwise the
 * main window is built over a model of the install path. OnStartup hooks a handler that shows any
 * unhandled exception and then shuts down.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Windows;
using Configure.Model;
using Configure.Services;
using Configure.View;
using Configure.ViewModel;

namespace Configure
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		public bool silent_mode { get; set; }
		/// <summary>
		/// Filled only from the silent-mode "--port=" argument.
		/// </summary>
		public String port { get; set; }
		/// <summary>
		/// Filled only from the silent-mode "--configs=" argument.
		/// </summary>
		public String configpath { get; set; }
		private string hostid;
		
        protected override void OnStartup(StartupEventArgs e)
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionHandler);

            base.OnStartup(e);
        }

        static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                var exc = (Exception)e.ExceptionObject;
                string errorMsg = exc.Message;
                MessageBox.Show("Exception detected - Please contact the developers " +
                                "with the following information:\n\n" + errorMsg, "Fatal Error",
                                MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                Application.Current.Shutdown();
            }
        }
		
		private void Application_Startup(object sender, StartupEventArgs e)
		{
			var installPath = string.Empty;
			// With two or more arguments, "TS_INST <path>" overrides the install path and "silent
			// ..." runs with no window. Any other first argument falls through to the window with
			// the default path.
			if (e.Args.Length > 1)
			{
				if (e.Args[0] == "TS_INST")
					installPath = e.Args[1];
				else if (e.Args[0] == "silent")
				{
					if (e.Args.Length > 1)
					{
						// All three start empty so the Length checks below hold when an option is
						// absent. An option with nothing after '=', such as "--port=", fails its
						// length test and keeps the empty value.
						configpath = port = hostid = "";
						for (int k = 1; k < e.Args.Length; k++ )
						{
							if (e.Args[k].StartsWith("--port=") && e.Args[k].Length > "--port=".Length)
							{
								// Takes everything after the first '=', so "--host=a=b" gives
								// "a=b".
								port = e.Args[k].Substring(e.Args[k].IndexOf('=') + 1);
							}
							else if (e.Args[k].StartsWith("--host=") && e.Args[k].Length > "--host=".Length)
							{
								hostid = e.Args[k].Substring(e.Args[k].IndexOf('=') + 1);
							}
							else if (e.Args[k].StartsWith("--configs=") && e.Args[k].Length > "--configs=".Length)
							{
								configpath = e.Args[k].Substring(e.Args[k].IndexOf('=') + 1);
							}
						}
						// Port and host are written only as a pair, so a lone port or a lone host
						// is ignored.
						if (port.Length > 0 && hostid.Length > 0)
							SilentPortHost(port, hostid);
						if (configpath.Length > 0)
							SilentConfiguration(configpath);
					}
					// Silent runs always exit here, whether or not any option matched.
					Current.Shutdown();
					return;
				}
			}
			else if (e.Args.Length == 1)
			{
				// A lone "silent" exits at once; any other single argument is kept as "StartPanel"
				// in the application properties.
				if (e.Args[0] == "silent")
				{
					Current.Shutdown();
					return;
				}

				Current.Properties["StartPanel"] = e.Args[0];
			}

			if (string.IsNullOrEmpty(installPath))
				installPath = Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName;
			var view = new MainConfigureView();
			var dialogService = new DialogService();
			try
			{
				view.DataContext = new MainConfigureViewModel(new MainConfigureModel(installPath), dialogService);
				Current.MainWindow = view;
				Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
				Current.MainWindow.Show();
			}
			catch (Exception ex)
			{
				dialogService.ShowErrorMessage("A problem has prevented this application from continuing.\n\n" +
					ex.Message, "RaldaVo Convert Product Configuration");
				// Exit code 1 marks a failed startup.
				Current.Shutdown(1);
			}
		}
		
		/// <summary>
		/// Accepts 1 to 65535 written only in digits: "8080" passes, while "0", "-1", "+80" and
		/// "70000" fail. The five-character cap keeps TryParse from overflowing.
		/// </summary>
		private bool IsValidPort(string port)
		{
			if (string.IsNullOrEmpty(port)) return false;
			if (port.Length > 5) return false; //port number can only be up to 65535

			//rule out negative numbers
			foreach (char c in port)
			{
				if (Char.IsDigit(c) == false)
					return false;
			}

			int portnum;
			if (Int32.TryParse(port, out portnum))
			{
				// (1 << 16) - 1 is 65535.
				return portnum >= 1 && portnum <= (1 << 16) - 1;
			}

			return false;
		}

		/// <summary>
		/// Allows letters, digits and . - : [ ], so names, IPv4 and bracketed IPv6 pass; spaces or
		/// '@' fail.
		/// </summary>
		private bool IsValidHostId(string hostid)
		{
			if (string.IsNullOrEmpty(hostid)) return false;

			foreach (char c in hostid)
			{
				bool valid = Char.IsLetterOrDigit(c) || c == '.' || c == '-' || c == ':' || c == '[' || c == ']';
				
				if (!valid)
					return false;
			}

			return true;
		}
		
		private void SilentPortHost(string port, string hostid)
		{
			// Bad input ends silent mode's license step with no message.
			if (!IsValidPort(port) || !IsValidHostId(hostid))
			{
				return;
			}

			string install_path = Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName;
			string oldbatchFile = install_path + "\\ts_env.bat";
			string var_name = "THEOREM_LICENSE_FILE";
			// E.g. port 27000 and host srv1 give "27000@srv1".
			string value = port + "@" + hostid;
			if (File.Exists(oldbatchFile))
			{
				string tempFile = Path.GetTempFileName();
				bool written = false;
				try
				{
					using (var batchWriter = new FileStream(tempFile, FileMode.Create, FileAccess.Write, FileShare.None))
					using (var batchReader = new FileStream(oldbatchFile, FileMode.Open, FileAccess.Read, FileShare.Read))
					using (var streamReader = new StreamReader(batchReader))
					using (var streamWriter = new StreamWriter(batchWriter))
					{
						string aLine;
						while ((aLine = streamReader.ReadLine()) != null)
						{
							if (aLine.Trim().StartsWith("set ", StringComparison.OrdinalIgnoreCase))
							{
								int splitterIndex = aLine.TrimStart().IndexOf('=');
								// Matches only a set line whose name between "set " and '=' is
								// exactly the variable. The length test ensures the whole name
								// fits before '='.
								if (splitterIndex > 3 + var_name.Length && aLine.TrimStart().Substring(4, splitterIndex - 4).Trim() == var_name)
								{
									written = true;
									// Every matching line is rewritten, and its leading
									// indentation is dropped.
									aLine = "set " + var_name + "=" + value;
								}
							}

							streamWriter.WriteLine(aLine);
						}
						// If no line matched, a set line is appended at the end.
						if (!written)
							if (var_name == "CALL_ENV_BAT")
								streamWriter.WriteLine("call \"" + value + "\"");
							else
								streamWriter.WriteLine("set " + var_name + "=" + value);
					}

					// Runs after the using block has closed, so the temp file is flushed and
					// released before it is moved. Any exception is swallowed.
					TempFileCleanup(oldbatchFile, tempFile);
				}
				catch
				{

				}
			}
		}
		
		private void SilentConfiguration(string configpath)
		{
			string install_path = Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName;
			string oldFile = install_path + "\\bin\\TheoremProps.txt";
			if (File.Exists(oldFile) && configpath.Length > 0)
			{
				string tempFile = Path.GetTempFileName();
				try
				{
					using (var fileWriter = new FileStream(tempFile, FileMode.Create, FileAccess.Write, FileShare.None))
					using (var fileReader = new FileStream(oldFile, FileMode.Open, FileAccess.Read, FileShare.Read))
					using (var streamReader = new StreamReader(fileReader))
					using (var streamWriter = new StreamWriter(fileWriter))
					{
						string aLine;
						while ((aLine = streamReader.ReadLine()) != null)
						{
							// Every line starting with this key (case-insensitive, after trimming)
							// is replaced; nothing is added when the key is absent.
							if (aLine.Trim().StartsWith("Theorem.CommonConfigurations=", StringComparison.OrdinalIgnoreCase))
							{
								aLine = "Theorem.CommonConfigurations=" + configpath;
							}

							streamWriter.WriteLine(aLine);
						}
					}
					TempFileCleanup(oldFile, tempFile);
				}
				catch
				{

				}
			}
		}
		
		/// <summary>
		/// Moves the original to a .bak file, then moves the temp file into its place and adds a
		/// read-and-execute allow rule for Everyone. The backup is deleted only when all of that
		/// succeeded, so a failed swap leaves the .bak behind. Each step swallows its errors.
		/// </summary>
		private void TempFileCleanup(string originalFile, string tempFile)
		{
			bool cleaned = false;
			// E.g. ts_env.bat becomes ts_env.bak.
			string backupFile = Path.ChangeExtension(originalFile, "bak");

			try
			{
				if (File.Exists(backupFile))
					File.Delete(backupFile);
				File.Move(originalFile, backupFile);
			}
			catch
			{

			}
			
			try
			{
				// If the backup move failed, the original is deleted here so the temp file can
				// take its name.
				if (File.Exists(originalFile))
					File.Delete(originalFile);
				File.Move(tempFile, originalFile);
				var fileDir = new DirectoryInfo(originalFile);
				var accessRule = new FileSystemAccessRule(
					new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null),
					FileSystemRights.ReadAndExecute,
					InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
					PropagationFlags.NoPropagateInherit,
					AccessControlType.Allow);
				var directorySecurity = fileDir.GetAccessControl();
				directorySecurity.AddAccessRule(accessRule);
				fileDir.SetAccessControl(directorySecurity);
				cleaned = true;
			}
			catch
			{

			}

			if (cleaned)
			{
				try
				{
					if (File.Exists(backupFile))
						File.Delete(backupFile);
				}
				catch
				{

				}
			}
		}
	}
}
