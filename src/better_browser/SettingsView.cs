/*
 * Builds a settings panel of three labelled switches, each writing straight into a static
 * BrowserSettings flag. Colours are chosen from the dark-mode flag when the view is built.
 * Flipping the dark-mode switch stores the flag, runs the owner's callback, then recolours this
 * view through UpdateTheme, which walks the layout tree the constructor creates.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;

namespace better_browser
{
    public class SettingsView : ContentView
    {
        /// <summary>
        /// Optional callback run after the dark-mode flag changes so the owner can restyle itself;
        /// when null, nothing is called.
        /// </summary>
        private readonly Action _onThemeChanged;

        public SettingsView(Action onThemeChanged = null)
        {
            _onThemeChanged = onThemeChanged;

            // Initial colours come from the flag at construction; later changes reach them only
            // through UpdateTheme.
            BackgroundColor = BrowserSettings.DarkModeEnabled ? Colors.Black : Colors.White;

            // Toggle buttons
            var adBlockToggle = new Switch
            {
                IsToggled = BrowserSettings.AdBlockEnabled
            };
            // Only the stored flag changes here; no callback or redraw follows.
            adBlockToggle.Toggled += (s, e) => BrowserSettings.AdBlockEnabled = e.Value;

            var darkModeToggle = new Switch
            {
                IsToggled = BrowserSettings.DarkModeEnabled
            };
            darkModeToggle.Toggled += (s, e) =>
            {
                // The flag is set first so both the callback and UpdateTheme read the new value;
                // turning it on makes UpdateTheme pick a black background and white text.
                BrowserSettings.DarkModeEnabled = e.Value;
                _onThemeChanged?.Invoke();
                UpdateTheme();
            };

            var noAdYoutubeToggle = new Switch
            {
                IsToggled = BrowserSettings.NoAdYoutubeEnabled
            };
            noAdYoutubeToggle.Toggled += (s, e) => BrowserSettings.NoAdYoutubeEnabled = e.Value;

            // UpdateTheme depends on this nesting: labels sit either directly in the vertical
            // stack or one level down inside a horizontal row.
            Content = new VerticalStackLayout
            {
                Padding = 20,
                Spacing = 15,
                Children =
            {
                new Label
                {
                    Text = "Settings",
                    FontSize = 24,
                    TextColor = BrowserSettings.DarkModeEnabled ? Colors.White : Colors.Black,
                },
                new HorizontalStackLayout
                {
                    Spacing = 10,
                    Children =
                    {
                        new Label
                        {
                            Text = "Enable Ad Blocking",
                            VerticalOptions = LayoutOptions.Center,
                            TextColor = BrowserSettings.DarkModeEnabled ? Colors.White : Colors.Black
                        },
                        adBlockToggle
                    }
                },
                new HorizontalStackLayout
                {
                    Spacing = 10,
                    Children =
                    {
                        new Label
                        {
                            Text = "Enable Dark Mode",
                            VerticalOptions = LayoutOptions.Center,
                            TextColor = BrowserSettings.DarkModeEnabled ? Colors.White : Colors.Black
                        },
                        darkModeToggle
                    }
                },
                new HorizontalStackLayout
                {
                    Spacing = 10,
                    Children =
                    {
                        new Label
                        {
                            Text = "Enable No-Ad YouTube",
                            VerticalOptions = LayoutOptions.Center,
                            TextColor = BrowserSettings.DarkModeEnabled ? Colors.White : Colors.Black
                        },
                        noAdYoutubeToggle
                    }
                }
            }
            };
        }

        /// <summary>
        /// Recolours the background and every label at depth one or two of the content; switches,
        /// and labels nested deeper, keep their current look.
        /// </summary>
        public void UpdateTheme()
        {
            BackgroundColor = BrowserSettings.DarkModeEnabled ? Colors.Black : Colors.White;

            // Update child labels colors
            if (Content is VerticalStackLayout layout)
            {
                foreach (var child in layout.Children)
                {
                    if (child is Label label)
                    {
                        label.TextColor = BrowserSettings.DarkModeEnabled ? Colors.White : Colors.Black;
                    }
                    else if (child is HorizontalStackLayout hsl)
                    {
                        foreach (var c in hsl.Children)
                        {
                            if (c is Label l)
                                l.TextColor = BrowserSettings.DarkModeEnabled ? Colors.White : Colors.Black;
                        }
                    }
                }
            }
        }
    }
}
