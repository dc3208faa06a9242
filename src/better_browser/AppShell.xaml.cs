/*
 * Builds the shell's pages and navigation from its XAML markup.
 */
using Microsoft.Maui.Controls.Xaml;

namespace better_browser
{
	public partial class AppShell : Shell
	{
		public AppShell()
		{
			InitializeComponent();
		}
	}
}
