// Stand-in for the phone's display: the current page as text, and what a finger can reach on it.
using System.Globalization;
using System.Reflection;
using System.Text;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.Compatibility.DataControls;
using Telerik.Maui.Controls.Compatibility.DataControls.ListView;
using Telerik.Maui.Controls.Scheduler;

namespace SelteDex.Device
{
    /// <summary>One thing on the screen: an element or a toolbar/menu item, the page's name for it, and whether it is visible.</summary>
    public record Shown(object Item, string Name, bool Visible);

    public partial class Phone
    {
        /// <summary>Everything on the current page (hidden ones too), in order.</summary>
        public IReadOnlyList<Shown> Elements => loop.Invoke(Scan);

        /// <summary>The element or item the page calls name (hidden or not), or null.</summary>
        public T Find<T>(string name) where T : class => Elements.Where(s => s.Name == name).Select(s => s.Item).OfType<T>().FirstOrDefault();

        object Find(string name, bool visibleOnly) => Scan().FirstOrDefault(s => s.Name == name && (s.Visible || !visibleOnly))?.Item;

        // The pages from the window's down to the one shown: navigation pages, tabbed pages, the current page.
        List<Page> Pages()
        {
            var pages = new List<Page>();
            for (Page p = Window?.Page; p != null; p = p switch { NavigationPage n => n.CurrentPage, TabbedPage t => t.CurrentPage, FlyoutPage f => f.Detail, _ => null })
            {
                pages.Add(p);
            }
            return pages;
        }

        List<Shown> Scan()
        {
            var pages = Pages();
            var found = pages.SelectMany(p => p.ToolbarItems).Select(t => ((object)t, true)).ToList();
            Walk(pages.Last(), true, found);
            var names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
            foreach (var owner in pages.Concat(found.Select(f => f.Item1)))
            {
                for (var t = owner.GetType(); t != null && t.Assembly == typeof(SelteDex.App).Assembly; t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        string name = f.Name.StartsWith('<') ? f.Name[1..f.Name.IndexOf('>')] : f.Name;
                        if (f.GetValue(owner) is BindableObject b)
                        {
                            names.TryAdd(b, name);
                        }
                        else if (f.GetValue(owner) is BindableObject[] array)
                        {
                            for (int i = 0; i < array.Length; i++)
                            {
                                if (array[i] != null)
                                {
                                    names.TryAdd(array[i], $"{name}[{i}]");
                                }
                            }
                        }
                    }
                }
            }
            return found.Select(f => new Shown(f.Item1, names.GetValueOrDefault(f.Item1), f.Item2)).ToList();
        }

        static void Walk(object o, bool visible, List<(object, bool)> found)
        {
            visible &= o is not VisualElement v || v.IsVisible;
            found.Add((o, visible));
            switch (o)
            {
                case RadToolbar t:
                    found.AddRange(t.Items.Select(i => ((object)i, visible)));
                    return;
                case RadNavigationView n:
                    found.AddRange(n.Items.Select(i => ((object)i, visible)));
                    if (n.Content != null)
                    {
                        Walk(n.Content, visible, found);
                    }
                    return;
                // On a real screen these Telerik controls render their inner views. Here they are
                // not walked into, and only Shows and Rows report what they hold.
                case RadListView or RadDataGrid or RadScheduler or RadPickerBase or RadTemplatedButton or RadCalendar:
                    return;
                case IVisualTreeElement e:
                    foreach (var c in e.GetVisualChildren())
                    {
                        Walk(c, visible, found);
                    }
                    return;
            }
        }

        /// <summary>The current page as text: title, tabs, toolbar, then each visible element with its name, kind and what it shows.</summary>
        public string Screen() => loop.Invoke(() =>
        {
            var sb = new StringBuilder();
            var pages = Pages();
            var nav = pages.OfType<NavigationPage>().LastOrDefault();
            sb.Append("# ").Append((nav?.CurrentPage ?? pages.Last()).Title);
            sb.Append(nav?.Navigation.NavigationStack.Count > 1 ? "  [< back]" : "").AppendLine(pages.Last().IsBusy ? " (busy)" : "");
            foreach (var t in pages.OfType<TabbedPage>())
            {
                sb.AppendLine("tabs: " + string.Join(" | ", t.Children.Select(c => c == t.CurrentPage ? $"*{c.Title}*" : c.Title)));
            }
            var shown = Scan().Where(s => s.Visible).ToList();
            var toolbar = shown.Where(s => s.Item is ToolbarItem).Select(s => Shows(s.Item)).ToList();
            if (toolbar.Count > 0)
            {
                sb.AppendLine("toolbar: " + string.Join(" ", toolbar));
            }
            foreach (var s in shown.Where(s => s.Item is not (ToolbarItem or ButtonToolbarItem or NavigationViewItem)))
            {
                string text = Shows(s.Item);
                var rows = Rows(s.Item);
                if (rows != null)
                {
                    text = $"{rows.Count} {(s.Item is RadScheduler ? "appointments" : "rows")}" + (s.Item is RadDataGrid g ? "; columns: " + string.Join(" | ", Columns(g).Select(c => c.HeaderText ?? c.PropertyName)) : "");
                }
                if (text == null || text == "" && s.Name == null)
                {
                    continue;
                }
                sb.Append(s.Name == null ? "" : s.Name + " ").Append(s.Item.GetType().Name).Append(": ").Append(text);
                sb.AppendLine(s.Item is VisualElement { IsEnabled: false } ? " (disabled)" : "");
                foreach (var row in rows ?? new List<string>())
                {
                    sb.AppendLine(row);
                }
            }
            return sb.ToString();
        });

        // What an element shows in one line, or null for what shows nothing by itself (layouts).
        static string Shows(object o) => o switch
        {
            Label l => l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text ?? "",
            InputView i => (i is Entry { IsPassword: true } ? new string('*', i.Text?.Length ?? 0) : i.Text) is { Length: > 0 } t ? $"\"{t}\"" : $"\"\" ({i.Placeholder})",
            Switch s => s.IsToggled ? "on" : "off",
            Button or RadTemplatedButton or MenuItem or ButtonToolbarItem or NavigationViewItem => $"[{Text(o)}]",
            RadToolbar t => string.Join(" ", t.Items.Select(Shows)),
            RadNavigationView n => string.Join(" ", n.Items.Select(Shows)),
            Picker p => Choice(p.SelectedIndex >= 0 ? p.Items[p.SelectedIndex] : null, p.Title, p.Items),
            RadListPicker p => Choice(p.SelectedItem == null ? null : p.GetDisplayText(p.SelectedItem), p.Placeholder, p.ItemsSource?.Cast<object>().Select(p.GetDisplayText)),
            RadDatePicker d => Format(d.Date) ?? "(none)",
            DatePicker d => Format(d.Date) ?? "(none)",
            RadCalendar c => Format(c.SelectedDate) ?? "(none)",
            RadTimePicker t => Format(t.Time) ?? "(none)",
            TimePicker t => Format(t.Time) ?? "(none)",
            Image i => (i.Source as FileImageSource)?.File,
            RefreshView r => r.IsRefreshing ? "refreshing" : "pull to refresh",
            _ => null,
        };

        static string Choice(string selected, string placeholder, IEnumerable<string> items) =>
            $"{(selected == null ? $"({placeholder ?? "none"})" : Blank(selected))} of {{{string.Join(" | ", (items ?? Enumerable.Empty<string>()).Select(Blank))}}}";

        static string Blank(string text) => string.IsNullOrWhiteSpace(text) ? $"\"{text}\"" : text;

        // The text a finger can tap by.
        static string Text(object o) => o switch
        {
            Button b => b.Text,
            RadTemplatedButton t => t.Content as string ?? (t.Content as Label)?.Text,
            MenuItem m => m.Text,
            ButtonToolbarItem i => i.Text,
            NavigationViewItem n => n.Text,
            _ => null,
        };

        static string Format(object value) => value switch
        {
            null => null,
            DateTime d => d.ToString(d.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
            TimeSpan t => t.ToString(@"hh\:mm", CultureInfo.InvariantCulture),
            IFormattable f => f.ToString(null, CultureInfo.CurrentCulture),
            _ => value.ToString(),
        };

        static IEnumerable<Telerik.Maui.Controls.DataGrid.DataGridColumn> Columns(RadDataGrid g) => g.Columns.Where(c => c.IsVisible);

        // The rows of a list, grid or scheduler as the person reads them (a grid's selected row marked '>'), or null.
        static List<string> Rows(object o)
        {
            switch (o)
            {
                case RadListView l:
                    return l.GetItems().Select((item, n) => $"  {n + 1}. {Template(l.ItemTemplate, item, l)}").ToList();
                case RadDataGrid g:
                    return g.GetRows().Select((item, n) => $"{(Equals(item, g.SelectedItem) ? ">" : " ")} {n + 1}. " + string.Join(" | ", Columns(g).Select(c =>
                    {
                        object value = c.PropertyName == null ? null : item.GetType().GetProperty(c.PropertyName)?.GetValue(item);
                        return c.CellContentFormat != null && value != null ? string.Format(CultureInfo.CurrentCulture, c.CellContentFormat, value) : Format(value) ?? "";
                    }))).ToList();
                case RadScheduler s:
                    return (s.AppointmentsSource?.OfType<Appointment>() ?? Enumerable.Empty<Appointment>()).OrderBy(a => a.Start)
                        .Select((a, n) => $"  {n + 1}. {a.Start:yyyy-MM-dd HH:mm}-{a.End:HH:mm} {a.Subject}").ToList();
            }
            return null;
        }

        // An item's view made from the list's template, read as its visible texts.
        static string Template(DataTemplate template, object item, BindableObject container)
        {
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, container);
            }
            object content = template?.CreateContent();
            var view = (content as ListViewTemplateCell)?.View ?? (content as ViewCell)?.View ?? content as View;
            if (view == null)
            {
                return item?.ToString();
            }
            view.BindingContext = item;
            var found = new List<(object, bool)>();
            Walk(view, true, found);
            return string.Join(" | ", found.Where(f => f.Item2).Select(f => Shows(f.Item1)).Where(t => !string.IsNullOrEmpty(t)));
        }
    }
}
