// Stand-in for the time-keeping web service: its in-memory database, loaded from seed.json (public so tests can read and change it).
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelteDex.WebService
{
    public class User
    {
        public long id { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public string password { get; set; }
        public long org { get; set; }
        public long iclass { get; set; }
        public bool admin { get; set; }
        public bool manager { get; set; }
        public bool active { get; set; }
        public DateTime modified { get; set; }
    }

    /// <summary>
    /// A node of the org or project tree; parent is 0 at the top. Levels is the id path from the
    /// top down to this node (levels[0] is the top-level id).
    /// </summary>
    public class Node
    {
        public long id { get; set; }
        public string code { get; set; }
        public string desc { get; set; }
        public long parent { get; set; }
        public long customer { get; set; }
        public bool selectable { get; set; }
        public bool active { get; set; }
        public DateTime modified { get; set; }
        [JsonIgnore]
        public long[] Levels { get; set; } = new long[0];
    }

    /// <summary>
    /// A rate, resource or location.
    /// </summary>
    public class CodeRow
    {
        public long id { get; set; }
        public string code { get; set; }
        public string desc { get; set; }
        public int type { get; set; }
        public bool active { get; set; } = true;
        public DateTime modified { get; set; }
    }

    public class Setting
    {
        public long id { get; set; }
        public string name { get; set; }
        public string value { get; set; }
        public long user { get; set; }
        public bool active { get; set; } = true;
        public DateTime modified { get; set; }
    }

    public class LayoutRow
    {
        public long id { get; set; }
        public string form { get; set; }
        public long instance { get; set; }
        public string container { get; set; }
        public long type { get; set; }
        public string control { get; set; }
        public bool visible { get; set; } = true;
        public bool ronly { get; set; }
        public string heading { get; set; } = "";
        public long width { get; set; }
        public long order { get; set; }
        public string key { get; set; } = "";
        public string value { get; set; } = "";
        public DateTime modified { get; set; }
    }

    /// <summary>
    /// One scheduled shift. In the seed, day counts from the Monday of the week the server starts
    /// and from/to are times of day; Start and End are worked out from them on load.
    /// </summary>
    public class Shift
    {
        public long iSID { get; set; }
        public long iUserid { get; set; }
        public int day { get; set; }
        public string from { get; set; }
        public string to { get; set; }
        public string sComments { get; set; } = "";
        public string sTimeCode { get; set; } = "";
        public string sColour { get; set; }
        public bool sTentative { get; set; }
        public bool sSick { get; set; }
        public bool sSkipped { get; set; }
        public bool active { get; set; } = true;
        public DateTime modified { get; set; }
        [JsonIgnore]
        public DateTime Start { get; set; }
        [JsonIgnore]
        public DateTime End { get; set; }
    }

    public class Accrual
    {
        public long user { get; set; }
        public string type { get; set; }
        public decimal available { get; set; }
        public decimal carryover { get; set; }
    }

    /// <summary>
    /// A time entry. Times are local wall-clock times; Finish is null while a clocked entry is
    /// open. Picture and FinishPicture are the clock-in and clock-out pictures.
    /// </summary>
    public class Entry
    {
        public long id { get; set; }
        public long user { get; set; }
        public int day { get; set; }
        public string from { get; set; }
        public string to { get; set; }
        public DateTime Date { get; set; }
        public DateTime Start { get; set; }
        public DateTime? Finish { get; set; }
        public decimal hours { get; set; }
        public long org0 { get; set; }
        public long org1 { get; set; }
        public long org2 { get; set; }
        public long org3 { get; set; }
        public long project0 { get; set; }
        public long project1 { get; set; }
        public long project2 { get; set; }
        public long rate { get; set; }
        public long resource { get; set; }
        public long location { get; set; }
        public decimal qty { get; set; }
        public decimal scrap { get; set; }
        public string description { get; set; } = "";
        public string note { get; set; } = "";
        public bool Clocked { get; set; }
        public byte[] Picture { get; set; }
        public byte[] FinishPicture { get; set; }
    }

    public class LeaveRequest
    {
        public long id { get; set; }
        public long user { get; set; }
        public string type { get; set; }
        public decimal hours { get; set; }
        public int day { get; set; }
        public string from { get; set; }
        public string to { get; set; }
        public DateTime Date { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string comments { get; set; } = "";
        public string status { get; set; } = "Pending";
    }

    public class Session
    {
        public long Id { get; set; }
        public long User { get; set; }
        public bool Open { get; set; }
        public DateTime Started { get; set; }
        public string Device { get; set; }
    }

    /// <summary>
    /// Every clock-in or clock-out the server received; EntryId is 0 when it was refused.
    /// </summary>
    public class ClockPunch
    {
        public bool In { get; set; }
        public long User { get; set; }
        public long Session { get; set; }
        public long EntryId { get; set; }
        public DateTime? Time { get; set; }
        public long Org { get; set; }
        public long Project { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string Description { get; set; }
        public string Notes { get; set; }
        public byte[] Picture { get; set; }
        public string Message { get; set; }
    }

    public class Store
    {
        public List<User> Users { get; set; } = new();
        public List<Node> Orgs { get; set; } = new();
        public List<Node> Projects { get; set; } = new();
        public List<CodeRow> Rates { get; set; } = new();
        public List<CodeRow> Resources { get; set; } = new();
        public List<CodeRow> Locations { get; set; } = new();
        public List<Setting> Settings { get; set; } = new();
        public List<LayoutRow> Layouts { get; set; } = new();
        public List<Shift> Schedule { get; set; } = new();
        public List<Accrual> Accruals { get; set; } = new();
        public List<Entry> Entries { get; set; } = new();
        public List<LeaveRequest> Requests { get; set; } = new();
        [JsonIgnore]
        public List<Session> Sessions { get; } = new();
        [JsonIgnore]
        public List<ClockPunch> Punches { get; } = new();
        /// <summary>
        /// User codes for which a password reset was asked.
        /// </summary>
        [JsonIgnore]
        public List<string> PasswordResets { get; } = new();

        long nextId;
        long nextSession = 70000;

        public static Store Load(string path)
        {
            var s = JsonConvert.DeserializeObject<Store>(File.ReadAllText(path));
            DateTime now = DateTime.Now;
            // Seed dates count from the Monday of this week.
            DateTime monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
            foreach (var o in s.Orgs)
            {
                o.Levels = PathOf(s.Orgs, o);
            }
            foreach (var p in s.Projects)
            {
                p.Levels = PathOf(s.Projects, p);
            }
            foreach (var x in s.Schedule)
            {
                x.Start = monday.AddDays(x.day) + TimeSpan.Parse(x.from);
                x.End = monday.AddDays(x.day) + TimeSpan.Parse(x.to);
            }
            foreach (var e in s.Entries)
            {
                e.Date = monday.AddDays(e.day);
                e.Start = e.Date + TimeSpan.Parse(e.from);
                e.Finish = e.Date + TimeSpan.Parse(e.to);
                if (e.hours == 0)
                {
                    e.hours = (decimal)(e.Finish.Value - e.Start).TotalHours;
                }
            }
            foreach (var r in s.Requests)
            {
                r.Date = monday.AddDays(r.day);
                r.Start = r.Date + TimeSpan.Parse(r.from);
                r.End = r.Date + TimeSpan.Parse(r.to);
            }
            // Rows without a modified date count as changed when the server starts.
            foreach (var u in s.Users.Where(u => u.modified == default)) u.modified = now;
            foreach (var o in s.Orgs.Concat(s.Projects).Where(o => o.modified == default)) o.modified = now;
            foreach (var c in s.Rates.Concat(s.Resources).Concat(s.Locations).Where(c => c.modified == default)) c.modified = now;
            foreach (var x in s.Settings.Where(x => x.modified == default)) x.modified = now;
            foreach (var l in s.Layouts.Where(l => l.modified == default)) l.modified = now;
            foreach (var x in s.Schedule.Where(x => x.modified == default)) x.modified = now;
            s.nextId = s.Entries.Select(e => e.id).Concat(s.Requests.Select(r => r.id)).DefaultIfEmpty(1000).Max();
            return s;
        }

        static long[] PathOf(List<Node> list, Node n)
        {
            var path = new List<long> { n.id };
            while (n.parent != 0 && (n = list.FirstOrDefault(x => x.id == n.parent)) != null)
            {
                path.Insert(0, n.id);
            }
            return path.ToArray();
        }

        public long NewId()
        {
            return ++nextId;
        }

        public long NewSession()
        {
            return ++nextSession;
        }

        /// <summary>
        /// An open session, or null.
        /// </summary>
        public Session OpenSession(long id)
        {
            return Sessions.FirstOrDefault(x => x.Id == id && x.Open);
        }

        public User UserById(long id)
        {
            return Users.FirstOrDefault(u => u.id == id);
        }

        /// <summary>
        /// Sets the value of every layout row of the form with this key (e.g. "SonicWebMobile",
        /// "usePictures", "True") and marks it changed, so the next sync carries it.
        /// </summary>
        public void SetLayoutValue(string form, string key, string value)
        {
            lock (this)
            {
                foreach (var l in Layouts.Where(l => l.form == form && l.key == key))
                {
                    l.value = value;
                    l.modified = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Sets (or adds) the global setting with this name, e.g. "offlinemodeenabled", "True".
        /// </summary>
        public void SetSetting(string name, string value)
        {
            lock (this)
            {
                var x = Settings.FirstOrDefault(x => x.name == name && x.user == 0);
                if (x == null)
                {
                    x = new Setting { id = Settings.Select(y => y.id).DefaultIfEmpty(0).Max() + 1, name = name };
                    Settings.Add(x);
                }
                x.value = value;
                x.active = true;
                x.modified = DateTime.Now;
            }
        }

        public string SettingValue(string name)
        {
            return Settings.FirstOrDefault(x => x.name == name && x.user == 0 && x.active)?.value;
        }
    }
}
