// Stand-in for Telerik UI for .NET MAUI: RadScheduler (view definitions, appointments in the visible range, tap and dialogs).
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using Telerik.Maui.Controls.Scheduler;
using Telerik.Maui.Controls.Scheduler.Commands;

namespace Telerik.Maui.Controls
{
    // A header naming the active view and its days, then one row per appointment in that range
    // (its times, then its view from AppointmentTemplate, whose BindingContext has Occurrence).
    public class RadScheduler : VerticalStackLayout
    {
        /// <summary>
        /// Only assigning a new source rebuilds this stub's list. Items added to or removed from
        /// the same collection are not shown until something else triggers Rebuild, whereas
        /// Telerik's scheduler follows changes of an observable source.
        /// </summary>
        public static readonly BindableProperty AppointmentsSourceProperty = Prop(nameof(AppointmentsSource), typeof(IEnumerable), null);
        public static readonly BindableProperty CurrentDateProperty = Prop(nameof(CurrentDate), typeof(DateTime), DateTime.Today);
        public static readonly BindableProperty ActiveViewDefinitionIndexProperty = Prop(nameof(ActiveViewDefinitionIndex), typeof(int), 0);

        readonly List<AppointmentNode> shown = new List<AppointmentNode>();
        /// <summary>
        /// Only ScrollIntoView writes this and nothing reads it. This stub has no time ruler to
        /// scroll, whereas Telerik's scheduler brings that time of day into view in its day views.
        /// </summary>
        TimeOnly scrollTime;

        public RadScheduler()
        {
            ViewDefinitions.CollectionChanged += (s, e) => Rebuild();
        }

        public event EventHandler<AppointmentTappedEventArgs> AppointmentTapped;
        public event EventHandler<SchedulerDialogOpeningEventArgs> DialogOpening;

        public IEnumerable AppointmentsSource
        {
            get => (IEnumerable)GetValue(AppointmentsSourceProperty);
            set => SetValue(AppointmentsSourceProperty, value);
        }

        public DateTime CurrentDate
        {
            get => (DateTime)GetValue(CurrentDateProperty);
            set => SetValue(CurrentDateProperty, value);
        }

        public int ActiveViewDefinitionIndex
        {
            get => (int)GetValue(ActiveViewDefinitionIndexProperty);
            set => SetValue(ActiveViewDefinitionIndexProperty, value);
        }

        public ObservableCollection<ViewDefinitionBase> ViewDefinitions { get; } = new ObservableCollection<ViewDefinitionBase>();
        public DataTemplate AppointmentTemplate { get; set; }
        /// <summary>
        /// CornerRadius and the styles below are only stored, apart from HeaderLabelStyle on the
        /// header label. The stub draws no border, navigation buttons or view list for them, unlike
        /// Telerik's scheduler.
        /// </summary>
        public double CornerRadius { get; set; }
        public Style HeaderBorderStyle { get; set; }
        public Style HeaderLabelStyle { get; set; }
        public Style IncreaseVisibleRangeButtonStyle { get; set; }
        public Style DecreaseVisibleRangeButtonStyle { get; set; }
        public Style TodayButtonStyle { get; set; }
        public Style HeaderIndicatorLabelStyle { get; set; }
        public Style ViewDefinitionHeaderItemStyle { get; set; }
        public Style ActiveViewDefinitionHeaderItemStyle { get; set; }
        // The time of day the day views scroll to.
        public void ScrollIntoView(TimeOnly time) => scrollTime = time;

        // The user taps a shown appointment: AppointmentTapped, then the edit dialog unless cancelled.
        public bool IsShown(Appointment appointment) => shown.Any(n => n.Occurrence.Appointment == appointment);

        public void TapAppointment(Appointment appointment)
        {
            AppointmentNode node = shown.FirstOrDefault(n => n.Occurrence.Appointment == appointment)
                ?? throw new ArgumentException("The appointment is not shown.");
            AppointmentTapped?.Invoke(this, new AppointmentTappedEventArgs(node.Occurrence));
            var args = new SchedulerDialogOpeningEventArgs();
            DialogOpening?.Invoke(this, args);
            if (!args.Cancel)
            {
                // Where Telerik's scheduler opens its appointment edit dialog after an uncancelled
                // DialogOpening, this stub throws, so a caller must set Cancel to get through a
                // tap.
                throw new NotSupportedException("The stand-in has no appointment edit dialog.");
            }
        }

        static BindableProperty Prop(string name, Type type, object value) =>
            BindableProperty.Create(name, type, typeof(RadScheduler), value, propertyChanged: (b, o, n) => ((RadScheduler)b).Rebuild());

        void Rebuild()
        {
            Children.Clear();
            shown.Clear();
            ViewDefinitionBase view = ViewDefinitions.ElementAtOrDefault(ActiveViewDefinitionIndex) ?? new DayViewDefinition();
            (DateTime start, DateTime end) = view.GetRange(CurrentDate.Date);
            Children.Add(new Label { Text = $"{view.Title}: {start:d} - {end.AddDays(-1):d}", Style = HeaderLabelStyle });
            var appointments = AppointmentsSource?.OfType<Appointment>()
                .Where(a => a.Start < end && (a.End > start || a.Start >= start) && view.ShowsDay(a.Start))
                .OrderBy(a => a.Start) ?? Enumerable.Empty<Appointment>();
            foreach (Appointment a in appointments)
            {
                // Each appointment gives one occurrence here, with no recurrence expanded, while
                // Telerik's scheduler gives a recurring appointment an occurrence for each
                // repetition in the range.
                var node = new AppointmentNode(new Occurrence(a));
                shown.Add(node);
                View content = AppointmentTemplate?.CreateContent() as View ?? new Label { Text = a.Subject };
                content.BindingContext = node;
                string when = a.IsAllDay ? $"{a.Start:d} all day" : $"{a.Start:g} - {a.End:t}";
                Children.Add(new HorizontalStackLayout { Spacing = 6, Children = { new Label { Text = when }, content } });
            }
        }
    }
}

namespace Telerik.Maui.Controls.Scheduler
{
    public class Appointment
    {
        public virtual DateTime Start { get; set; }
        public virtual DateTime End { get; set; }
        public virtual string Subject { get; set; }
        public virtual bool IsAllDay { get; set; }
    }

    public class Occurrence
    {
        public Occurrence(Appointment appointment) => Appointment = appointment;

        public Appointment Appointment { get; }
    }

    // The BindingContext of an appointment's view.
    public class AppointmentNode
    {
        public AppointmentNode(Occurrence occurrence) => Occurrence = occurrence;

        public Occurrence Occurrence { get; }
    }

    public class AppointmentTappedEventArgs : EventArgs
    {
        public AppointmentTappedEventArgs(Occurrence data) => Data = data;

        public Occurrence Data { get; }
    }

    public abstract class ViewDefinitionBase : BindableObject
    {
        public string Title { get; set; }

        // The visible days [start, end) around the current date.
        internal abstract (DateTime, DateTime) GetRange(DateTime current);

        internal virtual bool ShowsDay(DateTime day) => true;
    }

    public class DayViewDefinition : ViewDefinitionBase
    {
        public DayViewDefinition() => Title = "Day";

        internal override (DateTime, DateTime) GetRange(DateTime current) => (current, current.AddDays(1));
    }

    public class MultidayViewDefinition : ViewDefinitionBase
    {
        public MultidayViewDefinition() => Title = "Multiday";

        public int VisibleDays { get; set; } = 1;

        internal override (DateTime, DateTime) GetRange(DateTime current) => (current, current.AddDays(VisibleDays));
    }

    public class WeekViewDefinition : ViewDefinitionBase
    {
        public WeekViewDefinition() => Title = "Week";

        public bool IsWeekendVisible { get; set; } = true;

        internal override (DateTime, DateTime) GetRange(DateTime current)
        {
            int back = ((int)current.DayOfWeek - (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek + 7) % 7;
            return (current.AddDays(-back), current.AddDays(7 - back));
        }

        internal override bool ShowsDay(DateTime day) =>
            IsWeekendVisible || (day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday);
    }

    public class MonthViewDefinition : ViewDefinitionBase
    {
        public MonthViewDefinition() => Title = "Month";

        internal override (DateTime, DateTime) GetRange(DateTime current)
        {
            var first = new DateTime(current.Year, current.Month, 1);
            return (first, first.AddMonths(1));
        }
    }

    public class DateNode
    {
        public DateNode(DateTime date) => Date = date;

        public DateTime Date { get; }
        public bool IsToday => Date.Date == DateTime.Today;
    }

    // Picks the style of a day's label; the default gives today its own style.
    public class DayStyleSelector
    {
        public Style NormalLabelStyle { get; set; } = new Style(typeof(Label));
        public Style TodayLabelStyle { get; set; } = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold } } };

        public virtual Style SelectStyle(object item, BindableObject bindable) =>
            ((DateNode)item).IsToday ? TodayLabelStyle : NormalLabelStyle;
    }

    public class SchedulerDatePicker : ContentView
    {
        public static readonly BindableProperty ButtonStyleProperty =
            BindableProperty.Create(nameof(ButtonStyle), typeof(Style), typeof(SchedulerDatePicker));

        public Style ButtonStyle
        {
            get => (Style)GetValue(ButtonStyleProperty);
            set => SetValue(ButtonStyleProperty, value);
        }
    }

    public class SchedulerDropDownButton : ContentView
    {
        public static readonly BindableProperty ButtonStyleProperty =
            BindableProperty.Create(nameof(ButtonStyle), typeof(Style), typeof(SchedulerDropDownButton));

        public Style ButtonStyle
        {
            get => (Style)GetValue(ButtonStyleProperty);
            set => SetValue(ButtonStyleProperty, value);
        }
    }

    // A view definition's name in the scheduler's header.
    public class NonVirtualizedItemsControlItemContainer : ContentView
    {
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(NonVirtualizedItemsControlItemContainer));

        public static readonly BindableProperty BorderThicknessProperty =
            BindableProperty.Create(nameof(BorderThickness), typeof(Thickness), typeof(NonVirtualizedItemsControlItemContainer));

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public Thickness BorderThickness
        {
            get => (Thickness)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }
    }
}

namespace Telerik.Maui.Controls.Scheduler.Commands
{
    public class SchedulerDialogOpeningEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }
}
