/*
 * Exercises offline mode, which the constructor switches on for every test through the
 * offlinemodeenabled setting. GoOffline and QueueEntryOffline build the usual start: an online
 * sign-in whose sync fills the phone's local database, a logout, and the switch to offline,
 * optionally with one time entry saved to the local queue. Tests then read the local database
 * through Phone.Ui, or check two things about queued entries: they go up ahead of the next online
 * save, and they stay queued when the server refuses or fails. Two tests check that a later sync
 * fetches only rows modified since the last one, including under a comma-decimal culture.
 */
using System.Globalization;
using Xunit;

namespace SelteDex.Tests
{
    /// <summary>
    /// Offline mode: the sign-in sync keeps a local copy of the server's lists; without a network
    /// the same user signs in, works from the copy, and the queued entries go up once online.
    /// </summary>
    public class OfflineTests : JobTest
    {
        public OfflineTests()
        {
            // Set on the server before any sign-in, so the first sign-in's sync carries the
            // setting to the app and fills its local store.
            Store.SetSetting("offlinemodeenabled", "True");
        }

        /// <summary>Signs in online (the sync fills the store), logs out, and goes offline.</summary>
        void GoOffline()
        {
            SignIn();
            // Logging out first means the next SignIn starts from the Login page with no network
            // and must check the stored user.
            Do("tap Logout", "offline");
        }

        [Fact]
        public void OnlineSignInWithOfflineModeFillsTheStore()
        {
            SignIn();
            Phone.Ui(() =>
            {
                Assert.Equal("True", Utilities.SMServices.SMOFFLINEMODEENABLED);
                // The stored user table accepts the seeded credentials, which is what an offline
                // sign-in is checked against.
                Assert.Single(App.Database.LogonUser("jsmith", "pass1"));
                Assert.NotEmpty(App.Database.LookupLayout("SonicWebMobile"));
                // Blank codes are dropped before comparing, so the check holds whether or not the
                // stored pick list keeps a blank choice.
                Assert.Equal(new[] { "HQ", "PLANT" }, App.Database.GetPickList("org").Select(c => c.code).Where(c => c.Trim() != "").OrderBy(c => c));
                // Two projects come back, matching the two top-level choices, P100 and P200, that
                // the Project Time picker lists.
                Assert.Equal(2, App.Database.GetProjectList("", 0).Count);
                // The schedule is the signed-in user's own, not user 0's.
                Assert.Equal(Store.Schedule.Count(s => s.iUserid == 1), App.Database.GetUserSchedule(1).Count);
                // Phone.Ui takes a function, so the block returns a dummy 0.
                return 0;
            });
        }

        [Fact]
        public void OfflineSignInShowsTheStoredTileMenu()
        {
            GoOffline();
            string screen = SignIn();
            Assert.StartsWith("# Welcome back John Smith", screen);
            foreach (string tile in new[] { "[Clock]", "[Time Entry]", "[Project Time]", "[Timesheet]", "[Schedule]", "[Logout]" })
            {
                Assert.Contains(tile, screen);
            }
            // Requests need the server.
            Assert.DoesNotContain("[Requests]", screen);
        }

        [Fact]
        public void OfflineSignInShowsTheStoredPopoutMenu()
        {
            SignIn();
            // Turning switchTileMenu off on the Profile tab changes the menu to the popout kind;
            // the offline sign-in must bring that choice back without the server.
            Do("tab Profile", "toggle switchTileMenu off", "tab \"Sonic Tiles\"", "tap Logout", "offline");
            string screen = SignIn();
            Assert.StartsWith("# Welcome back John Smith", screen);
            Assert.Contains("Time Entry", screen);
            Assert.Contains("Schedule", screen);
            Assert.DoesNotContain("Requests", screen);
        }

        [Fact]
        public void OfflineSignInWithAWrongPasswordIsRefused()
        {
            GoOffline();
            string screen = SignIn("jsmith", "wrong");
            // The stored copy refuses the wrong password, and the app stays on the Login page.
            Assert.StartsWith("Logon Error", LastAlert);
            Assert.Contains("# Sonic Mobile Login", screen);
        }

        [Fact]
        public void OfflineTimeEntryIsStoredAndTheTimesheetAndScheduleReadTheStore()
        {
            GoOffline();
            SignIn();
            Do("tap \"Time Entry\"", "time tpLocalStart 07:00", "time tpLocalFinish 09:30", "tap Submit");
            Assert.Equal("Sonic Mobile: Entry Saved Successfully.", LastAlert);
            Assert.Single(Phone.Ui(() => App.Database.SelectTimeEntryTable()));

            string timesheet = Do("back", "tap Timesheet");
            // 07:00 to 09:30 is 2.5 hours; both the row and the total come from the one locally
            // stored entry.
            Assert.Contains("Hours: 2.5", timesheet);
            Assert.Contains("Total Hours: 2.5", timesheet);

            string schedule = Do("back", "tap Schedule");
            // Offline, the Schedule page reads the synced schedule, whose rows show REG.
            Assert.Contains("REG", schedule);
        }

        [Fact]
        public void BackOnlineTheNextSaveSendsTheQueuedEntry()
        {
            GoOffline();
            SignIn();
            // The entry is saved offline, then the phone goes online and logs out, leaving the row
            // queued for the next submit.
            Do("tap \"Time Entry\"", "time tpLocalStart 07:00", "time tpLocalFinish 09:30", "tap Submit", "back", "online", "tap Logout");
            int before = Store.Entries.Count;
            SignIn();
            Do("tap \"Time Entry\"", "time tpLocalStart 10:00", "time tpLocalFinish 11:00", "tap Submit");
            Assert.Equal("Sonic Mobile: Entry Saved Successfully.", LastAlert);
            // The queued 2.5-hour entry reaches the server before the new 1-hour one, and the
            // local table is emptied.
            Assert.Equal(new[] { 2.5m, 1m }, Store.Entries.Skip(before).Select(e => e.hours));
            Assert.Empty(Phone.Ui(() => App.Database.SelectTimeEntryTable()));
        }

        // Signs in offline, saves an entry from 07:00 to the finish, signs out and comes back online.
        void QueueEntryOffline(string finish)
        {
            GoOffline();
            SignIn();
            Do("tap \"Time Entry\"", "time tpLocalStart 07:00", "time tpLocalFinish " + finish, "tap Submit", "back", "tap Logout", "online");
        }

        [Fact]
        public void AQueuedEntryTheServerRefusesStaysQueued()
        {
            QueueEntryOffline("09:30");
            SignIn();
            // The session ends on the server, so it answers the upload with id 0.
            Store.Sessions.ForEach(s => s.Open = false);
            Do("tap \"Time Entry\"", "time tpLocalStart 10:00", "time tpLocalFinish 11:00", "tap Submit");
            Assert.StartsWith("Submit Error", LastAlert);
            // Refused, the queued row remains in the local table.
            Assert.Single(Phone.Ui(() => App.Database.SelectTimeEntryTable()));
        }

        [Fact]
        public void ASecondSyncFetchesOnlyRowsChangedSinceTheLastOne()
        {
            SignIn();
            Do("tap Logout");
            // mjones changes with no newer modified time, while admin's modified time is a minute
            // ahead. Only admin's change may reach the phone on the second sync.
            Store.Users.Single(u => u.code == "mjones").name = "Mary Changed";
            var admin = Store.Users.Single(u => u.code == "admin");
            admin.name = "Admin Changed";
            admin.modified = DateTime.Now.AddMinutes(1);
            SignIn();
            Phone.Ui(() =>
            {
                // User 2 keeps the name from the first sync; user 3 takes the changed one.
                Assert.Equal("Mary Jones", App.Database.LookupUser(2).name);
                Assert.Equal("Admin Changed", App.Database.LookupUser(3).name);
                return 0;
            });
        }

        [Fact]
        public void AQueuedEntryStaysQueuedWhenItsUploadFails()
        {
            QueueEntryOffline("09:30");
            SignIn();
            Do("tap \"Time Entry\"", "time tpLocalStart 10:00", "time tpLocalFinish 11:00");
            // The server is broken only after the fields are filled, so the submit, and with it
            // the queued upload, is what meets the 404 answers.
            BreakServer();
            Do("tap Submit");
            Assert.StartsWith("Submit Error", LastAlert);
            Assert.Single(Phone.Ui(() => App.Database.SelectTimeEntryTable()));
        }

        [Fact]
        public void AQueuedEntryWithoutStoredHoursGoesUpWithItsWholeSpan()
        {
            QueueEntryOffline("09:45");
            // A queued row with zero hours takes them from its start and finish.
            Phone.Ui(() =>
            {
                // The queued row is changed and written back through the app's own database on the
                // UI thread.
                var row = App.Database.SelectTimeEntryTable().Single();
                row.eHours = 0;
                return App.Database.UpdateTimeEntryTable(row);
            });
            int before = Store.Entries.Count;
            SignIn();
            Do("tap \"Time Entry\"", "time tpLocalStart 10:00", "time tpLocalFinish 11:00", "tap Submit");
            // 07:00 to 09:45 is 2.75 hours, worked out from the span because eHours was 0; the
            // queued entry is the first new one on the server.
            Assert.Equal(2.75m, Store.Entries[before].hours);
        }

        [Fact]
        public void ASyncOnACommaDecimalPhoneFetchesTheChangedRows()
        {
            // The cultures are saved here and restored in finally, because the phone and its
            // culture are shared by the tests that follow.
            var cultures = Phone.Ui(() => (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture));
            try
            {
                // de-DE writes decimals with a comma, and the sync must still report no failure
                // and fetch the changed row.
                Phone.Ui(() => CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("de-DE"));
                SignIn();
                Do("tap Logout");
                var admin = Store.Users.Single(u => u.code == "admin");
                admin.name = "Admin Changed";
                admin.modified = DateTime.Now.AddMinutes(1);
                SignIn();
                Assert.DoesNotContain(Phone.Alerts, a => a.Title == "Sync Un-successful");
                Assert.Equal("Admin Changed", Phone.Ui(() => App.Database.LookupUser(3).name));
            }
            finally
            {
                Phone.Ui(() => (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture) = cultures);
            }
        }
    }
}
