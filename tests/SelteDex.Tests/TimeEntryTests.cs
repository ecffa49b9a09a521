/*
 * Tests the Time Entry form, the Timesheet list and the read-only Requests timesheet, both online
 * and offline. Online tests check what reached the server side in Store.Entries. Offline tests
 * turn on the offline setting, sign in, cut the network, and read the phone's local database
 * through LocalEntries instead. Several tests compare Store.Entries.Count before and after to show
 * whether a submit was sent. The seeded entries 5001 and 5002 supply the timesheet's 8.5 and 4.0
 * hour rows, 12.5 in all.
 */
using Xunit;

namespace SelteDex.Tests
{
    public class TimeEntryTests : JobTest
    {
        /// <summary>Signs in with offline mode on (the sign-in sync fills the store), then loses the network.</summary>
        void SignInOffline()
        {
            Store.SetSetting("offlinemodeenabled", "True");
            SignIn();
            Do("offline");
        }

        /// <summary>
        /// Local rows for user 1, fetched through Phone.Ui on every read so each assertion sees the
        /// current database.
        /// </summary>
        List<TimeEntryRow> LocalEntries => Phone.Ui(() => App.Database.GetUserEntries(1));

        [Fact]
        public void EnterTimeOnlineSendsEveryField()
        {
            SignIn();
            int before = Store.Entries.Count;
            // Start 08:00 and finish 16:30 give 8.5 hours with none typed. The picks map to HQ 1,
            // ADMIN 11, PAYROLL 111, OT rate 2, and FORK1 and MAIN both 1.
            Do("tap \"Time Entry\"", "date dpEffectiveDate 2025-03-04", "time tpLocalStart 08:00", "time tpLocalFinish 16:30", "pick pickRate OT",
               "pick pickOrg1 HQ", "pick pickOrg2 ADMIN", "pick pickOrg3 PAYROLL", "pick pickResource FORK1", "type txtQuantity 5", "type txtScrap 1",
               "pick pickLocation MAIN", "type txtDescription Payroll run", "type txtNote Late start");
            string screen = Do("tap Submit");
            Assert.Equal("Sonic Mobile: Entry Saved Successfully.", LastAlert);
            var e = Store.Entries.Last();
            Assert.Equal((before + 1, new DateTime(2025, 3, 4, 8, 0, 0), 8.5m), (Store.Entries.Count, e.Start, e.hours));
            Assert.Equal((1L, 11L, 111L, 2L, 1L, 1L, 5m, 1m), (e.org0, e.org1, e.org2, e.rate, e.resource, e.location, e.qty, e.scrap));
            Assert.Equal(("Payroll run", "Late start"), (e.description, e.note));
            // The form stays open, cleared for the next entry; the orgs keep their values.
            Assert.Contains("txtHours RadEntry: \"\" (Enter Hours)", screen);
            Assert.Contains("txtDescription Editor: \"\"", screen);
            // The third org level keeps PAYROLL after the form is cleared.
            Assert.Contains("pickOrg3 RadListPicker: PAYROLL", screen);
        }

        [Fact]
        public void EnterTimeOfflineStoresItLocally()
        {
            SignInOffline();
            int before = Store.Entries.Count;
            // A new entry starts on the user's own org path (PAYROLL under ADMIN under HQ).
            string screen = Do("tap \"Time Entry\"");
            Assert.Contains("pickOrg1 RadListPicker: HQ", screen);
            Assert.Contains("pickOrg2 RadListPicker: ADMIN", screen);
            Assert.Contains("pickOrg3 RadListPicker: PAYROLL", screen);
            // Start 09:00 plus 2.5 typed hours gives the local finish 11:30. Store.Entries must
            // not grow because the entry stays on the phone.
            Do("date dpEffectiveDate 2025-03-04", "time tpLocalStart 09:00", "type txtHours 2.5", "pick pickRate REG", "type txtDescription Offline work", "tap Submit");
            Assert.Equal("Sonic Mobile: Entry Saved Successfully.", LastAlert);
            Assert.Equal(before, Store.Entries.Count);
            var row = Assert.Single(LocalEntries);
            // REG is stored as rate 1, and org level three keeps both its id 111 and its code
            // PAYROLL.
            Assert.Equal((2.5m, "2025-03-04 09:00:00", "2025-03-04 11:30:00", 111L, "PAYROLL", 1L), (row.eHours, row.eLocalStart, row.eLocalFinish, row.eOrg2, row.sOrg2, row.eRate));
            Assert.Equal("Offline work", row.eDescription);
        }

        [Fact]
        public void TimesheetListsTheUsersEntriesWithATotal()
        {
            SignIn();
            string screen = Do("tap Timesheet");
            Assert.Contains("listTimes RadListView: 3 rows", screen);
            // The total row comes after the entries, so 3 rows means two entries plus the total.
            Assert.Matches(@"1\. Date: .* \| Hours: 8\.5 \| Start: 8:00:00 AM \| Finish: 4:30:00 PM", screen);
            Assert.Matches(@"2\. Date: .* \| Hours: 4\.0 \| Start: 9:00:00 AM", screen);
            Assert.Contains("3. Total Hours: 12.5", screen);
            // A pull reloads the list from the server.
            Store.Entries.RemoveAll(e => e.id == 5002);
            // With 5002 gone the pull leaves one entry, so the total becomes row 2 at 8.5.
            Assert.Contains("2. Total Hours: 8.5", Do("refresh refreshView"));
        }

        [Fact]
        public void TimesheetWorksOutZeroHourRowsFromStartAndFinish()
        {
            // Entry 5001 has zero hours, but its row must still show 8.5, worked out from 8:00 to
            // 4:30, and the total stays 12.5.
            Store.Entries.First(e => e.id == 5001).hours = 0;
            SignIn();
            string screen = Do("tap Timesheet");
            Assert.Matches(@"1\. Date: .* \| Hours: 8\.5 \|", screen);
            Assert.Contains("Total Hours: 12.5", screen);
        }

        [Fact]
        public void EditFromTheTimesheetUpdatesThatEntryAndCloses()
        {
            SignIn();
            int before = Store.Entries.Count;
            // Row 1 is entry 5001 with 8.5 hours. Saving 7 returns to the timesheet with the total
            // 7 + 4.0 = 11.0.
            Assert.Contains("txtHours RadEntry: \"8.5\"", Do("tap Timesheet", "row listTimes 1 tap"));
            string screen = Do("type txtHours 7", "type txtNote Changed", "tap Submit");
            Assert.Equal("Sonic Mobile: Entry Saved Successfully.", LastAlert);
            Assert.Contains("# Timesheet  [< back]", screen);
            Assert.Contains("Total Hours: 11.0", screen);
            // The unchanged count shows the submit updated 5001 and added no entry, and the fields
            // not typed keep their values.
            Assert.Equal(before, Store.Entries.Count);
            var e = Store.Entries.First(e => e.id == 5001);
            Assert.Equal((7m, "Changed", 111L, "Payroll run"), (e.hours, e.note, e.org2, e.description));
        }

        [Fact]
        public void EditOfflineUpdatesTheStoredEntry()
        {
            SignInOffline();
            // A 2-hour local entry is made first and becomes row 1 of the offline timesheet.
            // Editing it to 3 must change that one local row.
            Do("tap \"Time Entry\"", "type txtHours 2", "tap Submit", "back", "tap Timesheet");
            Assert.Contains("txtHours RadEntry: \"2", Do("row listTimes 1 tap"));
            string screen = Do("type txtHours 3", "tap Submit");
            Assert.Contains("# Timesheet  [< back]", screen);
            Assert.Equal(3m, Assert.Single(LocalEntries).eHours);
        }

        [Fact]
        public void LeftSwipeDeletesTheEntry()
        {
            SignIn();
            // A swipe of -80 deletes entry 5001, leaving one entry plus the total (4.0).
            string screen = Do("tap Timesheet", "row listTimes 1 swipe -80");
            Assert.Equal("Sonic Mobile: Entry Deleted Successfully.", LastAlert);
            Assert.DoesNotContain(Store.Entries, e => e.id == 5001);
            Assert.Contains("listTimes RadListView: 2 rows", screen);
            Assert.Contains("Total Hours: 4.0", screen);
        }

        [Fact]
        public void RequestsTimesheetOpensAnEntryReadOnly()
        {
            SignIn();
            // From Requests the entry opens with every field disabled and no Submit. The picker
            // still lists its choices, and typing into txtHours is refused.
            string screen = Do("tap Requests", "tab Timesheet", "row listTimes 1 tap");
            Assert.StartsWith("# Time Entry", screen);
            Assert.Contains("txtHours RadEntry: \"8.5\" (disabled)", screen);
            Assert.Contains("pickOrg3 RadListPicker: PAYROLL of {HR | PAYROLL} (disabled)", screen);
            Assert.Contains("txtDescription Editor: \"Payroll run\" (disabled)", screen);
            Assert.DoesNotContain("Submit", screen);
            Assert.Contains("txtHours is disabled", Do("type txtHours 1"));
        }

        [Fact]
        public void NoHoursIsRefusedAndNothingSaved()
        {
            SignIn();
            int before = Store.Entries.Count;
            // Equal start and finish with no hours typed give zero hours, which is refused, and
            // the count shows nothing was sent.
            Do("tap \"Time Entry\"", "time tpLocalStart 09:00", "time tpLocalFinish 09:00", "tap Submit");
            Assert.Equal("Hours: Must enter in Hours value.", LastAlert);
            Assert.Equal(before, Store.Entries.Count);
        }

        [Fact]
        public void OrgCascadeFillsAndClearsTheLowerLevels()
        {
            // Show the fourth level and give PAYROLL a child, so all four levels take part.
            Store.Layouts.First(l => l.form == "TimesheetEntry" && l.control == "Org3").visible = true;
            // WAGES hangs under PAYROLL (parent 111) with the full level path 1, 11, 111, 1111.
            Store.Orgs.Add(new SelteDex.WebService.Node { id = 1111, code = "WAGES", parent = 111, active = true, Levels = new long[] { 1, 11, 111, 1111 } });
            SignIn();
            string screen = Do("tap \"Time Entry\"", "pick pickOrg1 HQ", "pick pickOrg2 ADMIN", "pick pickOrg3 PAYROLL", "type txtHours 1", "tap Submit");
            Assert.Contains("pickOrg4 RadListPicker: WAGES of {WAGES}", screen);
            var e = Store.Entries.Last();
            Assert.Equal((1L, 11L, 111L, 1111L), (e.org0, e.org1, e.org2, e.org3));
            // Changing level two to OPS replaces level three's choices and empties level four,
            // which is disabled when it has nothing to pick.
            screen = Do("pick pickOrg2 OPS");
            Assert.Contains("pickOrg3 RadListPicker: LINE1 of {LINE1 | LINE2}", screen);
            Assert.Contains("pickOrg4 RadListPicker: (Nothing to pick.) of {} (disabled)", screen);
            // None at the top leaves nothing below, and nothing below is sent.
            screen = Do("pick pickOrg1 \" \"", "type txtHours 1", "tap Submit");
            Assert.Contains("pickOrg2 RadListPicker: (Nothing to pick.) of {} (disabled)", screen);
            Assert.Contains("pickOrg3 RadListPicker: (Nothing to pick.) of {} (disabled)", screen);
            e = Store.Entries.Last();
            // Every org level is sent as 0 once the top is blank.
            Assert.Equal((0L, 0L, 0L, 0L), (e.org0, e.org1, e.org2, e.org3));
        }

        [Fact]
        public void ClockEntriesCannotBeChangedOrDeletedOffline()
        {
            SignInOffline();
            // A local row with iClockInID set counts as a clock entry. Offline, both delete and
            // update are refused, and its hours stay 4.
            Phone.Ui(() => App.Database.InsertTimeEntryTable(new SMdb.TimeEntryTable
            {
                eUserid = 1, eHours = 4, eEffectiveDate = "2025-03-04 00:00:00", eLocalStart = "2025-03-04 08:00:00",
                eLocalFinish = "2025-03-04 12:00:00", iClockInID = 9
            }));
            Do("tap Timesheet", "row listTimes 1 swipe -80");
            Assert.Equal("Sonic Mobile: Delete not available in Offline Mode.", LastAlert);
            Do("row listTimes 1 tap", "type txtHours 5", "tap Submit");
            Assert.Equal("Submit Error: Update not available for Clock Entries in Offline Mode.", LastAlert);
            Assert.Equal(4m, Assert.Single(LocalEntries).eHours);
        }

        [Fact]
        public void TimesheetKeepsThePhoneAnsweringWhileTheServerIsSlow()
        {
            SignIn();
            AssertNoFreeze("tap Timesheet");
        }

        [Fact]
        public void DeleteKeepsThePhoneAnsweringWhileTheServerIsSlow()
        {
            SignIn();
            Do("tap Timesheet");
            AssertNoFreeze("row listTimes 1 swipe -80");
            // Entry 5001 must still be on the server after the slow delete.
            Assert.Contains(Store.Entries, e => e.id == 5001);
        }

        [Fact]
        public void AFailedOrgLookupIsToldAndLeavesNoStaleList()
        {
            SignIn();
            Do("tap \"Time Entry\"", "pick pickOrg1 HQ");
            BreakServer();
            string screen = Do("pick pickOrg2 OPS");
            // After BreakServer the OPS lookup fails with an alert, and level three is emptied
            // instead of keeping the list loaded before.
            Assert.Equal("Sonic Mobile: Server Error. Status: NotFound-Not Found", LastAlert);
            Assert.Contains("pickOrg3 RadListPicker: (Nothing to pick.) of {} (disabled)", screen);
            int alerts = Phone.Alerts.Count;
            screen = Do("pick pickOrg1 PLANT");
            // A second failing lookup from the top adds exactly one alert and empties level two as
            // well.
            Assert.Equal((alerts + 1, "Sonic Mobile: Server Error. Status: NotFound-Not Found"), (Phone.Alerts.Count, LastAlert));
            Assert.Contains("pickOrg2 RadListPicker: (Nothing to pick.) of {} (disabled)", screen);
        }
    }
}
