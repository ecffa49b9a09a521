// Stand-in for the .NET MAUI Community Toolkit: UseMauiCommunityToolkit, its builder registration.
namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        // The app uses none of the toolkit's views, so there is nothing to register.
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder)
        {
            return builder;
        }
    }
}
