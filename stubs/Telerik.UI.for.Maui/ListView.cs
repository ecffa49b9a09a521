// Stand-in for Telerik UI for .NET MAUI: RadListView (item views from a template, tap and swipe of an item).
using System.Collections;
using System.Collections.Specialized;
using Telerik.Maui.Controls.Compatibility.DataControls.ListView;

namespace Telerik.Maui.Controls.Compatibility.DataControls
{
    // A vertical stack of one view per item, each built from ItemTemplate with the item as BindingContext.
    public class RadListView : VerticalStackLayout
    {
        IEnumerable itemsSource;
        ListViewLinearLayout layoutDefinition;
        object swipedItem;

        public event EventHandler<ItemTapEventArgs> ItemTapped;
        public event EventHandler<ItemSwipeCompletedEventArgs> ItemSwipeCompleted;

        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                if (itemsSource is INotifyCollectionChanged old)
                {
                    old.CollectionChanged -= OnCollectionChanged;
                }
                itemsSource = value;
                if (value is INotifyCollectionChanged now)
                {
                    now.CollectionChanged += OnCollectionChanged;
                }
                Rebuild();
            }
        }

        public DataTemplate ItemTemplate { get; set; }
        public DataTemplate ItemSwipeContentTemplate { get; set; }
        public bool IsItemSwipeEnabled { get; set; }
        public Thickness SwipeOffset { get; set; }
        public double SwipeThreshold { get; set; }
        public ListViewSelectionMode SelectionMode { get; set; } = ListViewSelectionMode.Single;
        public object SelectedItem { get; set; }

        public ListViewLinearLayout LayoutDefinition
        {
            get => layoutDefinition;
            set
            {
                layoutDefinition = value;
                Spacing = value?.VerticalItemSpacing ?? 0;
            }
        }

        public IList<object> GetItems() => itemsSource?.Cast<object>().ToList() ?? new List<object>();

        public void TapItem(object item)
        {
            CheckItem(item);
            if (SelectionMode != ListViewSelectionMode.None)
            {
                SelectedItem = item;
            }
            ItemTapped?.Invoke(this, new ItemTapEventArgs(item));
        }

        // A swipe moves the item by offset (right is positive), at most as far as SwipeOffset allows;
        // one shorter than SwipeThreshold springs back without completing.
        public void SwipeItem(object item, double offset)
        {
            CheckItem(item);
            double max = offset > 0 ? SwipeOffset.Left : SwipeOffset.Right;
            if (!IsItemSwipeEnabled || Math.Abs(offset) < SwipeThreshold || max == 0)
            {
                return;
            }
            offset = Math.Sign(offset) * Math.Min(Math.Abs(offset), max);
            swipedItem = item;
            Rebuild();
            ItemSwipeCompleted?.Invoke(this, new ItemSwipeCompletedEventArgs(item, offset));
        }

        /// <summary>
        /// isAnimated is ignored here, and the swiped item is restored at once by rebuilding every
        /// view, whereas Telerik's RadListView animates the item back when isAnimated is true.
        /// </summary>
        public void EndItemSwipe(bool isAnimated = true)
        {
            swipedItem = null;
            Rebuild();
        }

        void CheckItem(object item)
        {
            if (!GetItems().Contains(item))
            {
                throw new ArgumentException("The item is not in this list.");
            }
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        /// <summary>
        /// All item views are rebuilt on every collection change and swipe, so views from
        /// ItemTemplate are new objects each time, unlike Telerik's list, which virtualizes its
        /// items.
        /// </summary>
        void Rebuild()
        {
            Children.Clear();
            foreach (object item in GetItems())
            {
                // A swiped item shows its swipe content (the actions under it) above its own view.
                if (Equals(item, swipedItem) && ItemSwipeContentTemplate?.CreateContent() is View swipe)
                {
                    swipe.BindingContext = item;
                    Children.Add(swipe);
                }
                object content = ItemTemplate?.CreateContent();
                View view = (content as ListViewTemplateCell)?.View ?? content as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                Children.Add(view);
            }
        }
    }
}

namespace Telerik.Maui.Controls.Compatibility.DataControls.ListView
{
    public class ListViewTemplateCell : BindableObject
    {
        public View View { get; set; }
    }

    public class ListViewLinearLayout : BindableObject
    {
        public double VerticalItemSpacing { get; set; }
    }

    public class ItemTapEventArgs : EventArgs
    {
        public ItemTapEventArgs(object item) => Item = item;

        public object Item { get; }
    }

    public class ItemSwipeCompletedEventArgs : EventArgs
    {
        public ItemSwipeCompletedEventArgs(object item, double offset)
        {
            Item = item;
            Offset = offset;
        }

        public object Item { get; }
        public double Offset { get; }
    }
}
