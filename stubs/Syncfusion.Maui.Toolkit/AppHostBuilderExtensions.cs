// Stand-in for the Syncfusion .NET MAUI Toolkit: ConfigureSyncfusionToolkit, its builder registration.
namespace Syncfusion.Maui.Toolkit.Hosting
{
    public static class AppHostBuilderExtensions
    {
        // The app uses none of the toolkit's controls, so there is nothing to register.
        public static MauiAppBuilder ConfigureSyncfusionToolkit(this MauiAppBuilder builder)
        {
            return builder;
        }
    }
}
