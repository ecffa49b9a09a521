// Stand-in for the phone's platform layer: the UI thread (dispatcher), Preferences, Connectivity, DeviceInfo, Geolocation.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Dispatching;

namespace SelteDex.Device
{
    /// <summary>The UI thread: one loop that is the dispatcher, its provider and the SynchronizationContext.</summary>
    public class Loop : SynchronizationContext, IDispatcherProvider, IDispatcher
    {
        readonly BlockingCollection<Action> queue = new();
        readonly Thread thread;
        int pending, operations;
        long lastWork = Environment.TickCount64;
        public Action<Exception> Crashed;

        public Loop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var work in queue.GetConsumingEnumerable())
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    // An exception from queued work is passed to Crashed and the loop goes on with
                    // the next item, whereas on a real phone an unhandled exception on the UI
                    // thread ends the app.
                    Crashed?.Invoke(e);
                }
                lastWork = Environment.TickCount64;
                Interlocked.Decrement(ref pending);
            }
        }

        public void Stop()
        {
            queue.CompleteAdding();
            if (Thread.CurrentThread != thread)
            {
                thread.Join(5000);
            }
        }

        bool Enqueue(Action work)
        {
            Interlocked.Increment(ref pending);
            try
            {
                queue.Add(work);
                return true;
            }
            catch (InvalidOperationException)
            {
                Interlocked.Decrement(ref pending);
                return false;
            }
        }

        /// <summary>Runs f on the UI thread and waits for its result (exceptions come back to the caller).</summary>
        public T Invoke<T>(Func<T> f)
        {
            if (!IsDispatchRequired)
            {
                return f();
            }
            var done = new TaskCompletionSource<T>();
            if (!Enqueue(() =>
            {
                try
                {
                    done.SetResult(f());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            }))
            {
                throw new InvalidOperationException("the phone is off");
            }
            return done.Task.GetAwaiter().GetResult();
        }

        /// <summary>True when nothing is queued or running, no async void handler is still under way, and nothing ran for the quiet time.</summary>
        public bool IsIdle(int quietMs) => Volatile.Read(ref pending) == 0 && Volatile.Read(ref operations) == 0 && Environment.TickCount64 - lastWork >= quietMs;

        // An async void method (every page's event handler) counts as under way from its start to its end.
        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() =>
        {
            d(state);
            return 0;
        });

        public override SynchronizationContext CreateCopy() => this;

        public IDispatcher GetForCurrentThread() => IsDispatchRequired ? null : this;

        public bool IsDispatchRequired => Thread.CurrentThread != thread;

        public bool Dispatch(Action action) => Enqueue(action);

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Enqueue(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => new Timer(this);

        class Timer : IDispatcherTimer
        {
            readonly Loop loop;
            System.Threading.Timer timer;
            public Timer(Loop loop) => this.loop = loop;
            public TimeSpan Interval { get; set; }
            public bool IsRepeating { get; set; } = true;
            public bool IsRunning => timer != null;
            public event EventHandler Tick;

            public void Start()
            {
                Stop();
                timer = new System.Threading.Timer(_ => loop.Enqueue(() =>
                {
                    if (!IsRepeating)
                    {
                        Stop();
                    }
                    Tick?.Invoke(this, EventArgs.Empty);
                }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
            }

            public void Stop()
            {
                timer?.Dispose();
                timer = null;
            }
        }
    }

    /// <summary>Preferences kept in a JSON file in the phone's data folder.</summary>
    class FilePreferences : IPreferences
    {
        readonly string file;
        readonly Dictionary<string, string> values;

        public FilePreferences(string file)
        {
            this.file = file;
            values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new();
        }

        static string Key(string key, string sharedName) => (sharedName ?? "") + "/" + key;

        void Save() => File.WriteAllText(file, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));

        public bool ContainsKey(string key, string sharedName = null)
        {
            lock (values)
            {
                return values.ContainsKey(Key(key, sharedName));
            }
        }

        public void Remove(string key, string sharedName = null)
        {
            lock (values)
            {
                values.Remove(Key(key, sharedName));
                Save();
            }
        }

        public void Clear(string sharedName = null)
        {
            lock (values)
            {
                foreach (var k in values.Keys.Where(k => k.StartsWith(Key("", sharedName))).ToList())
                {
                    values.Remove(k);
                }
                Save();
            }
        }

        public void Set<T>(string key, T value, string sharedName = null)
        {
            lock (values)
            {
                if (value == null)
                {
                    values.Remove(Key(key, sharedName));
                }
                else
                {
                    // Any value is kept as its invariant-culture text, with dates in round-trip
                    // form, whereas MAUI's Preferences throws NotSupportedException for a type
                    // outside its supported list.
                    values[Key(key, sharedName)] = value is IFormattable f ? f.ToString(value is DateTime || value is DateTimeOffset ? "o" : null, CultureInfo.InvariantCulture) : value.ToString();
                }
                Save();
            }
        }

        public T Get<T>(string key, T defaultValue, string sharedName = null)
        {
            string s;
            lock (values)
            {
                if (!values.TryGetValue(Key(key, sharedName), out s))
                {
                    return defaultValue;
                }
            }
            if (typeof(T) == typeof(DateTime))
            {
                return (T)(object)DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            if (typeof(T) == typeof(DateTimeOffset))
            {
                return (T)(object)DateTimeOffset.Parse(s, CultureInfo.InvariantCulture);
            }
            return (T)Convert.ChangeType(s, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>The network: online (Wi-Fi) or offline, as the person says.</summary>
    class Network : IConnectivity
    {
        public bool Online;
        public NetworkAccess NetworkAccess => Online ? NetworkAccess.Internet : NetworkAccess.None;
        public IEnumerable<ConnectionProfile> ConnectionProfiles => Online ? new[] { ConnectionProfile.WiFi } : Array.Empty<ConnectionProfile>();
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public void Switch(bool online)
        {
            Online = online;
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));
        }
    }

    /// <summary>An Android phone.</summary>
    class Android : IDeviceInfo
    {
        /// <summary>
        /// Every property here is a fixed value, unlike MAUI's DeviceInfo, which reports the model,
        /// maker, name and version of the device it runs on.
        /// </summary>
        public string Model => "Phone";
        public string Manufacturer => "SelteDex";
        public string Name => "phone";
        public string VersionString => "14";
        public Version Version => new(14, 0);
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Virtual;
    }

    /// <summary>Android's named font sizes (FontSize="Small" in XAML).</summary>
    class FontSizes : Microsoft.Maui.Controls.Internals.IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Caption => 12,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body or NamedSize.Subtitle => 16,
            NamedSize.Title => 24,
            _ => 14,
        };
    }

    /// <summary>The GPS: always at the position given on the command line.</summary>
    class Gps : IGeolocation
    {
        readonly Location location;
        public Gps(double latitude, double longitude) => location = new Location(latitude, longitude) { Timestamp = DateTimeOffset.Now };
        public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(location);
        /// <summary>
        /// Both lookups return the one Location built in the constructor, with its timestamp from
        /// then, whatever the request or token, unlike MAUI's Geolocation, which asks the device's
        /// location services.
        /// </summary>
        public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(location);
        /// <summary>
        /// Listening never starts and handlers added to the two events are dropped, so no
        /// LocationChanged is ever raised here, unlike MAUI, where foreground listening reports new
        /// positions.
        /// </summary>
        public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(false);
        public void StopListeningForeground()
        {
        }
        public bool IsListeningForeground => false;
        public bool IsEnabled => true;
        public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged
        {
            add { }
            remove { }
        }
        public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed
        {
            add { }
            remove { }
        }
    }
}
