// Stand-in for Telerik UI for .NET MAUI: RadCollectionView, a grid of item views built from ItemTemplate.
using System.Collections;
using System.Collections.Specialized;

namespace Telerik.Maui.Controls
{
    public class CollectionViewGridLayout
    {
        public int SpanCount { get; set; } = 1;

        public double VerticalItemSpacing { get; set; }

        public double HorizontalItemSpacing { get; set; }
    }

    // The frame around one item's view.
    public class RadCollectionViewItemView : RadBorder
    {
    }

    // Its children are the item views, one RadCollectionViewItemView per item (BindingContext = the item),
    // placed SpanCount to a row; they are rebuilt whenever the items or the templates change.
    public class RadCollectionView : Grid
    {
        public static readonly BindableProperty ItemsSourceProperty = ControlsProp.Create<RadCollectionView, IEnumerable>(nameof(ItemsSource),
            changed: (b, o, n) => ((RadCollectionView)b).OnItemsSourceChanged(o as INotifyCollectionChanged, n as INotifyCollectionChanged));
        public static readonly BindableProperty ItemTemplateProperty = ControlsProp.Create<RadCollectionView, DataTemplate>(nameof(ItemTemplate), changed: OnChanged);
        public static readonly BindableProperty ItemViewStyleProperty = ControlsProp.Create<RadCollectionView, Style>(nameof(ItemViewStyle), changed: OnChanged);
        public static readonly BindableProperty ItemsLayoutProperty = ControlsProp.Create<RadCollectionView, CollectionViewGridLayout>(nameof(ItemsLayout), changed: OnChanged);
        public static readonly BindableProperty DisplayMemberPathProperty = ControlsProp.Create<RadCollectionView, string>(nameof(DisplayMemberPath), changed: OnChanged);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public Style ItemViewStyle
        {
            get => (Style)GetValue(ItemViewStyleProperty);
            set => SetValue(ItemViewStyleProperty, value);
        }

        public CollectionViewGridLayout ItemsLayout
        {
            get => (CollectionViewGridLayout)GetValue(ItemsLayoutProperty);
            set => SetValue(ItemsLayoutProperty, value);
        }

        // The item member a plain Label shows when there is no ItemTemplate.
        public string DisplayMemberPath
        {
            get => (string)GetValue(DisplayMemberPathProperty);
            set => SetValue(DisplayMemberPathProperty, value);
        }

        private static void OnChanged(BindableObject b, object o, object n)
        {
            ((RadCollectionView)b).Rebuild();
        }

        private void OnItemsSourceChanged(INotifyCollectionChanged oldItems, INotifyCollectionChanged newItems)
        {
            if (oldItems != null)
            {
                oldItems.CollectionChanged -= OnItemsChanged;
            }
            if (newItems != null)
            {
                newItems.CollectionChanged += OnItemsChanged;
            }
            Rebuild();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Rebuild();
        }

        /// <summary>
        /// Every change clears and recreates all item views, so template-made views are new objects
        /// after any add, remove or template change. Telerik's RadCollectionView virtualizes its
        /// item views rather than building one for every item up front.
        /// </summary>
        private void Rebuild()
        {
            Children.Clear();
            RowDefinitions.Clear();
            ColumnDefinitions.Clear();
            var layout = ItemsLayout ?? new CollectionViewGridLayout();
            int span = Math.Max(1, layout.SpanCount);
            ColumnSpacing = layout.HorizontalItemSpacing;
            RowSpacing = layout.VerticalItemSpacing;
            for (int c = 0; c < span; c++)
            {
                ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            }
            if (ItemsSource == null)
            {
                return;
            }
            int i = 0;
            foreach (object item in ItemsSource)
            {
                var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                View view = template?.CreateContent() as View;
                if (view == null)
                {
                    var label = new Label();
                    label.SetBinding(Label.TextProperty, string.IsNullOrEmpty(DisplayMemberPath) ? "." : DisplayMemberPath);
                    view = label;
                }
                var cell = new RadCollectionViewItemView { Style = ItemViewStyle, Content = view, BindingContext = item };
                if (i % span == 0)
                {
                    RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                }
                Grid.SetRow(cell, i / span);
                Grid.SetColumn(cell, i % span);
                Children.Add(cell);
                i++;
            }
        }
    }
}
