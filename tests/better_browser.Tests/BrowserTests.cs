/*
 * Each test builds the app through host.Program.Start, which returns the MainPage before it
 * appears, so the browser grid is its content and the HWID check runs only when a test sends
 * appearing. BrowserTests find controls by type in the visual tree, raise their events as a user
 * would, then read the WebView source, the settings or the colours. RuleTests call AdBlocker and
 * HWID directly.
 */
using better_browser;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Xunit;

// Preferences and Application.Current are static, and every test starts the app anew.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace better_browser.Tests
{
    public class BrowserTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, and Start installs a fresh in-memory
        /// Preferences store, so every test begins with the default settings.
        /// </summary>
        private readonly MainPage _page = host.Program.Start();

        /// <summary>
        /// Searches whatever the page shows at that moment, so after the HWID check swaps the
        /// content, only the new content is found.
        /// </summary>
        private T[] Find<T>() => _page.Content.GetVisualTreeDescendants().OfType<T>().ToArray();

        private WebView WebView => Find<WebView>().Single();

        /// <summary>
        /// The returned bool is the cancel flag that OnNavigating set, so true means the address
        /// was blocked or redirected.
        /// </summary>
        private bool Navigate(string url) => ((IWebView)WebView).Navigating(WebNavigationEvent.NewPage, url);

        /// <summary>
        /// Presses Settings as a user would and returns the panel's switches: ad blocking, dark mode,
        /// no-ad YouTube.
        /// </summary>
        private Switch[] OpenSettings()
        {
            Find<Button>().Single(b => b.Text == "Settings").SendClicked();
            Assert.True(Find<SettingsView>().Single().IsVisible);
            // The indices used by callers rely on the order in which SettingsView adds its
            // switches.
            return Find<Switch>();
        }

        [Fact]
        public async Task Start_UnregisteredDeviceSeesItsHwidAndNoBrowser()
        {
            // Before appearing, the page still shows the browser.
            Assert.NotEmpty(Find<WebView>());

            // The window needs the application as its parent before the page can appear.
            _page.Window.Parent = Application.Current;
            _page.SendAppearing();

            // Polls for up to 150 × 100 ms = 15 s while Content is null, that is, while the
            // registration check is still awaited; the proxy stub refuses that host.
            for (var waited = 0; waited < 150 && _page.Content == null; waited++)
                await Task.Delay(100);
            var texts = Find<Label>().Select(l => l.Text).ToArray();
            Assert.Equal("This device is not registered.", texts[0]);
            Assert.Matches("^HWID: [0-9a-f]{64}$", texts[1]);
            Assert.Empty(Find<WebView>());
        }

        [Fact]
        public void Browse_AddsHttpsToAnAddressWithoutSchemeAndIgnoresAnEmptyOne()
        {
            var addressBar = Find<Entry>().Single();
            addressBar.Text = "  example.com/page ";
            addressBar.SendCompleted();
            Assert.Equal("https://example.com/page", ((UrlWebViewSource)WebView.Source).Url);

            // Whitespace trims to an empty string, so the handler returns early and the earlier
            // source stays.
            addressBar.Text = "   ";
            addressBar.SendCompleted();
            Assert.Equal("https://example.com/page", ((UrlWebViewSource)WebView.Source).Url);
        }

        [Fact]
        public void AdBlocking_CancelsBlockedAddressesUntilItsSwitchIsOff()
        {
            // No filter list has loaded because the page never appeared, so only the blocker's own
            // rules decide here.
            Assert.True(Navigate("https://ads.doubleclick.net/x.js"));
            Assert.False(Navigate("https://example.com/"));

            OpenSettings()[0].IsToggled = false;
            Assert.False(BrowserSettings.AdBlockEnabled);
            Assert.False(Navigate("https://ads.doubleclick.net/x.js"));
        }

        [Fact]
        public void NoAdYoutube_RedirectsWatchPagesToTheEmbedPlayerWhileOn()
        {
            const string watch = "https://www.youtube.com/watch?feature=share&v=dQw4w9WgXcQ";
            Assert.False(Navigate(watch));

            // ParseQueryString finds v even when it is not the first parameter.
            OpenSettings()[2].IsToggled = true;
            Assert.True(Navigate(watch));
            Assert.Equal("https://www.youtube-nocookie.com/embed/dQw4w9WgXcQ", ((UrlWebViewSource)WebView.Source).Url);
            // notyoutube.com neither equals youtube.com nor ends with ".youtube.com".
            Assert.False(Navigate("https://notyoutube.com/watch?v=dQw4w9WgXcQ"));
            // The host matches, but the path is not /watch.
            Assert.False(Navigate("https://www.youtube.com/results?v=dQw4w9WgXcQ"));
        }

        [Fact]
        public void DarkMode_SavesTheSettingAndRecoloursPageAndPanel()
        {
            // The constructor's UpdateTheme call applied the default of dark mode off.
            Assert.Equal(Colors.White, _page.BackgroundColor);

            OpenSettings()[1].IsToggled = true;
            Assert.True(BrowserSettings.DarkModeEnabled);
            Assert.Equal(Colors.Black, _page.BackgroundColor);
            Assert.Equal(Colors.White, Find<Entry>().Single().TextColor);
            Assert.Equal(Colors.Black, Find<SettingsView>().Single().BackgroundColor);
        }
    }

    public class RuleTests
    {
        [Fact]
        public void ShouldBlock_LetsEmptyAndRelativeAddressesThroughAndBlocksSubdomainsAndAdPaths()
        {
            var blocker = new AdBlocker();
            Assert.False(blocker.ShouldBlock(""));
            Assert.False(blocker.ShouldBlock("img/ads/x.js"));
            Assert.True(blocker.ShouldBlock("https://pagead2.googlesyndication.com/tag.js"));
            Assert.True(blocker.ShouldBlock("https://example.com/ads/x.js"));
        }

        [Fact]
        public void GetHWID_Is64LowercaseHexCharactersAndStable()
        {
            var hwid = HWID.GetHWID();
            Assert.Matches("^[0-9a-f]{64}$", hwid);
            Assert.Equal(hwid, HWID.GetHWID());
        }

        [Fact]
        public async Task LoadFilterLists_BlocksOnlyPlainDomainRulesOfTheListsThatDownload()
        {
            var blocker = new AdBlocker();
            // The download goes through the proxy stub, which serves easylist.to from its lists
            // folder.
            await blocker.LoadFilterListsAsync();

            Assert.True(blocker.ShouldBlock("https://tracker-plain.test/"));
            // A domain rule also blocks that domain's subdomains.
            Assert.True(blocker.ShouldBlock("https://cdn.tracker-plain.test/"));
            Assert.False(blocker.ShouldBlock("https://options-only.test/"));
            Assert.False(blocker.ShouldBlock("https://exception-only.test/"));
            Assert.False(blocker.ShouldBlock("https://hiding-only.test/"));
            Assert.False(blocker.ShouldBlock("https://comment-only.test/"));
        }
    }
}
