/*
 * Loads the app's XAML resources, then opens one window with the shell as its root page.
 */
using Microsoft.Maui.Controls.Xaml;

namespace better_browser
{
	public partial class App : Application
	{
		public App()
		{
			InitializeComponent();
		}

		protected override Window CreateWindow(IActivationState activationState)
		{
			return new Window(new AppShell());
		}
	}
}
