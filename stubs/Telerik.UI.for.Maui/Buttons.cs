// Stand-in for Telerik UI for .NET MAUI: RadButton, RadTemplatedButton, RadEntry, RadBorder, RadToolbar and ButtonToolbarItem.
using System.Collections.ObjectModel;

namespace Telerik.Maui.Controls
{
    // A tap is ((IButtonController)button).SendClicked(), as for any MAUI Button.
    public class RadButton : Button
    {
        /// <summary>
        /// BorderThickness is only stored in this stub, because the host draws RadButton as a plain
        /// MAUI Button. Telerik's RadButton renders the border at that thickness.
        /// </summary>
        public static readonly BindableProperty BorderThicknessProperty = ControlsProp.Create<RadButton, Thickness>(nameof(BorderThickness));

        public Thickness BorderThickness
        {
            get => (Thickness)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }
    }

    public class RadTemplatedButton : View
    {
        public static readonly BindableProperty ContentProperty = ControlsProp.Create<RadTemplatedButton, object>(nameof(Content));
        public static readonly BindableProperty HorizontalTextAlignmentProperty = ControlsProp.Create<RadTemplatedButton, TextAlignment>(nameof(HorizontalTextAlignment));
        public static readonly BindableProperty TextColorProperty = ControlsProp.Create<RadTemplatedButton, Color>(nameof(TextColor));

        public event EventHandler Clicked;

        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public TextAlignment HorizontalTextAlignment
        {
            get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty);
            set => SetValue(HorizontalTextAlignmentProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        // A tap by the user.
        public void SendClicked()
        {
            if (IsEnabled)
            {
                Clicked?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class RadEntry : Entry
    {
        public static readonly BindableProperty CornerRadiusProperty = ControlsProp.Create<RadEntry, CornerRadius>(nameof(CornerRadius));

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }

    /// <summary>
    /// RadBorder here is a plain ContentView that stores its border color, brush, thickness and
    /// corner radius but never draws them, unlike Telerik's RadBorder, which renders them around
    /// its content.
    /// </summary>
    public class RadBorder : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = ControlsProp.Create<RadBorder, Color>(nameof(BorderColor));
        public static readonly BindableProperty BorderBrushProperty = ControlsProp.Create<RadBorder, Brush>(nameof(BorderBrush));
        public static readonly BindableProperty BorderThicknessProperty = ControlsProp.Create<RadBorder, Thickness>(nameof(BorderThickness));
        public static readonly BindableProperty CornerRadiusProperty = ControlsProp.Create<RadBorder, CornerRadius>(nameof(CornerRadius));

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public Brush BorderBrush
        {
            get => (Brush)GetValue(BorderBrushProperty);
            set => SetValue(BorderBrushProperty, value);
        }

        public Thickness BorderThickness
        {
            get => (Thickness)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }

    [ContentProperty(nameof(Items))]
    public class RadToolbar : View
    {
        public StackOrientation Orientation { get; set; }

        /// <summary>
        /// Items are held but never turned into child views, so this stub shows no toolbar buttons,
        /// unlike Telerik's RadToolbar, which displays them.
        /// </summary>
        public IList<ButtonToolbarItem> Items { get; } = new ObservableCollection<ButtonToolbarItem>();
    }

    public class ButtonToolbarItem : BindableObject
    {
        public string Text { get; set; }

        public ImageSource ImageSource { get; set; }

        public event EventHandler Clicked;

        // A tap by the user.
        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
