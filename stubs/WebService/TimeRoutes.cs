// Stand-in for the time-keeping web service: time entry, clock in/out, schedule and leave request routes.
using Newtonsoft.Json;

namespace SelteDex.WebService
{
    static partial class Routes
    {
        class TimeIn
        {
            public string eDescription, eEffectiveDate, eLocalStart, eLocalFinish, eNote;
            public decimal eHours, eQty, eScrap;
            public long eID, eLocation, eOrg0, eOrg1, eOrg2, eOrg3, eProject0, eProject1, eProject2, eRate, eResource, eUserid, iEntryMode, sessionid;
        }

        class ClockIn
        {
            public long id, iuserID, iprojectID, sessionid, eResource, eOrg;
            public string latitude, longitude, description, notes, clocktime, spicture;
            public byte[] picture;
            public decimal eQty, eScrap;
        }

        class RequestIn
        {
            public long ReqId, User;
            public string Type, Hours, Date, Starttime, Endtime, Comments;
        }

        class RequestsIn
        {
            public List<RequestIn> Items;
        }

        static void MapTime(WebApplication app, Store s)
        {
            // iEntryMode 1 with an eID changes that entry; anything else adds one. id = the entry.
            app.MapPost("/submittime", async (HttpRequest r) =>
            {
                var b = await Body<TimeIn>(r);
                lock (s)
                {
                    var ss = b == null ? null : s.OpenSession(b.sessionid);
                    if (ss == null)
                    {
                        return Reply(0, "Invalid or expired session.");
                    }
                    if (b.eUserid != 0 && b.eUserid != ss.User)
                    {
                        return Reply(0, "The entry's user is not the session's user.");
                    }
                    Entry e = null;
                    if (b.iEntryMode == 1 && b.eID != 0)
                    {
                        e = s.Entries.FirstOrDefault(x => x.id == b.eID && x.user == ss.User);
                        if (e == null)
                        {
                            return Reply(0, "Entry " + b.eID + " not found.");
                        }
                    }
                    DateTime? start = ParseDate(b.eLocalStart), finish = ParseDate(b.eLocalFinish);
                    if (start == null)
                    {
                        return Reply(0, "The start time is missing or not a date.");
                    }
                    decimal hours = b.eHours == 0 && finish != null ? Math.Round((decimal)(finish.Value - start.Value).TotalHours, 2) : b.eHours;
                    if (hours <= 0)
                    {
                        return Reply(0, "Hours must be greater than zero.");
                    }
                    string bad = Unknown(s.Orgs, "org", b.eOrg0, b.eOrg1, b.eOrg2, b.eOrg3) ?? Unknown(s.Projects, "project", b.eProject0, b.eProject1, b.eProject2)
                        ?? Unknown(s.Rates, "rate", b.eRate) ?? Unknown(s.Resources, "resource", b.eResource) ?? Unknown(s.Locations, "location", b.eLocation);
                    if (bad != null)
                    {
                        return Reply(0, bad);
                    }
                    if (e == null)
                    {
                        e = new Entry { id = s.NewId(), user = ss.User };
                        s.Entries.Add(e);
                    }
                    e.Date = (ParseDate(b.eEffectiveDate) ?? start.Value).Date;
                    e.Start = start.Value;
                    e.Finish = finish ?? start.Value.AddHours((double)hours);
                    e.hours = hours;
                    (e.org0, e.org1, e.org2, e.org3) = (b.eOrg0, b.eOrg1, b.eOrg2, b.eOrg3);
                    (e.project0, e.project1, e.project2) = (b.eProject0, b.eProject1, b.eProject2);
                    (e.rate, e.resource, e.location, e.qty, e.scrap) = (b.eRate, b.eResource, b.eLocation, b.eQty, b.eScrap);
                    e.description = b.eDescription ?? "";
                    e.note = b.eNote ?? "";
                    return Reply(e.id);
                }
            });

            app.MapGet("/getuserentries/{user}", (long user) =>
            {
                lock (s)
                {
                    return Wrap("getuserentriesResult", s.Entries.Where(e => e.user == user).OrderBy(e => e.Start).Select(e => EntryRow(s, e)).ToList());
                }
            });

            // deletetimeentryResult is a JSON string: "" when deleted, else the reason.
            app.MapGet("/deletetimeentry/{id}/{session}", (long id, long session) =>
            {
                lock (s)
                {
                    var ss = s.OpenSession(session);
                    var e = ss == null ? null : s.Entries.FirstOrDefault(x => x.id == id && x.user == ss.User);
                    string err = ss == null ? "Invalid or expired session." : e == null ? "Entry " + id + " not found." : "";
                    s.Entries.Remove(e);
                    return Json(new { deletetimeentryResult = JsonConvert.SerializeObject(err) });
                }
            });

            app.MapPost("/clockin", async (HttpRequest r) => Clock(s, await Body<ClockIn>(r), true));
            app.MapPost("/clockout", async (HttpRequest r) => Clock(s, await Body<ClockIn>(r), false));

            app.MapGet("/getuserschedule/{user}", (long user) =>
            {
                lock (s)
                {
                    return Wrap("getuserscheduleResult", s.Schedule.Where(x => x.iUserid == user && x.active).OrderBy(x => x.Start).Select(x => ScheduleRow(s, x)).ToList());
                }
            });
        }

        /// <summary>
        /// Clock-in opens an entry for the session's user at clocktime (org from eOrg, else the
        /// user's own; project from iprojectID); clock-out closes the open entry whose id it
        /// carries. Either answers id = the entry's id, or 0 and why.
        /// </summary>
        static IResult Clock(Store s, ClockIn b, bool clockIn)
        {
            lock (s)
            {
                if (b == null)
                {
                    return Reply(0, "The request is not a clocking.");
                }
                var ss = s.OpenSession(b.sessionid);
                DateTime? time = ParseDate(b.clocktime);
                byte[] picture = b.picture;
                if (picture == null && !string.IsNullOrEmpty(b.spicture))
                {
                    try
                    {
                        picture = Convert.FromBase64String(b.spicture);
                    }
                    catch (FormatException)
                    {
                        picture = System.Text.Encoding.UTF8.GetBytes(b.spicture);
                    }
                }
                var p = new ClockPunch { In = clockIn, User = ss?.User ?? b.iuserID, Session = b.sessionid, Time = time, Org = b.eOrg, Project = b.iprojectID,
                    Latitude = b.latitude, Longitude = b.longitude, Description = b.description, Notes = b.notes, Picture = picture };
                s.Punches.Add(p);
                var e = clockIn || ss == null ? null : s.Entries.FirstOrDefault(x => x.id == b.id && x.user == ss.User);
                var org = s.Orgs.FirstOrDefault(o => o.id == (b.eOrg != 0 ? b.eOrg : s.UserById(ss?.User ?? 0)?.org));
                var project = s.Projects.FirstOrDefault(x => x.id == b.iprojectID);
                p.Message = ss == null ? "Invalid or expired session."
                    : b.iuserID != 0 && b.iuserID != ss.User ? "The clocking's user is not the session's user."
                    : time == null ? "The clock time is missing or not a date."
                    : b.eOrg != 0 && org == null ? "Unknown org " + b.eOrg + "."
                    : b.iprojectID != 0 && project == null ? "Unknown project " + b.iprojectID + "."
                    : clockIn && s.Entries.Any(x => x.user == ss.User && x.Clocked && x.Finish == null) ? "Already clocked in."
                    : !clockIn && (e == null || !e.Clocked || e.Finish != null) ? "No open clock entry " + b.id + "."
                    : !clockIn && time < e.Start ? "The clock-out time is before the clock-in time." : "";
                if (p.Message != "")
                {
                    return Reply(0, p.Message);
                }
                if (clockIn)
                {
                    e = new Entry { id = s.NewId(), user = ss.User, Date = time.Value.Date, Start = time.Value, Clocked = true, Picture = picture };
                    long[] ol = org?.Levels ?? new long[0], pl = project?.Levels ?? new long[0];
                    (e.org0, e.org1, e.org2, e.org3) = (Level(ol, 0), Level(ol, 1), Level(ol, 2), Level(ol, 3));
                    (e.project0, e.project1, e.project2) = (Level(pl, 0), Level(pl, 1), Level(pl, 2));
                    s.Entries.Add(e);
                }
                else
                {
                    e.Finish = time.Value;
                    e.hours = Math.Round((decimal)(time.Value - e.Start).TotalHours, 2);
                    e.FinishPicture = picture;
                }
                e.description = string.IsNullOrEmpty(b.description) ? e.description : b.description;
                e.note = string.IsNullOrEmpty(b.notes) ? e.note : b.notes;
                e.qty = b.eQty != 0 ? b.eQty : e.qty;
                e.scrap = b.eScrap != 0 ? b.eScrap : e.scrap;
                e.resource = b.eResource != 0 ? b.eResource : e.resource;
                p.EntryId = e.id;
                return Reply(e.id);
            }
        }

        static void MapRequests(WebApplication app, Store s)
        {
            // All or nothing: id 1 = added, 3 = some were updated, 4 = refused (nothing stored),
            // 0 = no items.
            app.MapPost("/submitrequests", async (HttpRequest r) =>
            {
                var b = await Body<RequestsIn>(r);
                lock (s)
                {
                    var items = b?.Items ?? new List<RequestIn>();
                    if (items.Count == 0)
                    {
                        return Reply(0, "No requests to submit.");
                    }
                    var types = s.Layouts.Where(l => l.container == "mobileRequestNew" && l.control == "pickType").Select(l => l.value).ToList();
                    var done = new List<(LeaveRequest, RequestIn, decimal, DateTime, DateTime, DateTime)>();
                    for (int i = 0; i < items.Count; i++)
                    {
                        var q = items[i];
                        var old = q.ReqId == 0 ? null : s.Requests.FirstOrDefault(x => x.id == q.ReqId);
                        decimal? hours = ParseNumber(q.Hours);
                        DateTime? date = ParseDate(q.Date), start = ParseDate(q.Starttime) ?? date, end = ParseDate(q.Endtime);
                        string err = s.UserById(q.User)?.active != true ? "unknown user " + q.User
                            : !types.Contains(q.Type) ? "unknown request type '" + q.Type + "'"
                            : hours == null || hours <= 0 ? "hours must be a number greater than zero"
                            : date == null ? "the date is missing or not a date"
                            : q.ReqId != 0 && (old == null || old.user != q.User) ? "request " + q.ReqId + " not found"
                            : old != null && old.status != "Pending" ? "request " + q.ReqId + " is no longer pending" : null;
                        if (err != null)
                        {
                            return Reply(4, "Request " + (i + 1) + ": " + err + ".");
                        }
                        done.Add((old, q, hours.Value, date.Value.Date, start.Value, end ?? start.Value.AddHours((double)hours.Value)));
                    }
                    foreach (var (old, q, hours, date, start, end) in done)
                    {
                        var x = old ?? new LeaveRequest { id = s.NewId(), user = q.User };
                        if (old == null)
                        {
                            s.Requests.Add(x);
                        }
                        (x.type, x.hours, x.Date, x.Start, x.End, x.comments) = (q.Type, hours, date, start, end, q.Comments ?? "");
                    }
                    int updated = done.Count(d => d.Item1 != null);
                    return updated > 0 ? Reply(3, updated + " request(s) updated, " + (done.Count - updated) + " added.") : Reply(1, done.Count + " request(s) added.");
                }
            });

            app.MapGet("/getpendingrequests/{user}", (long user) =>
            {
                lock (s)
                {
                    return Wrap("getpendingrequestsResult", s.Requests.Where(x => x.user == user && x.status == "Pending").OrderBy(x => x.Start).Select(x => new
                    {
                        ReqId = x.id, User = x.user, Type = x.type, Hours = x.hours.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture),
                        Date = Ms(x.Date), Starttime = Ms(x.Start), Endtime = Ms(x.End), Comments = x.comments
                    }).ToList());
                }
            });

            // deletependingrequestResult is plain text: "" when deleted, else the reason.
            app.MapGet("/deletependingrequest/{requestid}", (long requestid) =>
            {
                lock (s)
                {
                    var x = s.Requests.FirstOrDefault(x => x.id == requestid);
                    string err = x == null ? "Request " + requestid + " not found." : x.status != "Pending" ? "Request " + requestid + " is no longer pending." : "";
                    if (err == "")
                    {
                        s.Requests.Remove(x);
                    }
                    return Json(new { deletependingrequestResult = err });
                }
            });

            // Per type: available and carryover from the seed, taken = hours of the user's
            // requests of that type, remaining = available - taken.
            app.MapGet("/getaccrualbalances/{user}", (long user) =>
            {
                lock (s)
                {
                    return Wrap("getaccrualbalancesResult", s.Accruals.Where(a => a.user == user).Select(a =>
                    {
                        decimal taken = s.Requests.Where(x => x.user == user && x.type == a.type).Sum(x => x.hours);
                        return new { a.type, a.available, taken, remaining = a.available - taken, a.carryover };
                    }).ToList());
                }
            });
        }

        static object EntryRow(Store s, Entry e)
        {
            // An open clock entry shows its start as its finish (0 hours) until clock-out.
            DateTime finish = e.Finish ?? e.Start;
            return new
            {
                eDescription = e.description, eEffectiveDate = Ms(e.Date), eFinish = Ms(finish.ToUniversalTime()), eHours = e.hours, eID = e.id,
                eLocalFinish = Ms(finish), eLocalStart = Ms(e.Start), eLocation = e.location,
                eOrg0 = e.org0, eOrg1 = e.org1, eOrg2 = e.org2, eProject0 = e.project0, eProject1 = e.project1, eProject2 = e.project2,
                eQty = e.qty, eRate = e.rate, eResource = e.resource, eScrap = e.scrap, eStart = Ms(e.Start.ToUniversalTime()), eUserid = e.user,
                sLocation = CodeOf(s.Locations, e.location), sOrg0 = CodeOf(s.Orgs, e.org0), sOrg1 = CodeOf(s.Orgs, e.org1), sOrg2 = CodeOf(s.Orgs, e.org2),
                sProject0 = CodeOf(s.Projects, e.project0), sProject1 = CodeOf(s.Projects, e.project1), sProject2 = CodeOf(s.Projects, e.project2),
                sRate = CodeOf(s.Rates, e.rate), sResource = CodeOf(s.Resources, e.resource), iEntryMode = 0, eNote = e.note,
                eOrg3 = e.org3, sOrg3 = CodeOf(s.Orgs, e.org3)
            };
        }

        static object ScheduleRow(Store s, Shift x)
        {
            return new
            {
                x.iSID, x.iUserid, sDate = Iso(x.Start.Date), sStart = Iso(x.Start), sEnd = Iso(x.End), x.sComments, x.sTimeCode,
                sEmployeeName = s.UserById(x.iUserid)?.name ?? "", x.sColour, x.sTentative, x.sSick, x.sSkipped, x.active
            };
        }

        static string CodeOf(List<Node> list, long id)
        {
            return list.FirstOrDefault(x => x.id == id)?.code ?? "";
        }

        static string CodeOf(List<CodeRow> list, long id)
        {
            return list.FirstOrDefault(x => x.id == id)?.code ?? "";
        }

        static string Unknown(List<Node> list, string what, params long[] ids)
        {
            long bad = ids.FirstOrDefault(id => id != 0 && !list.Any(x => x.id == id));
            return bad == 0 ? null : "Unknown " + what + " " + bad + ".";
        }

        static string Unknown(List<CodeRow> list, string what, long id)
        {
            return id == 0 || list.Any(x => x.id == id) ? null : "Unknown " + what + " " + id + ".";
        }

        static long Level(long[] levels, int i)
        {
            return i < levels.Length ? levels[i] : 0;
        }
    }
}
