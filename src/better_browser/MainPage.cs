using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Web;

namespace better_browser
{
    /// <summary>
    /// The shell's only page: an address bar and a Settings button over a WebView, shown once the
    /// device has passed the HWID check.
    /// </summary>
    public class MainPage : ContentPage
    {
        private readonly AdBlocker _adBlocker = new();
        private readonly Entry _addressBar;
        private readonly WebView _webView;
        private readonly SettingsView _settingsView;
        private readonly Grid _browser;

        public MainPage()
        {
            _addressBar = new Entry { Placeholder = "Enter address" };
            _addressBar.Completed += OnAddressCompleted;

            var settingsButton = new Button { Text = "Settings" };

            _webView = new WebView();
            _webView.Navigating += OnNavigating;

            // The panel lies over the web view and stays hidden until the Settings button is pressed.
            _settingsView = new SettingsView(UpdateTheme) { IsVisible = false };
            settingsButton.Clicked += (s, e) => _settingsView.IsVisible = !_settingsView.IsVisible;

            var topBar = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
            };
            topBar.Add(_addressBar, 0);
            topBar.Add(settingsButton, 1);

            _browser = new Grid
            {
                RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) }
            };
            _browser.Add(topBar, 0, 0);
            _browser.Add(_webView, 0, 1);
            _browser.Add(_settingsView, 0, 1);

            Content = _browser;
            UpdateTheme();
        }

        /// <summary>
        /// The browser is taken out of sight until the registration server has answered, and an
        /// unregistered device only sees its HWID.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            Content = null;

            var hwid = HWID.GetHWID();
            if (!await HWID.CheckHWIDAsync(hwid))
            {
                Content = new VerticalStackLayout
                {
                    Padding = 20,
                    Spacing = 15,
                    Children =
                    {
                        new Label { Text = "This device is not registered." },
                        new Label { Text = "HWID: " + hwid }
                    }
                };
                return;
            }

            Content = _browser;
            await _adBlocker.LoadFilterListsAsync();
        }

        private void OnAddressCompleted(object sender, EventArgs e)
        {
            var address = _addressBar.Text?.Trim();
            if (string.IsNullOrEmpty(address))
                return;

            if (!address.Contains("://"))
                address = "https://" + address;

            _webView.Source = address;
        }

        private void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            if (BrowserSettings.NoAdYoutubeEnabled && Uri.TryCreate(e.Url, UriKind.Absolute, out var uri) &&
                (uri.Host == "youtube.com" || uri.Host.EndsWith(".youtube.com")) && uri.AbsolutePath == "/watch")
            {
                var videoId = HttpUtility.ParseQueryString(uri.Query)["v"];
                if (!string.IsNullOrEmpty(videoId))
                {
                    // The embed player on the no-cookie host plays the same video without the ads.
                    e.Cancel = true;
                    _webView.Source = "https://www.youtube-nocookie.com/embed/" + videoId;
                    return;
                }
            }

            if (BrowserSettings.AdBlockEnabled && _adBlocker.ShouldBlock(e.Url))
                e.Cancel = true;
        }

        /// <summary>
        /// Handed to SettingsView as its onThemeChanged, and called once when the page is made, so
        /// the page takes the saved theme.
        /// </summary>
        private void UpdateTheme()
        {
            BackgroundColor = BrowserSettings.DarkModeEnabled ? Colors.Black : Colors.White;
            _addressBar.TextColor = BrowserSettings.DarkModeEnabled ? Colors.White : Colors.Black;
        }
    }
}
