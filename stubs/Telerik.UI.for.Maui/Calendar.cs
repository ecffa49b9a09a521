// Stand-in for Telerik UI for .NET MAUI: RadCalendar, a month calendar whose date the user picks.
namespace Telerik.Maui.Controls.Calendar
{
    public enum CalendarDisplayMode
    {
        Month,
        Year,
        Decade
    }

    public class CalendarSelectionChangedEventArgs : EventArgs
    {
        public CalendarSelectionChangedEventArgs(DateTime? oldDate, DateTime? newDate)
        {
            OldDate = oldDate;
            NewDate = newDate;
        }

        public DateTime? OldDate { get; }

        public DateTime? NewDate { get; }
    }
}

namespace Telerik.Maui.Controls
{
    using Telerik.Maui.Controls.Calendar;

    /// <summary>
    /// This stub has no visual content, and DisplayMode changes nothing on screen, unlike Telerik's
    /// RadCalendar, which draws the month, year or decade view.
    /// </summary>
    public class RadCalendar : View
    {
        // Only a date within MinDate..MaxDate can be chosen; setting another leaves the selection as it was.
        public static readonly BindableProperty SelectedDateProperty = ControlsProp.Create<RadCalendar, DateTime?>(nameof(SelectedDate),
            mode: BindingMode.TwoWay,
            validate: (b, v) => v == null || ((DateTime)v >= ((RadCalendar)b).MinDate.Date && (DateTime)v <= ((RadCalendar)b).MaxDate),
            changed: (b, o, n) => ((RadCalendar)b).SelectionChanged?.Invoke(b, new CalendarSelectionChangedEventArgs((DateTime?)o, (DateTime?)n)));
        public static readonly BindableProperty DisplayModeProperty = ControlsProp.Create<RadCalendar, CalendarDisplayMode>(nameof(DisplayMode));
        public static readonly BindableProperty MinDateProperty = ControlsProp.Create<RadCalendar, DateTime>(nameof(MinDate), DateTime.MinValue);
        public static readonly BindableProperty MaxDateProperty = ControlsProp.Create<RadCalendar, DateTime>(nameof(MaxDate), DateTime.MaxValue);

        public event EventHandler<CalendarSelectionChangedEventArgs> SelectionChanged;

        public DateTime? SelectedDate
        {
            get => (DateTime?)GetValue(SelectedDateProperty);
            set => SetValue(SelectedDateProperty, value);
        }

        public CalendarDisplayMode DisplayMode
        {
            get => (CalendarDisplayMode)GetValue(DisplayModeProperty);
            set => SetValue(DisplayModeProperty, value);
        }

        public DateTime MinDate
        {
            get => (DateTime)GetValue(MinDateProperty);
            set => SetValue(MinDateProperty, value);
        }

        public DateTime MaxDate
        {
            get => (DateTime)GetValue(MaxDateProperty);
            set => SetValue(MaxDateProperty, value);
        }
    }
}
