// Stand-in for the MAUI platform (Windows or Android), which can't run here: it builds the app
// through MauiProgram, creates its window, shows the page and stores Preferences in memory. It
// renders nothing and drives no real web view.
using System.Reflection;
using better_browser;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Storage;

namespace host
{
    public static class Program
    {
        /// <summary>
        /// Builds the app as the platform does and returns the MainPage that the shell made. The
        /// page has not appeared yet, so its HWID check has not run.
        /// </summary>
        public static MainPage Start()
        {
            // Preferences has no store of its own outside a platform.
            typeof(Preferences).GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new MemoryPreferences() });

            var mauiApp = MauiProgram.CreateMauiApp();
            var app = mauiApp.Services.GetRequiredService<IApplication>();

            // App.CreateWindow as the platform calls it, but the window is not in the application yet,
            // so the page that the shell makes can't appear.
            var window = (Window)typeof(Application).GetMethod("CreateWindow", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(app, new object[] { null });

            // ShellContent makes its page through the window's MauiContext, which comes with a handler.
            var handler = new WindowHandler();
            handler.SetMauiContext(new MauiContext(mauiApp.Services));
            window.Handler = handler;

            var shell = (Shell)window.Page;
            return (MainPage)((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
        }

        public static void Main()
        {
            var page = Start();
            page.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(ContentPage.Content) || page.Content == null)
                    return;
                foreach (var label in page.Content.GetVisualTreeDescendants().OfType<Label>())
                    Console.WriteLine(label.Text);
            };

            // Opening the window makes the application its parent, and only then can its page appear.
            page.Window.Parent = Application.Current;
            page.SendAppearing();
            Console.ReadLine();
        }

        private class WindowHandler : ElementHandler<IWindow, object>
        {
            public WindowHandler() : base(new PropertyMapper<IWindow>())
            {
            }

            protected override object CreatePlatformElement() => new object();
        }

        private class MemoryPreferences : IPreferences
        {
            private readonly Dictionary<(string, string), object> _values = new();

            public bool ContainsKey(string key, string sharedName) => _values.ContainsKey((key, sharedName));

            public void Remove(string key, string sharedName) => _values.Remove((key, sharedName));

            public void Clear(string sharedName)
            {
                foreach (var key in _values.Keys.Where(k => k.Item2 == sharedName).ToList())
                    _values.Remove(key);
            }

            public void Set<T>(string key, T value, string sharedName) => _values[(key, sharedName)] = value;

            public T Get<T>(string key, T defaultValue, string sharedName) =>
                _values.TryGetValue((key, sharedName), out var value) ? (T)value : defaultValue;
        }
    }
}
