/*
 * Covers the Project Time page. It enters time online and offline, edits an entry from the
 * Timesheet, shows one read-only from Requests, follows the cascade of project pickers and reports
 * a failed lookup. Each pickProject level lists the children of the level above, so picking a
 * parent reloads the next list and clears the lower pick. Online saves reach the server Store,
 * while offline saves go to the phone's own entry table.
 */
using Xunit;

namespace SelteDex.Tests
{
    public class ProjectEntryTests : JobTest
    {
        [Fact]
        public void EnterProjectTimeOnline()
        {
            SignIn();
            int before = Store.Entries.Count;
            string screen = Do("tap \"Project Time\"");
            Assert.StartsWith("# Project Time", screen);
            // The blank first choice leaves the picker with nothing chosen.
            Assert.Contains("pickProject[0] RadListPicker: \" \" of {\" \" | P100 | P200}", screen);
            Do("pick pickProject[0] P200", "pick pickProject[1] P200-02", "date dpEffectiveDate 2025-03-04", "time tpLocalStart 13:00",
               "type txtHours 2.5", "pick pickRate OT", "type txtDescription Install", "tap Submit");
            Assert.Equal("Sonic Mobile: Entry Saved Successfully.", LastAlert);
            Assert.Equal(before + 1, Store.Entries.Count);
            var e = Store.Entries.Last();
            // P200 and P200-02 are saved as ids 1002 and 1022, the unused third level as 0, and OT
            // as rate 2.
            Assert.Equal((1002L, 1022L, 0L, 2.5m, 2L, "Install"), (e.project0, e.project1, e.project2, e.hours, e.rate, e.description));
            // Finish is the start plus the hours: 13:00 + 2.5 h = 15:30 on 2025-03-04.
            Assert.Equal(new DateTime(2025, 3, 4, 15, 30, 0), e.Finish);
        }

        [Fact]
        public void EnterProjectTimeOfflineStoresItLocally()
        {
            Store.SetSetting("offlinemodeenabled", "True");
            SignIn();
            int before = Store.Entries.Count;
            // The lists come from the stored projects: active top levels, then the chosen one's children.
            Assert.Contains("pickProject[0] RadListPicker: \" \" of {\" \" | P100 | P200}", Do("offline", "tap \"Project Time\""));
            Assert.Contains("pickProject[1] RadListPicker: \" \" of {\" \" | P100-01 | P100-02}", Do("pick pickProject[0] P100"));
            Do("pick pickProject[1] P100-02", "type txtHours 3", "tap Submit");
            Assert.Equal("Sonic Mobile: Entry Saved Successfully.", LastAlert);
            // Offline nothing reaches the server. The entry is stored locally under user 1 with
            // both project ids and codes, and the unused third level as 0 with an empty code.
            Assert.Equal(before, Store.Entries.Count);
            var row = Assert.Single(Phone.Ui(() => App.Database.GetUserEntries(1)));
            Assert.Equal((1001L, "P100", 1012L, "P100-02", 0L, ""), (row.eProject0, row.sProject0, row.eProject1, row.sProject1, row.eProject2, row.sProject2));
            Assert.Equal(3m, row.eHours);
        }

        [Fact]
        public void EditProjectTimeFromTheTimesheet()
        {
            SignIn();
            int before = Store.Entries.Count;
            // The second listTimes row is entry 5002, which opens on Project Time with its two
            // project levels filled in.
            string screen = Do("tap Timesheet", "row listTimes 2 tap");
            Assert.StartsWith("# Project Time", screen);
            Assert.Contains("pickProject[0] RadListPicker: P100 of", screen);
            Assert.Contains("pickProject[1] RadListPicker: P100-01 of", screen);
            screen = Do("pick pickProject[1] P100-02", "tap Submit");
            Assert.Equal("Sonic Mobile: Entry Saved Successfully.", LastAlert);
            // Saving updates entry 5002 in place and returns to the Timesheet. The count is
            // unchanged, the second level becomes 1012, and the hours and note are kept.
            Assert.Contains("# Timesheet  [< back]", screen);
            Assert.Equal(before, Store.Entries.Count);
            var e = Store.Entries.First(e => e.id == 5002);
            Assert.Equal((1001L, 1012L, 4m, "With architects"), (e.project0, e.project1, e.hours, e.note));
        }

        [Fact]
        public void EditingProjectTimeKeepsTheFourthOrgLevel()
        {
            // Show the fourth level and give PAYROLL two children; the entry is on the second.
            Store.Layouts.First(l => l.form == "TimesheetEntry" && l.control == "Org3").visible = true;
            // Levels lists each node's path from the top org down to itself.
            Store.Orgs.Add(new SelteDex.WebService.Node { id = 1111, code = "WAGES", parent = 111, active = true, Levels = new long[] { 1, 11, 111, 1111 } });
            Store.Orgs.Add(new SelteDex.WebService.Node { id = 1112, code = "BONUS", parent = 111, active = true, Levels = new long[] { 1, 11, 111, 1112 } });
            Store.Entries.First(e => e.id == 5002).org3 = 1111;
            SignIn();
            // The fourth-level picker shows WAGES from the entry's org3 and lists both children of
            // PAYROLL.
            Assert.Contains("pickOrg4 RadListPicker: WAGES of {BONUS | WAGES}", Do("tap Timesheet", "row listTimes 2 tap"));
            Do("tap Submit");
            Assert.Equal("Sonic Mobile: Entry Saved Successfully.", LastAlert);
            // Submitting without touching the picker keeps org3 at 1111.
            Assert.Equal(1111L, Store.Entries.First(e => e.id == 5002).org3);
        }

        [Fact]
        public void RequestsTimesheetShowsProjectTimeReadOnly()
        {
            SignIn();
            // Opened from the Requests timesheet, the page shows every field disabled with no
            // Submit, and a pick attempt is refused.
            string screen = Do("tap Requests", "tab Timesheet", "row listTimes 2 tap");
            Assert.StartsWith("# Project Time", screen);
            Assert.Contains("pickProject[0] RadListPicker: P100 of {\" \" | P100 | P200} (disabled)", screen);
            Assert.Contains("pickProject[1] RadListPicker: P100-01 of {\" \" | P100-01 | P100-02} (disabled)", screen);
            Assert.Contains("txtHours RadEntry: \"4.0\" (disabled)", screen);
            Assert.DoesNotContain("Submit", screen);
            Assert.Contains("pickProject[1] is disabled", Do("pick pickProject[1] P100-02"));
        }

        [Fact]
        public void ProjectCascadeClearsLowerLevels()
        {
            SignIn();
            Do("tap \"Project Time\"", "pick pickProject[0] P100", "pick pickProject[1] P100-01");
            // Choosing P200 after P100-01 replaces the second list with P200's children and clears
            // its pick.
            Assert.Contains("pickProject[1] RadListPicker: \" \" of {\" \" | P200-01 | P200-02}", Do("pick pickProject[0] P200"));
            string screen = Do("pick pickProject[0] \" \"");
            // Blanking the first level leaves the second nothing to list, so it is disabled.
            Assert.Contains("pickProject[1] RadListPicker: (Nothing to pick.) of {} (disabled)", screen);
        }

        [Fact]
        public void AFailedProjectLookupIsTold()
        {
            SignIn();
            Do("tap \"Project Time\"");
            // The server breaks after the page has loaded, so the lookup that picking P100 starts
            // gets a 404, and the app shows the status.
            BreakServer();
            Do("pick pickProject[0] P100");
            Assert.Equal("Sonic Mobile: Server Error. Status: NotFound-Not Found", LastAlert);
        }
    }
}
