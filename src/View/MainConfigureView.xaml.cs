using System.Windows;

namespace Configure.View
{
	/// <summary>
	/// Interaction logic for MainConfigureView.xaml
	/// </summary>
	public partial class MainConfigureView : Window
	{
		/// <summary>
		/// Builds the window from its XAML. The caller sets the data context.
		/// </summary>
		public MainConfigureView()
		{
			this.InitializeComponent();
		}
	}
}
