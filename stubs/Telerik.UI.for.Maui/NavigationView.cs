// Stand-in for Telerik UI for .NET MAUI: RadNavigationView, a side menu of NavigationViewItems beside a content view.
using System.Collections.ObjectModel;

namespace Telerik.Maui.Controls.NavigationView
{
    public enum NavigationViewDisplayMode
    {
        Minimal,
        Compact,
        Expanded
    }

    public enum NavigationViewItemPosition
    {
        Content,
        Header,
        Footer
    }
}

namespace Telerik.Maui.Controls
{
    using Telerik.Maui.Controls.NavigationView;

    // The menu is Items; the page area is Content (ContentView.Content).
    public class RadNavigationView : ContentView
    {
        public static readonly BindableProperty DisplayModeProperty = ControlsProp.Create<RadNavigationView, NavigationViewDisplayMode>(nameof(DisplayMode));
        public static readonly BindableProperty HeaderStyleProperty = ControlsProp.Create<RadNavigationView, Style>(nameof(HeaderStyle));

        /// <summary>
        /// Items are kept but never shown, and DisplayMode has no effect, so only Content appears,
        /// unlike Telerik's RadNavigationView, which draws the menu pane beside it.
        /// </summary>
        public IList<NavigationViewItem> Items { get; } = new ObservableCollection<NavigationViewItem>();

        public NavigationViewDisplayMode DisplayMode
        {
            get => (NavigationViewDisplayMode)GetValue(DisplayModeProperty);
            set => SetValue(DisplayModeProperty, value);
        }

        public Style HeaderStyle
        {
            get => (Style)GetValue(HeaderStyleProperty);
            set => SetValue(HeaderStyleProperty, value);
        }
    }

    public class NavigationViewItem : View
    {
        public static readonly BindableProperty TextProperty = ControlsProp.Create<NavigationViewItem, string>(nameof(Text));
        public static readonly BindableProperty ImageSourceProperty = ControlsProp.Create<NavigationViewItem, ImageSource>(nameof(ImageSource));
        public static readonly BindableProperty PositionProperty = ControlsProp.Create<NavigationViewItem, NavigationViewItemPosition>(nameof(Position));
        public static readonly BindableProperty TextColorProperty = ControlsProp.Create<NavigationViewItem, Color>(nameof(TextColor));

        public event EventHandler Clicked;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public NavigationViewItemPosition Position
        {
            get => (NavigationViewItemPosition)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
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
}
