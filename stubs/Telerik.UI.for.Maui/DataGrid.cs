// Stand-in for Telerik UI for .NET MAUI: RadDataGrid, its columns, sort descriptors, edit commands and appearance styles.
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using Telerik.Maui.Controls.Data;
using Telerik.Maui.Controls.DataGrid;

namespace Telerik.Maui.Controls
{
    /// <summary>
    /// This stub draws no rows, headers or cells, and UserFilterMode, UserGroupMode, UserSortMode
    /// and SelectionUnit are only stored, whereas Telerik's RadDataGrid acts on them in its UI.
    /// </summary>
    public class RadDataGrid : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadDataGrid));

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(RadDataGrid), null, BindingMode.TwoWay,
                coerceValue: (b, v) => ((RadDataGrid)b).SelectionMode == DataGridSelectionMode.None ? null : v);

        public RadDataGrid()
        {
            Commands = new DataGridCommandCollection(this);
            CommandService = new DataGridCommandService(this);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// AutoGenerateColumns is never read here, so Columns holds only what the app adds, and
        /// EditCell finds no column for any other property. Telerik's grid generates columns from
        /// the item properties when this is true.
        /// </summary>
        public bool AutoGenerateColumns { get; set; } = true;
        public DataGridUserFilterMode UserFilterMode { get; set; }
        public DataGridUserGroupMode UserGroupMode { get; set; }
        public DataGridUserSortMode UserSortMode { get; set; }
        public DataGridUserEditMode UserEditMode { get; set; }
        public DataGridSelectionMode SelectionMode { get; set; } = DataGridSelectionMode.Single;
        public DataGridSelectionUnit SelectionUnit { get; set; }
        public ObservableCollection<DataGridColumn> Columns { get; } = new ObservableCollection<DataGridColumn>();
        public ObservableCollection<SortDescriptorBase> SortDescriptors { get; } = new ObservableCollection<SortDescriptorBase>();
        public DataGridCommandCollection Commands { get; }
        public DataGridCommandService CommandService { get; }
        internal EditContext CurrentEdit { get; set; }

        // The rows in display order: ItemsSource sorted by SortDescriptors, first descriptor first.
        public IList<object> GetRows()
        {
            IEnumerable<object> rows = ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>();
            IOrderedEnumerable<object> sorted = null;
            foreach (PropertySortDescriptor d in SortDescriptors.OfType<PropertySortDescriptor>())
            {
                Func<object, object> key = o => GetProperty(o, d.PropertyName);
                bool up = d.SortOrder == SortOrder.Ascending;
                sorted = sorted == null
                    ? (up ? rows.OrderBy(key, Comparer<object>.Default) : rows.OrderByDescending(key, Comparer<object>.Default))
                    : (up ? sorted.ThenBy(key, Comparer<object>.Default) : sorted.ThenByDescending(key, Comparer<object>.Default));
            }
            return (sorted ?? rows).ToList();
        }

        // The user edits one cell: BeginEdit, then CommitEdit, each through Commands (or the default).
        public void EditCell(object item, string propertyName, object value)
        {
            if (!GetRows().Contains(item))
            {
                throw new ArgumentException("The item is not a row of this grid.");
            }
            DataGridColumn column = Columns.FirstOrDefault(c => c.PropertyName == propertyName)
                ?? throw new ArgumentException($"No column shows '{propertyName}'.");
            var context = new EditContext(item, column, value);
            CommandService.ExecuteCommand(DataGridCommandId.BeginEdit, context);
            CommandService.ExecuteCommand(DataGridCommandId.CommitEdit, context);
        }

        internal static object GetProperty(object item, string name) =>
            item?.GetType().GetProperty(name)?.GetValue(item);
    }
}

namespace Telerik.Maui.Controls.Data
{
    public enum SortOrder
    {
        Ascending,
        Descending
    }

    public abstract class SortDescriptorBase : BindableObject
    {
        public SortOrder SortOrder { get; set; }
    }

    public class PropertySortDescriptor : SortDescriptorBase
    {
        public string PropertyName { get; set; }
    }
}

namespace Telerik.Maui.Controls.DataGrid
{
    public enum DataGridUserFilterMode { Auto, Disabled }
    public enum DataGridUserGroupMode { Auto, Disabled }
    public enum DataGridUserSortMode { Auto, None }
    public enum DataGridUserEditMode { None, Cell }
    public enum DataGridSelectionMode { None, Single }
    public enum DataGridSelectionUnit { Row }
    public enum DataGridCommandId { BeginEdit, CommitEdit }

    public abstract class DataGridColumn : BindableObject
    {
        public string HeaderText { get; set; }
        public string PropertyName { get; set; }
        public string Name { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool CanUserEdit { get; set; } = true;
        public bool CanUserFilter { get; set; } = true;
        public string CellContentFormat { get; set; }
        public Style HeaderStyle { get; set; }

        // Turns an edited value into the value stored in the row's property of type 'type'.
        internal virtual object ToPropertyValue(object value, object current, Type type)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || t.IsInstanceOfType(value))
            {
                return value;
            }
            if (value is string s)
            {
                return s.Length == 0 && t != type ? null : TypeDescriptor.GetConverter(t).ConvertFromString(null, CultureInfo.CurrentCulture, s);
            }
            return t == typeof(string) ? Convert.ToString(value, CultureInfo.CurrentCulture) : Convert.ChangeType(value, t, CultureInfo.CurrentCulture);
        }
    }

    public class DataGridTextColumn : DataGridColumn
    {
    }

    public class DataGridComboBoxColumn : DataGridColumn
    {
    }

    public class DataGridDateColumn : DataGridColumn
    {
    }

    public class DataGridTimeColumn : DataGridColumn
    {
        // A time edit keeps the date of a DateTime property and changes only its time of day.
        internal override object ToPropertyValue(object value, object current, Type type)
        {
            if (current is DateTime day && value != null)
            {
                TimeSpan time = value is TimeSpan ts ? ts
                    : value is DateTime dt ? dt.TimeOfDay
                    : DateTime.Parse(value.ToString(), CultureInfo.CurrentCulture).TimeOfDay;
                return day.Date + time;
            }
            return base.ToPropertyValue(value, current, type);
        }
    }

    /// <summary>
    /// The three appearance classes are empty, so none of the colors, fonts or thicknesses Telerik
    /// gives them can be set on them in this stub.
    /// </summary>
    public class DataGridColumnHeaderAppearance : BindableObject
    {
    }

    public class DataGridBorderAppearance : BindableObject
    {
    }

    public class DataGridTextCellAppearance : BindableObject
    {
    }

    // The cell being edited and the value the user entered.
    public class EditContext
    {
        public EditContext(object item, DataGridColumn column, object value)
        {
            Item = item;
            Column = column;
            Value = value;
        }

        public object Item { get; }
        public DataGridColumn Column { get; }
        public object Value { get; set; }
    }

    public class DataGridCommand
    {
        public DataGridCommandId Id { get; set; }
        public RadDataGrid Owner { get; internal set; }

        public virtual bool CanExecute(object parameter) => true;

        public virtual void Execute(object parameter) => Owner.CommandService.ExecuteDefaultCommand(Id, parameter);
    }

    public class DataGridCommandCollection : Collection<DataGridCommand>
    {
        readonly RadDataGrid owner;

        internal DataGridCommandCollection(RadDataGrid owner) => this.owner = owner;

        protected override void InsertItem(int index, DataGridCommand item)
        {
            item.Owner = owner;
            base.InsertItem(index, item);
        }
    }

    public class DataGridCommandService
    {
        readonly RadDataGrid owner;

        internal DataGridCommandService(RadDataGrid owner) => this.owner = owner;

        // Runs the user's command registered for id, or the grid's own when there is none.
        public void ExecuteCommand(DataGridCommandId id, object parameter)
        {
            DataGridCommand command = owner.Commands.LastOrDefault(c => c.Id == id);
            if (command == null)
            {
                ExecuteDefaultCommand(id, parameter);
            }
            else if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        public void ExecuteDefaultCommand(DataGridCommandId id, object parameter)
        {
            var context = (EditContext)parameter;
            if (id == DataGridCommandId.BeginEdit)
            {
                if (owner.UserEditMode == DataGridUserEditMode.None || !context.Column.CanUserEdit)
                {
                    throw new InvalidOperationException($"The {context.Column.HeaderText} column cannot be edited.");
                }
                owner.CurrentEdit = context;
                return;
            }
            if (owner.CurrentEdit != context)
            {
                throw new InvalidOperationException("No edit of this cell is in progress.");
            }
            owner.CurrentEdit = null;
            var property = context.Item.GetType().GetProperty(context.Column.PropertyName);
            property.SetValue(context.Item, context.Column.ToPropertyValue(context.Value, property.GetValue(context.Item), property.PropertyType));
        }
    }
}
