/*
 * Builds the app host: registers the App root, two bundled font files under short alias names, and
 * six types as singletons that the container creates once and reuses.
 */
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;
using static jalsaVio.BusinessObjects.BO;

namespace jalsaVio;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        MauiAppBuilder builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
            });

        // With singleton lifetime every resolution returns the same instance, so any state these
        // objects hold persists between uses.
        builder.Services.AddSingleton<Blog>();
        builder.Services.AddSingleton<Dashboard_c>();
        builder.Services.AddSingleton<Dashboard_d>();
        builder.Services.AddSingleton<Pair_d>();
        builder.Services.AddSingleton<Settings>();
        builder.Services.AddSingleton<About>();

        return builder.Build();
    }
}
