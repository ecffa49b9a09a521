// Stand-in for MauiIcons Core and Material: the MauiIcon.Value attached property, the Material markup extension and UseMaterialMauiIcons.
[assembly: XmlnsDefinition("http://www.aathifmahir.com/dotnet/2022/maui/icons", "MauiIcons.Core")]
[assembly: XmlnsDefinition("http://www.aathifmahir.com/dotnet/2022/maui/icons", "MauiIcons.Core.Extensions")]
[assembly: XmlnsDefinition("http://www.aathifmahir.com/dotnet/2022/maui/icons", "MauiIcons.Material")]

namespace MauiIcons.Core
{
    public class MauiIcon
    {
        // Set on a page, an icon becomes the page's IconImageSource (its tab icon).
        public static readonly BindableProperty ValueProperty = BindableProperty.CreateAttached("Value", typeof(object), typeof(MauiIcon), null,
            propertyChanged: (b, o, n) =>
            {
                if (b is Page page)
                {
                    page.IconImageSource = n as ImageSource;
                }
            });

        public static object GetValue(BindableObject view)
        {
            return view.GetValue(ValueProperty);
        }

        public static void SetValue(BindableObject view, object value)
        {
            view.SetValue(ValueProperty, value);
        }
    }
}

namespace MauiIcons.Core.Extensions
{
    using MauiIcons.Material;

    // {mi:Material Icon=..., IconColor=..., OnPlatforms='Android;iOS'}: a FontImageSource whose glyph is the
    // icon's name, or null on a platform OnPlatforms leaves out.
    [AcceptEmptyServiceProvider]
    public class MaterialExtension : IMarkupExtension<ImageSource>
    {
        public MaterialIcons Icon { get; set; }

        public Color IconColor { get; set; }

        public string OnPlatforms { get; set; }

        public ImageSource ProvideValue(IServiceProvider serviceProvider)
        {
            if (!string.IsNullOrEmpty(OnPlatforms))
            {
                string platform;
                try
                {
                    platform = DeviceInfo.Platform.ToString();
                }
                catch (Exception)
                {
                    platform = null;
                }
                if (platform != null && !OnPlatforms.Split(';').Any(p => string.Equals(p.Trim(), platform, StringComparison.OrdinalIgnoreCase)))
                {
                    return null;
                }
            }
            return new FontImageSource { Glyph = Icon.ToString(), Color = IconColor, FontFamily = "MaterialIcons" };
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}

namespace MauiIcons.Material
{
    /// <summary>
    /// Only six icons are defined, where the library's enum lists the whole Material icon set.
    /// </summary>
    public enum MaterialIcons
    {
        AccessTime,
        AddCircleOutline,
        Numbers,
        Overview,
        Pending,
        PermIdentity
    }

    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMaterialMauiIcons(this MauiAppBuilder builder)
        {
            // Returns the builder unchanged, unlike the library's method, which registers the
            // Material icon font with the app.
            return builder;
        }
    }
}
