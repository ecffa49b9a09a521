/*
 * Builds the MAUI app: registers App, the Telerik, Community Toolkit, camera view, Syncfusion
 * toolkit and Material icon libraries and the fonts, then builds once.
 */
using CommunityToolkit.Maui;
using Telerik.Maui.Controls.Compatibility;
using Camera.MAUI;
using MauiIcons.Material;
using Syncfusion.Maui.Toolkit.Hosting;

namespace SelteDex
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder().UseMauiApp<App>().UseTelerik().UseMauiCommunityToolkit().UseMauiCameraView().ConfigureSyncfusionToolkit().ConfigureMauiHandlers((handlers) =>
            {
            }).ConfigureFonts(fonts =>
            {
                // Each font is registered under the alias in the second argument, and FontFamily
                // must name that alias.
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                fonts.AddFont("SegoeUI-Semibold.ttf", "SegoeSemibold");
                fonts.AddFont("FluentSystemIcons-Regular.ttf", "FluentUI");
                fonts.AddFont("telerikcontrolsicons.ttf", "TelerikControlsIcons");
                fonts.AddFont("telerikfontexamples.ttf", "TelerikFontExamples");
            });
            // Registrations must come before Build, after which the app's services are fixed.
            builder.UseMauiApp<App>().UseMaterialMauiIcons();
            return builder.Build();
        }
    }
}
