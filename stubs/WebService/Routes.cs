// Stand-in for the time-keeping web service: sign-in, layouts, pick lists, org/project trees and offline sync routes.
using System.Globalization;
using Newtonsoft.Json;

namespace SelteDex.WebService
{
    static partial class Routes
    {
        static readonly JsonSerializerSettings MsFormat = new() { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };
        static readonly JsonSerializerSettings OffsetParse = new() { DateParseHandling = DateParseHandling.DateTimeOffset };

        class LogonIn
        {
            public string liID, liPW, liDeviceName;
        }

        class PasswordIn
        {
            public string userID, userPW, newuserPW, confirmnewuserPW;
            public long sessionID;
        }

        public static void Map(WebApplication app, Store s)
        {
            app.MapPost("/ualogon", async (HttpRequest r) =>
            {
                var b = await Body<LogonIn>(r);
                lock (s)
                {
                    var u = b == null ? null : s.Users.FirstOrDefault(u => u.active && Same(u.code, b.liID) && u.password == b.liPW);
                    if (u == null)
                    {
                        return Json(new { id = 0, code = "", name = "", admin = false, manager = false, sessionid = 0, org = 0, errorMessage = "Invalid UserID and/or Password" });
                    }
                    var ss = new Session { Id = s.NewSession(), User = u.id, Open = true, Started = DateTime.Now, Device = b.liDeviceName };
                    s.Sessions.Add(ss);
                    return Json(new { id = u.id, code = u.code, name = u.name, admin = u.admin, manager = u.manager, sessionid = ss.Id, org = u.org, errorMessage = "" });
                }
            });

            app.MapPost("/uaforgotpassword", (HttpRequest r) =>
            {
                lock (s)
                {
                    var u = s.Users.FirstOrDefault(u => Same(u.code, r.Query["UserID"]));
                    if (u == null || !u.active)
                    {
                        return Reply(1, u == null ? "User ID not found." : "User is inactive.");
                    }
                    s.PasswordResets.Add(u.code);
                    return Reply(0);
                }
            });

            app.MapGet("/ualogout/{session}/{user}", (long session, long user) =>
            {
                lock (s)
                {
                    var ss = s.Sessions.FirstOrDefault(x => x.Id == session);
                    if (ss == null)
                    {
                        // No record of it (session 0 after an offline sign-in): nothing left to end.
                        return Reply(0);
                    }
                    string err = ss.User != user ? "The session is not this user's." : !ss.Open ? "The session has already ended." : null;
                    if (err != null)
                    {
                        return Reply(1, err);
                    }
                    ss.Open = false;
                    return Reply(0);
                }
            });

            app.MapPost("/uachangepassword", async (HttpRequest r) =>
            {
                var b = await Body<PasswordIn>(r);
                lock (s)
                {
                    var ss = b == null ? null : s.OpenSession(b.sessionID);
                    var u = ss == null ? null : s.UserById(ss.User);
                    string err = u == null ? "Invalid or expired session." : !Same(u.code, b.userID) ? "The session is not this user's."
                        : u.password != b.userPW ? "Current password is incorrect." : string.IsNullOrEmpty(b.newuserPW) ? "New password must not be empty."
                        : b.newuserPW != b.confirmnewuserPW ? "New Password and Confirm New Password must match." : null;
                    if (err != null)
                    {
                        return Reply(1, err);
                    }
                    u.password = b.newuserPW;
                    u.modified = DateTime.Now;
                    return Reply(0);
                }
            });

            app.MapGet("/getlayoutform/{formname}", (string formname) =>
            {
                lock (s)
                {
                    return Wrap("getlayoutformResult", s.Layouts.Where(l => l.form == formname).ToList());
                }
            });

            app.MapGet("/getpicklist/{table}", (string table) =>
            {
                lock (s)
                {
                    var list = table.ToLowerInvariant() switch
                    {
                        "rate" => s.Rates,
                        "resource" => s.Resources,
                        "location" => s.Locations,
                        _ => new List<CodeRow>()
                    };
                    var rows = list.Where(c => c.active).Select(c => Code(c.id, c.code, c.desc));
                    if (table.ToLowerInvariant() == "org")
                    {
                        rows = s.Orgs.Where(o => o.active && o.parent == 0).Select(o => Code(o.id, o.code, o.desc));
                    }
                    return Wrap("getpickerlistResult", rows.ToList());
                }
            });

            // The direct children of org{level} in the tree (level 0 lists the children of the
            // top-level org org0, and so on).
            app.MapGet("/getsuborgs/{level}/{org0}/{org1}/{org2}/{org3}", (int level, long org0, long org1, long org2, long org3) =>
            {
                lock (s)
                {
                    var parent = new[] { org0, org1, org2, org3 };
                    var rows = level < 0 || level > 3 ? s.Orgs.Where(o => o.active && o.parent == 0)
                        : s.Orgs.Where(o => o.active && o.Levels.Length == level + 2 && o.Levels[level] == parent[level]);
                    return Wrap("getsuborgsResult", rows.OrderBy(o => o.code).Select(o => Code(o.id, o.code, o.desc)).ToList());
                }
            });

            app.MapGet("/getclockorglist/{user}", (long user) =>
            {
                lock (s)
                {
                    var rows = s.UserById(user)?.active == true ? s.Orgs.Where(o => o.active && o.selectable).OrderBy(o => o.code) : Enumerable.Empty<Node>();
                    return Wrap("getclockorglistResult", rows.Select(o => new { orgid = o.id, orgcode = o.code, orgdescrip = o.desc }).ToList());
                }
            });

            app.MapGet("/getprojectlist/{user}", (long user) =>
            {
                lock (s)
                {
                    var rows = s.UserById(user)?.active == true ? s.Projects.Where(p => p.active && p.parent == 0) : Enumerable.Empty<Node>();
                    return Wrap("getprojectlistResult", rows.OrderBy(p => p.code).Select(Project).ToList());
                }
            });

            app.MapGet("/getsubprojectlist/{projid}", (long projid) =>
            {
                lock (s)
                {
                    return Wrap("getsubprojectlistResult", s.Projects.Where(p => p.active && p.parent == projid && projid != 0).OrderBy(p => p.code).Select(Project).ToList());
                }
            });

            MapTime(app, s);
            MapRequests(app, s);

            // Offline sync: {lastsync} is an OLE Automation date; only rows changed after it.
            app.MapGet("/offlinemodeenabled", () =>
            {
                lock (s)
                {
                    string v = s.SettingValue("offlinemodeenabled") ?? "False";
                    return Json(new { offlinemodeenabledResult = JsonConvert.SerializeObject(new { value = v }) });
                }
            });
            Sync(app, s, "/getsyncuserslist/{lastsync}", "getsyncuserslistResult", (c, t) => s.Users.Where(u => u.modified > t)
                .Select(u => new { u.id, u.code, u.name, u.password, u.org, u.iclass, u.active, u.modified }));
            Sync(app, s, "/getsynclayoutlist/{formname}/{lastsync}", "getsynclayoutlistResult", (c, t) => s.Layouts.Where(l => l.form == (string)c["formname"] && l.modified > t));
            Sync(app, s, "/getsyncorgslist/{lastsync}", "getsyncorgslistResult", (c, t) => s.Orgs.Where(o => o.modified > t).Select(NodeRow));
            Sync(app, s, "/getsyncprojectslist/{lastsync}", "getsyncprojectslistResult", (c, t) => s.Projects.Where(o => o.modified > t).Select(NodeRow));
            Sync(app, s, "/getsyncsettingslist/{lastsync}", "getsyncsettingslistResult", (c, t) => s.Settings.Where(x => x.modified > t));
            Sync(app, s, "/getsyncrateslist/{lastsync}", "getsyncrateslistResult", (c, t) => s.Rates.Where(x => x.modified > t));
            Sync(app, s, "/getsynclocationslist/{lastsync}", "getsynclocationslistResult", (c, t) => s.Locations.Where(x => x.modified > t));
            Sync(app, s, "/getsyncresourceslist/{lastsync}", "getsyncresourceslistResult", (c, t) => s.Resources.Where(x => x.modified > t));
            Sync(app, s, "/getsyncuserschedule/{userid}/{lastsync}", "getsyncuserscheduleResult", (c, t) =>
                s.Schedule.Where(x => x.iUserid.ToString() == (string)c["userid"] && x.modified > t).Select(x => ScheduleRow(s, x)));
        }

        static void Sync<T>(WebApplication app, Store s, string route, string key, Func<RouteValueDictionary, DateTime, IEnumerable<T>> rows)
        {
            app.MapGet(route, (HttpRequest r) =>
            {
                // The number is read in the invariant form, with a point as the decimal separator.
                string text = (string)r.RouteValues["lastsync"];
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double oa) || oa < -657435 || oa > 2958465)
                {
                    return Results.BadRequest("lastsync must be an OLE Automation date.");
                }
                lock (s)
                {
                    return Wrap(key, rows(r.RouteValues, DateTime.FromOADate(oa)).ToList());
                }
            });
        }

        static object NodeRow(Node n)
        {
            var d = new Dictionary<string, object> { ["id"] = n.id, ["code"] = n.code, ["desc"] = n.desc, ["customer"] = n.customer };
            for (int i = 0; i < 10; i++)
            {
                d["level" + i] = i < n.Levels.Length ? n.Levels[i] : 0;
            }
            d["selectable"] = n.selectable;
            d["active"] = n.active;
            d["modified"] = n.modified;
            return d;
        }

        static object Code(long id, string code, string desc)
        {
            return new { id, code, descrip = desc ?? "" };
        }

        static object Project(Node p)
        {
            return new { projid = p.id, projcode = p.code, projdescrip = p.desc ?? "" };
        }

        static bool Same(string code, string given)
        {
            return given != null && string.Equals(code, given.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        static IResult Json(object o)
        {
            return Results.Content(JsonConvert.SerializeObject(o), "application/json");
        }

        /// <summary>
        /// The list envelope: {"key": "<the list as a JSON string>"}.
        /// </summary>
        static IResult Wrap(string key, object list)
        {
            return Json(new Dictionary<string, string> { [key] = JsonConvert.SerializeObject(list) });
        }

        static IResult Reply(long id, string message = "")
        {
            return Json(new { id, errorMessage = message });
        }

        static async Task<T> Body<T>(HttpRequest r) where T : class
        {
            try
            {
                using var reader = new StreamReader(r.Body);
                return JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync());
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// A wall-clock time as a JSON string in Microsoft form ("\/Date(ms)\/" with its quotes),
        /// as the pages deserialize it again. No offset is written, so it reads back unchanged in
        /// any time zone.
        /// </summary>
        static string Ms(DateTime d)
        {
            return JsonConvert.SerializeObject(DateTime.SpecifyKind(d, DateTimeKind.Utc), MsFormat);
        }

        /// <summary>
        /// A wall-clock time as a quoted ISO JSON string ("2025-05-05T08:00:00").
        /// </summary>
        static string Iso(DateTime d)
        {
            return JsonConvert.SerializeObject(DateTime.SpecifyKind(d, DateTimeKind.Unspecified));
        }

        /// <summary>
        /// Reads the date strings the app sends: a JSON date literal in Microsoft or ISO form
        /// (quoted or not), or plain date text. Gives the wall-clock time written, or null.
        /// </summary>
        static DateTime? ParseDate(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            text = text.Trim();
            try
            {
                object v = JsonConvert.DeserializeObject(text.StartsWith("\"") ? text : JsonConvert.ToString(text), OffsetParse);
                if (v is DateTimeOffset o)
                {
                    return o.DateTime;
                }
                if (v is DateTime d)
                {
                    return d;
                }
                if (v is string t && (DateTime.TryParse(t, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) || DateTime.TryParse(t, out d)))
                {
                    return d;
                }
            }
            catch (JsonException)
            {
            }
            return null;
        }

        static decimal? ParseNumber(string text)
        {
            if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal d) || decimal.TryParse(text, out d))
            {
                return d;
            }
            return null;
        }
    }
}
