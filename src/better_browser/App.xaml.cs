using Microsoft.Maui.Controls.Xaml;

namespace better_browser
{
	public partial class App : global::Microsoft.Maui.Controls.Application
	{
		public App()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Each window gets its own AppShell instance, so shell navigation state is per window.
		/// </summary>
		protected override global::Microsoft.Maui.Controls.Window CreateWindow(global::Microsoft.Maui.IActivationState activationState)
		{
			return new global::Microsoft.Maui.Controls.Window(new AppShell());
		}
	}
}
