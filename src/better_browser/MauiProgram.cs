/*
 * Builds the MAUI app: sets a WebView2 browser-argument variable, registers App as the root, and
 * adds two font files under aliases.
 */
using Microsoft.Extensions.Logging;

namespace better_browser;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        // Set before the builder runs so WebView2 instances created afterwards start without any
        // proxy server.
        Environment.SetEnvironmentVariable(
    "WEBVIEW2_ADDITIONAL_BROWSER_ARGUMENTS",
    "--no-proxy-server");
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
            });

        return builder.Build();
    }
}
