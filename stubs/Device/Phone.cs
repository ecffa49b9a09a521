// Stand-in for the phone running SelteDex: starts the app as the MAUI platform would, shows alerts, and acts on typed commands.
using System.Globalization;
using System.Reflection;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Platform;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.Compatibility.DataControls;
using Telerik.Maui.Controls.Scheduler;

namespace SelteDex.Device
{
    /// <summary>An alert the app showed: title, message and its buttons.</summary>
    public record Alert(string Title, string Message, string[] Buttons);

    /// <summary>The phone with SelteDex on it. One runs at a time in a process; Start stops the one before.</summary>
    public partial class Phone
    {
        static Phone current;
        static string lastFolder;

        static Phone() => DependencyService.RegisterSingleton<IFontNamedSizeService>(new FontSizes());

        /// <summary>How long the app must stay without work to count as idle, and the longest wait for that.</summary>
        public static int QuietMs = 150, TimeoutMs = 60000;

        readonly Loop loop = new();
        readonly Network network = new();
        readonly List<Alert> alerts = new();
        readonly StringBuilder news = new();

        public string DataFolder { get; }
        public string PictureFile { get; }
        public Application App { get; private set; }
        public Window Window { get; private set; }

        /// <summary>Every alert shown since the start, oldest first.</summary>
        public IReadOnlyList<Alert> Alerts
        {
            get
            {
                lock (alerts)
                {
                    return alerts.ToList();
                }
            }
        }

        public bool Online => network.Online;

        /// <summary>The page the person looks at (top of the navigation stack; a tab's selected page).</summary>
        public Page CurrentPage => loop.Invoke(() => Pages().Last());

        public static Phone Start(string dataFolder, bool online = true, double latitude = 0, double longitude = 0, string pictureFile = null)
        {
            current?.Stop();
            return current = new Phone(dataFolder, online, latitude, longitude, pictureFile);
        }

        Phone(string dataFolder, bool online, double latitude, double longitude, string pictureFile)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            PictureFile = pictureFile == null ? null : Path.GetFullPath(pictureFile);
            Directory.CreateDirectory(DataFolder);
            // LocalApplicationData (where App.Database opens SWMSQLite.db3) follows XDG_DATA_HOME on Linux.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            network.Online = online;
            Camera.MAUI.CameraView.SuppliedPicture = PictureFile == null ? null : File.ReadAllBytes(PictureFile);
            Install(typeof(Preferences), "SetDefault", new FilePreferences(Path.Combine(DataFolder, "preferences.json")));
            Install(typeof(Connectivity), "SetCurrent", network);
            Install(typeof(DeviceInfo), "SetCurrent", new Android());
            Install(typeof(Geolocation), "SetDefault", new Gps(latitude, longitude));
            if (lastFolder != DataFolder)
            {
                // The app's static database field is cleared only when the data folder differs
                // from the last start. A restart on the same folder keeps whatever that field
                // already holds.
                typeof(SelteDex.App).GetField("database", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                lastFolder = DataFolder;
            }
            loop.Crashed = e => Note($"CRASH {e.GetType().Name}: {e.Message}");
            DispatcherProvider.SetCurrent(loop);
            loop.Invoke(() =>
            {
                var mauiApp = MauiProgram.CreateMauiApp();
                App = (Application)mauiApp.Services.GetRequiredService<IApplication>();
                var context = new MauiContext(new Services(mauiApp.Services, ShowAlert));
                Window = (Window)((IApplication)App).CreateWindow(new ActivationState(context));
                new object().SetWindowHandler(Window, context);
                ((IWindow)Window).Created();
                ((IWindow)Window).Activated();
                return 0;
            });
            WaitIdle();
        }

        /// <summary>
        /// Calls MAUI's internal static setters by reflection, so Preferences, Connectivity,
        /// DeviceInfo and Geolocation answer from these objects rather than from a platform
        /// implementation.
        /// </summary>
        static void Install(Type type, string method, object implementation) =>
            type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new[] { implementation });

        /// <summary>Turns the phone off: its UI thread ends.</summary>
        public void Stop()
        {
            loop.Stop();
            if (current == this)
            {
                current = null;
            }
        }

        Task<bool> ShowAlert(Page page, AlertArguments a)
        {
            var buttons = new[] { a.Accept, a.Cancel }.Where(b => b != null).ToArray();
            lock (alerts)
            {
                alerts.Add(new Alert(a.Title, a.Message, buttons));
            }
            Note($"ALERT {a.Title}: {a.Message} {string.Join(" ", buttons.Select(b => "[" + b + "]"))}");
            // The person presses the accept button, or the only one there is.
            a.SetResult(a.Accept != null);
            return Task.FromResult(a.Accept != null);
        }

        void Note(string line)
        {
            lock (news)
            {
                news.AppendLine(line);
            }
        }

        /// <summary>
        /// Gives up after TimeoutMs with no note. A run that never goes quiet for QuietMs still
        /// returns its screen, unlike a person who would wait.
        /// </summary>
        void WaitIdle()
        {
            long end = Environment.TickCount64 + TimeoutMs;
            while (!loop.IsIdle(QuietMs) && Environment.TickCount64 < end)
            {
                Thread.Sleep(50);
            }
        }

        /// <summary>Runs f on the phone's UI thread (for tests reading or changing elements).</summary>
        public T Ui<T>(Func<T> f) => loop.Invoke(f);

        /// <summary>Performs one command, waits until the app is idle, and returns what was shown meanwhile and the screen.</summary>
        public string Run(string command)
        {
            try
            {
                var error = loop.Invoke(() => Do(command.Trim()));
                if (error != null)
                {
                    Note(error);
                }
            }
            catch (Exception e)
            {
                Note($"CRASH {e.GetType().Name}: {e.Message}");
            }
            WaitIdle();
            string screen = Screen();
            lock (news)
            {
                // What was noted during the command (alerts, crashes, errors) is printed above the
                // screen and then cleared, so each Run reports only its own news.
                screen = news + screen;
                news.Clear();
            }
            return screen;
        }

        // Splits "a b rest of line" into count parts, the last one taking the rest; "quoted words" count as one.
        static string[] Args(string text, int count)
        {
            var parts = new string[count];
            for (int i = 0; i < count; i++)
            {
                text = text.Trim();
                bool quoted = text.StartsWith('"');
                // An opening quote with no closing one takes the rest of the text: with count 1,
                // '"my name' gives 'my name'. An unquoted last part takes everything left, spaces
                // included.
                int end = quoted ? text.IndexOf('"', 1) : i == count - 1 ? text.Length : text.IndexOf(' ');
                end = end < 0 ? text.Length : end;
                parts[i] = text[(quoted ? 1 : 0)..end];
                text = end < text.Length ? text[(end + 1)..] : "";
            }
            return parts;
        }

        // One command on the UI thread; returns an error to print, or null.
        string Do(string line)
        {
            var words = Args(line, 2);
            string verb = words[0].ToLowerInvariant(), rest = words[1];
            switch (verb)
            {
                case "":
                case "show":
                    return null;
                case "online":
                case "offline":
                    network.Switch(verb == "online");
                    return null;
                case "back":
                    return Window.Page.SendBackButtonPressed() ? null : "nothing to go back to";
                case "tab":
                    var tabs = Pages().OfType<TabbedPage>().LastOrDefault();
                    rest = Args(rest, 1)[0];
                    var tab = tabs?.Children.FirstOrDefault(p => p.Title == rest);
                    if (tab == null)
                    {
                        return $"no tab '{rest}'";
                    }
                    tabs.CurrentPage = tab;
                    return null;
                case "tap":
                    return Tap(Args(rest, 1)[0]);
            }
            if (!Verbs.Contains(verb))
            {
                return $"unknown command '{verb}'";
            }
            // The last part takes the rest of the line, so the value may hold spaces. For example,
            // "edit grid 2 Hours 7.5" splits into target, row, column and value.
            var a = Args(rest, verb == "edit" ? 4 : verb == "row" ? 3 : 2);
            var target = Find(a[0], true);
            if (target == null)
            {
                return a[0] == "" ? $"usage: {verb} NAME ..." : $"no '{a[0]}' on the screen";
            }
            if (target is VisualElement { IsEnabled: false })
            {
                return $"{a[0]} is disabled";
            }
            string value = a[^1];
            switch (verb, target)
            {
                case ("type", InputView input):
                    input.Text = value;
                    return null;
                case ("toggle", Switch s) when value is "on" or "off":
                    s.IsToggled = value == "on";
                    return null;
                // A plain Picker matches only an item with exactly the same text. Otherwise the
                // command falls through to the closing "cannot pick" message, since the
                // RadListPicker case does not match.
                case ("pick", Picker p) when p.Items.Contains(value):
                    p.SelectedIndex = p.Items.IndexOf(value);
                    return null;
                case ("pick", RadListPicker p):
                    var item = p.ItemsSource?.Cast<object>().FirstOrDefault(i => p.GetDisplayText(i).Trim() == value.Trim());
                    if (item == null)
                    {
                        return $"no item '{value}' in {a[0]}";
                    }
                    p.SelectedItem = item;
                    return null;
                case ("date", _) when DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date):
                    switch (target)
                    {
                        case RadDatePicker d:
                            d.Date = date;
                            return null;
                        case DatePicker d:
                            d.Date = date;
                            return null;
                        case RadCalendar c:
                            c.SelectedDate = date;
                            return null;
                        case RadScheduler s:
                            s.CurrentDate = date;
                            return null;
                    }
                    break;
                case ("time", _) when TimeSpan.TryParseExact(value, @"hh\:mm", CultureInfo.InvariantCulture, out var time):
                    switch (target)
                    {
                        case RadTimePicker t:
                            t.Time = time;
                            return null;
                        case TimePicker t:
                            t.Time = time;
                            return null;
                    }
                    break;
                case ("select", RadDataGrid g):
                    return Row(g.GetRows(), value, out var selected) ?? Set(() => g.SelectedItem = selected);
                case ("edit", RadDataGrid g):
                    var column = g.Columns.FirstOrDefault(c => c.HeaderText == a[2]) ?? g.Columns.FirstOrDefault(c => c.PropertyName == a[2]);
                    if (column == null)
                    {
                        return $"no column '{a[2]}' in {a[0]}";
                    }
                    return Row(g.GetRows(), a[1], out var edited) ?? Set(() => g.EditCell(edited, column.PropertyName, a[3]));
                case ("row", RadListView l):
                    var how = Args(a[2], 2);
                    var error = Row(l.GetItems(), a[1], out var row);
                    if (error != null || how[0] == "tap")
                    {
                        return error ?? Set(() => l.TapItem(row));
                    }
                    if (how[0] == "swipe" && double.TryParse(how[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var offset))
                    {
                        return Set(() => l.SwipeItem(row, offset));
                    }
                    return "usage: row LIST ROW tap|swipe OFFSET";
                case ("row", RadScheduler s):
                    var shifts = s.AppointmentsSource.OfType<Appointment>().OrderBy(x => x.Start).Cast<object>().ToList();
                    return Row(shifts, a[1], out var shift) ?? (s.IsShown((Appointment)shift) ? Set(() => s.TapAppointment((Appointment)shift)) : $"row {a[1]} is not in view");
                case ("refresh", RefreshView r):
                    // A command that reports it cannot execute is refused before IsRefreshing is
                    // set.
                    if (r.Command?.CanExecute(r.CommandParameter) == false)
                    {
                        return $"{a[0]} cannot refresh now";
                    }
                    r.IsRefreshing = true;
                    return null;
            }
            return $"cannot {verb} {a[0]} ({target.GetType().Name}) with '{value}'";
        }

        static readonly string[] Verbs = { "type", "toggle", "pick", "date", "time", "select", "edit", "row", "refresh" };

        static string Set(Action action)
        {
            action();
            return null;
        }

        static string Row(IList<object> rows, string number, out object row)
        {
            // Rows count from 1. For example, "0", "abc" or "3" against two rows gives "no row 3
            // (there are 2)" (or the matching number) and a null row.
            row = int.TryParse(number, out int n) && n >= 1 && n <= rows.Count ? rows[n - 1] : null;
            return row == null ? $"no row {number} (there are {rows.Count})" : null;
        }

        string Tap(string what)
        {
            // A name found by Find wins. Otherwise the first visible item whose text equals the
            // name exactly is tapped.
            var target = Find(what, true) ?? Scan().Where(i => i.Visible && Text(i.Item) == what).Select(i => i.Item).FirstOrDefault();
            switch (target)
            {
                case null:
                    return $"nothing to tap called '{what}'";
                case VisualElement { IsEnabled: false }:
                case MenuItem { IsEnabled: false }:
                    return $"{what} is disabled";
                case Button b:
                    ((IButtonController)b).SendClicked();
                    return null;
                case RadTemplatedButton b:
                    b.SendClicked();
                    return null;
                case MenuItem m:
                    ((IMenuItemController)m).Activate();
                    return null;
                case ButtonToolbarItem b:
                    b.SendClicked();
                    return null;
                case NavigationViewItem n:
                    n.SendClicked();
                    return null;
            }
            return $"{what} ({target.GetType().Name}) cannot be tapped";
        }
    }
}
