// Stand-in for Telerik UI for .NET MAUI: the pickers RadListPicker, RadDatePicker, RadTimePicker and their base classes.
using System.Collections;
using System.Windows.Input;

namespace Telerik.Maui.Controls
{
    public class PickerContentView : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty = ControlsProp.Create<PickerContentView, Thickness>(nameof(CornerRadius));

        public Thickness CornerRadius
        {
            get => (Thickness)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }

    public class PickerPopupSettings
    {
        public string HeaderLabelText { get; set; }
    }

    public class RadPickerBase : PickerContentView
    {
        public static readonly BindableProperty PlaceholderProperty = ControlsProp.Create<RadPickerBase, string>(nameof(Placeholder));
        public static readonly BindableProperty PlaceholderLabelStyleProperty = ControlsProp.Create<RadPickerBase, Style>(nameof(PlaceholderLabelStyle));
        public static readonly BindableProperty DisplayLabelStyleProperty = ControlsProp.Create<RadPickerBase, Style>(nameof(DisplayLabelStyle));
        /// <summary>
        /// This stub sets no Content and has no popup. IsOpen, ToggleCommand, Placeholder and the
        /// label styles only store values, so nothing is drawn or opened, whereas Telerik's pickers
        /// show the placeholder or chosen value and open a selection popup.
        /// </summary>
        public static readonly BindableProperty IsOpenProperty = ControlsProp.Create<RadPickerBase, bool>(nameof(IsOpen), mode: BindingMode.TwoWay);

        public RadPickerBase()
        {
            ToggleCommand = new Command(() => IsOpen = !IsOpen);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public Style PlaceholderLabelStyle
        {
            get => (Style)GetValue(PlaceholderLabelStyleProperty);
            set => SetValue(PlaceholderLabelStyleProperty, value);
        }

        public Style DisplayLabelStyle
        {
            get => (Style)GetValue(DisplayLabelStyleProperty);
            set => SetValue(DisplayLabelStyleProperty, value);
        }

        // Whether the selection popup is open.
        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        // Opens the popup when closed, closes it when open.
        public ICommand ToggleCommand { get; }

        public PickerPopupSettings PopupSettings { get; set; } = new PickerPopupSettings();
    }

    public class RadMultiSpinnerPickerBase : RadPickerBase
    {
        public static readonly BindableProperty SpinnerFormatProperty = ControlsProp.Create<RadMultiSpinnerPickerBase, string>(nameof(SpinnerFormat));

        public string SpinnerFormat
        {
            get => (string)GetValue(SpinnerFormatProperty);
            set => SetValue(SpinnerFormatProperty, value);
        }
    }

    public class RadDatePicker : RadMultiSpinnerPickerBase
    {
        public static readonly BindableProperty DateProperty = ControlsProp.Create<RadDatePicker, DateTime?>(nameof(Date), mode: BindingMode.TwoWay);

        public DateTime? Date
        {
            get => (DateTime?)GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }
    }

    public class RadTimePicker : RadMultiSpinnerPickerBase
    {
        public static readonly BindableProperty TimeProperty = ControlsProp.Create<RadTimePicker, TimeSpan?>(nameof(Time), mode: BindingMode.TwoWay);

        public TimeSpan? Time
        {
            get => (TimeSpan?)GetValue(TimeProperty);
            set => SetValue(TimeProperty, value);
        }
    }

    public class RadListPicker : RadPickerBase
    {
        public static readonly BindableProperty ItemsSourceProperty = ControlsProp.Create<RadListPicker, IEnumerable>(nameof(ItemsSource));
        public static readonly BindableProperty DisplayMemberPathProperty = ControlsProp.Create<RadListPicker, string>(nameof(DisplayMemberPath));
        public static readonly BindableProperty SelectedItemProperty = ControlsProp.Create<RadListPicker, object>(nameof(SelectedItem), mode: BindingMode.TwoWay,
            changed: (b, o, n) => ((RadListPicker)b).SelectionChanged?.Invoke(b, EventArgs.Empty));
        public static readonly BindableProperty ItemTemplateProperty = ControlsProp.Create<RadListPicker, DataTemplate>(nameof(ItemTemplate));
        public static readonly BindableProperty SelectedItemTemplateProperty = ControlsProp.Create<RadListPicker, DataTemplate>(nameof(SelectedItemTemplate));

        public event EventHandler SelectionChanged;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string DisplayMemberPath
        {
            get => (string)GetValue(DisplayMemberPathProperty);
            set => SetValue(DisplayMemberPathProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public DataTemplate SelectedItemTemplate
        {
            get => (DataTemplate)GetValue(SelectedItemTemplateProperty);
            set => SetValue(SelectedItemTemplateProperty, value);
        }

        // What the user reads for an item: its DisplayMemberPath value, or the item itself.
        public string GetDisplayText(object item)
        {
            if (item == null)
            {
                return "";
            }
            var member = string.IsNullOrEmpty(DisplayMemberPath) ? null : item.GetType().GetProperty(DisplayMemberPath);
            return (member != null ? member.GetValue(item) : item)?.ToString() ?? "";
        }
    }
}
