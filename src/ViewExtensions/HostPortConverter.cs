/*
 * Splits a "port@host" string into separate port and host fields for binding and joins edits back
 * into one string. A template selector picks the editor template for each option by its type.
 */
using System;
using System.Windows.Data;

namespace Configure.ViewExtensions
{
	/// <summary>
	/// One instance keeps the last port and host it saw. So a ConvertBack from the port field
	/// rebuilds the string with the host from the last Convert: "27000@srv1" with the port edited
	/// to 27001 gives "27001@srv1".
	/// </summary>
	internal class HostPortConverter : IValueConverter
	{
		private string _port = string.Empty;
		private string _host = string.Empty;

		public object Convert(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture)
		{
			var portHost = value.ToString();
			var index = portHost.IndexOf('@');
			if (index >= 0)
			{
				_port = portHost.Substring(0, index);
				_host = portHost.Substring(index + 1);
				// The parameter "Port" picks the text before the first '@'; any other parameter
				// picks the text after it.
				return ("Port".Equals(parameter)) ? _port : _host;
			}
			
			// A value without '@' shows empty and leaves the stored parts unchanged.
			return "";
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture)
		{
			if ("Port".Equals(parameter))
				_port = value.ToString();
			else
				_host = value.ToString();
			return _port + "@" + _host;
		}
	}

	/// <summary>
	/// Chooses a data template based on the type of the thing it's being placed on.
	/// </summary>
	internal class OptionsTemplateSelector : System.Windows.Controls.DataTemplateSelector
	{
		public System.Windows.DataTemplate BrowsePathTemplate { get; set; }
		public System.Windows.DataTemplate PortHostTemplate { get; set; }
		public System.Windows.DataTemplate BrowseFileTemplate { get; set; }
		public System.Windows.DataTemplate CheckBoxTemplate { get; set; }
		public System.Windows.DataTemplate ComboBoxTemplate { get; set; }
		public System.Windows.DataTemplate ZipExtractTemplate { get; set; }
		public System.Windows.DataTemplate EnvVarTemplate { get; set; }

		public override System.Windows.DataTemplate SelectTemplate(
			object item,
			System.Windows.DependencyObject container)
		{
			var element = item as Configure.Model.OptionEntry;

			if (element != null)
			{
				switch (element.Type)
				{
					case Configure.Model.OptionType.ExistingPath: return BrowsePathTemplate;
					case Configure.Model.OptionType.Path: return BrowsePathTemplate;
					case Configure.Model.OptionType.PortHost: return PortHostTemplate;
					case Configure.Model.OptionType.File: return BrowseFileTemplate;
					case Configure.Model.OptionType.CheckBox: return CheckBoxTemplate;
					case Configure.Model.OptionType.CustomDataExtract: return ZipExtractTemplate;
					case Configure.Model.OptionType.EnvVar: return EnvVarTemplate;
					case Configure.Model.OptionType.ComboBox: return ComboBoxTemplate;
				}
			}
			// Items that are not OptionEntry, or types not listed above, fall back to the base
			// selector.
			return base.SelectTemplate(item, container);
		}
	}
}
