/*
 * Backs the main configuration window. It exposes the model's groups with the first one selected,
 * plus commands that open dialogs to fill option values, extract a zip, save, or quit. Each
 * command is created on first access and then reused. OK is enabled only while the model reports
 * valid. Saving first checks the host and returns without saving or closing when that check fails.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Configure.Model;
using Configure.MVVM;
using Configure.Services;

namespace Configure.ViewModel
{
	internal class MainConfigureViewModel
	{
		private readonly MainConfigureModel _model;
		private readonly IDialogService _dialogService;
		private RelayCommand _browseCommand;
		private RelayCommand _browseFileCommand;
		private RelayCommand _zipExtractCommand;
		private RelayCommand _okCommand;
		private RelayCommand _cancelCommand;

		public MainConfigureViewModel(MainConfigureModel model, IDialogService dialogService)
		{
			_model = model;
			_dialogService = dialogService;
			SelectedGroup = model.FirstGroup;
		}

		public String Title { 

			get
			{
				return "RaldaVo Convert Product Configuration [" + _model.InstallPath + "]";
			}
		}

		public IEnumerable<ConfigurationGroup> ConfigurationGroups { get { return _model.ConfigurationGroups; } }
		public ConfigurationGroup SelectedGroup { get; set; }

		public RelayCommand BrowseCommand
		{
			get
			{
				if (_browseCommand == null)
					_browseCommand = new RelayCommand(p => Browse(p as OptionEntry));
				return _browseCommand;
			}
		}

		public RelayCommand BrowseFileCommand
		{
			get
			{
				if (_browseFileCommand == null)
					_browseFileCommand = new RelayCommand(p => BrowseFile(p as OptionEntry));
				return _browseFileCommand;
			}
		}

		public RelayCommand ZipExtractCommand
		{
			get
			{
				if (_zipExtractCommand == null)
					_zipExtractCommand = new RelayCommand(p => ZipExtract(p as OptionEntry));
				return _zipExtractCommand;
			}
		}

		public RelayCommand OKCommand
		{
			get
			{
				if (_okCommand == null)
					_okCommand = new RelayCommand(p => SaveChanges(), p => _model.IsValid);
				return _okCommand;
			}
		}

		public RelayCommand CancelCommand
		{
			get
			{
				if (_cancelCommand == null)
					_cancelCommand = new RelayCommand(p => Application.Current.Shutdown());
				return _cancelCommand;
			}
		}

		private void Browse(OptionEntry option) 
		{
			if (option != null)
			{
				var value = option.Value;
				// Only the Path type offers a new-folder button; ExistingPath does not.
				if (_dialogService.ShowSelectPathDialog("Select the path", 
						option.Type == OptionType.Path, ref value))
				{
					option.Value = value;
				}
			}
		}

		private void BrowseFile(OptionEntry option)
		{
			if (option != null)
			{
				var value = option.Value;
				var filter = option.Filter;
				// The existence check is on only for the File type. The result is compared with
				// true because both false and null mean no file was chosen.
				if (_dialogService.ShowOpenFileDialog("Select a file", ref value, 
						option.Type == OptionType.File, filter) == true )
				{
					option.Value = value;
				}
			}
		}
		
		private void ZipExtract(OptionEntry option)
		{
			// Does nothing for an empty value; after a successful extraction the field is cleared.
			if (!string.IsNullOrWhiteSpace(option.Value))
			{
				var zipPath = option.Value;
				var error = _model.ZipExtract(zipPath);
				if (string.IsNullOrWhiteSpace(error))
				{
					_dialogService.ShowInfoMessage("Successfully extracted files.", "RaldaVo Convert Product Configuration");
					option.Value = "";
				}
				else
					_dialogService.ShowErrorMessage(error, "RaldaVo Convert Product Configuration");
			}
		}

		private void SaveChanges()
		{
			if (!_model.ValidHost()) return;
			
			
			// The app shuts down even after a failed save, once the error has been shown.
			if (!_model.SaveChanges())
				_dialogService.ShowErrorMessage("Failed to apply changes.", "RaldaVo Convert Product Installation");
			Application.Current.Shutdown();
		}
	}
}
