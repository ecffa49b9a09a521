/*
 * Tests the Requests page and its tabs. They cover new leave requests built up in a grid and
 * submitted, and the user's pending requests, which can be edited, deleted and refreshed. They
 * also cover accrual balances, the timesheet list and the extra tab shown offline. Failures come
 * from BreakServer or AssertNoFreeze, and each test checks the alert raised and what the grids
 * show afterwards. Request 7001 is the seeded pending one, so tests leave it out when looking for
 * what they added.
 */
using System.Globalization;
using SelteDex.WebService;
using Xunit;

namespace SelteDex.Tests
{
    public class RequestTests : JobTest
    {
        /// <summary>
        /// A day offset from today, written yyyy-MM-dd for the date commands; Day(7) is a week
        /// ahead.
        /// </summary>
        static string Day(int days) => DateTime.Today.AddDays(days).ToString("yyyy-MM-dd");

        string OpenRequests()
        {
            SignIn();
            return Do("tap Requests");
        }

        [Fact]
        public void NewRequestsAreAddedByDateFromTimesOrHoursAndSubmitted()
        {
            Assert.StartsWith("# Requests  [< back]\ntabs: *Requests* | Pending | Accruals | Timesheet", OpenRequests());
            // Each date tap adds a row from the current fields; day 7 takes 8 hours from 08:00 to
            // 16:00.
            Do("pick pickType \"Sick Leave\"", "time tpLocalStart 08:00", "time tpLocalFinish 16:00", "type txtComments Flu", "date RequestCalendar " + Day(7));
            // With txtHours at 4, days 8 and 9 take 4 hours each, and their finish becomes 12:00.
            Do("type txtHours 4", "date RequestCalendar " + Day(8), "date RequestCalendar " + Day(9));
            // Row 2, day 8, is removed, leaving days 7 and 9.
            string screen = Do("select grdRequests 2", "tap Delete");
            Assert.Contains("grdRequests RadDataGrid: 2 rows", screen);
            Assert.Contains($"  1. SICK | 8 | {DateTime.Today.AddDays(7):D} | 8:00 AM | 4:00 PM | Flu", screen);
            Assert.Contains($"  2. SICK | 4 | {DateTime.Today.AddDays(9):D} | 8:00 AM | 12:00 PM | Flu", screen);
            // Submitting sends both rows and empties the grid.
            Assert.Contains("grdRequests RadDataGrid: 0 rows", Do("tap Submit"));
            Assert.Equal("Sonic Mobile: 2 request(s) added.\nRequests submitted, please notify your manager.", LastAlert);
            var added = Store.Requests.Where(r => r.id != 7001).OrderBy(r => r.Date).ToList();
            Assert.Equal(new[] { (DateTime.Today.AddDays(7), 8m, "SICK"), (DateTime.Today.AddDays(9), 4m, "SICK") }, added.Select(r => (r.Date, r.hours, r.type)));
            // The 4-hour request ends at 08:00 + 4 h = 12:00 on its day.
            Assert.Equal(DateTime.Today.AddDays(9).AddHours(12), added[1].End);
        }

        [Fact]
        public void NewRequestKeepsThePickedDayAndAfternoonTimeUnderADayFirstCulture()
        {
            OpenRequests();
            var (culture, uiCulture) = Phone.Ui(() => (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture));
            try
            {
                // German writes the day first and has no AM/PM designators.
                Phone.Ui(() => CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("de-DE"));
                // 08:00 to 13:00 gives 5 hours; the 13:00 finish and the picked day must survive a
                // day-first, 24-hour format.
                Do("time tpLocalStart 08:00", "time tpLocalFinish 13:00", "date RequestCalendar " + Day(7), "tap Submit");
            }
            finally
            {
                // Restored even if a step fails, since every test shares the phone.
                Phone.Ui(() => (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture) = (culture, uiCulture));
            }
            var day = DateTime.Today.AddDays(7);
            var added = Store.Requests.Where(r => r.id != 7001).Select(r => (r.Date, r.hours, r.Start, r.End));
            Assert.Equal(new[] { (day, 5m, day.AddHours(8), day.AddHours(13)) }, added);
        }

        [Fact]
        public void NewRequestSubmitTellsTheUserWhenTheServerFails()
        {
            OpenRequests();
            Do("type txtHours 4", "date RequestCalendar " + Day(7));
            BreakServer();
            string screen = Do("tap Submit");
            Assert.Equal("Sonic Mobile: Server Error. Status: NotFound-Not Found", LastAlert);
            // The failed submit leaves the unsent row in the grid.
            Assert.Contains("grdRequests RadDataGrid: 1 rows", screen);
        }

        [Fact]
        public void NewRequestRefusesDeleteWithoutASelectedRowAndZeroHours()
        {
            OpenRequests();
            Do("tap Delete");
            Assert.Equal("New Requests: Please select a Request Entry to delete.", LastAlert);
            // With hours still at zero, the date tap is refused and no row is added.
            string screen = Do("date RequestCalendar " + Day(7));
            Assert.Equal("Hours: Must enter in Hours value.", LastAlert);
            Assert.Contains("grdRequests RadDataGrid: 0 rows", screen);
        }

        [Fact]
        public void PendingListsTheUsersRequestsUpdatesAnEditedOneAndDeletesASelectedOne()
        {
            OpenRequests();
            string screen = Do("tab Pending");
            Assert.Contains("grdPendingRequests RadDataGrid: 1 rows", screen);
            Assert.Contains("  1. VAC | 8 | " + Store.Requests[0].Date.ToString("D") + " | 8:00 AM | 4:00 PM | Family trip", screen);
            // Editing cells and tapping Update sends the changed pending request; the message
            // counts 1 updated and 0 added.
            Do("edit grdPendingRequests 1 Comments Beach", "edit grdPendingRequests 1 Hours 6", "tap Update");
            Assert.Equal("Sonic Mobile: 1 request(s) updated, 0 added.", LastAlert);
            Assert.Equal((6m, "Beach"), (Store.Requests[0].hours, Store.Requests[0].comments));
            Do("tap Delete");
            Assert.Equal("Pending Requests: Please select a Pending Request Entry to delete.", LastAlert);
            // Once row 1 is selected, Delete removes the request on the server, so the Store holds
            // none.
            screen = Do("select grdPendingRequests 1", "tap Delete");
            Assert.Equal("Sonic Mobile: Entry Deleted Successfully.", LastAlert);
            Assert.Contains("grdPendingRequests RadDataGrid: 0 rows", screen);
            Assert.Empty(Store.Requests);
        }

        [Fact]
        public void PendingUpdateTellsTheUserWhenTheServerFails()
        {
            OpenRequests();
            Do("tab Pending", "edit grdPendingRequests 1 Hours 6");
            BreakServer();
            Do("tap Update");
            Assert.Equal("Sonic Mobile: Server Error. Status: NotFound-Not Found", LastAlert);
        }

        [Fact]
        public void PendingPullToRefreshShowsRequestsMadeSince()
        {
            OpenRequests();
            Do("tab Pending");
            var day = DateTime.Today.AddDays(3);
            Store.Requests.Add(new LeaveRequest { id = 7002, user = 1, type = "PERS", hours = 4, Date = day, Start = day.AddHours(9), End = day.AddHours(13), comments = "Dentist" });
            // A request added on the server after the tab loaded appears as row 2 once
            // pull-to-refresh reloads the list.
            string screen = Do("refresh refreshView");
            Assert.Contains("refreshView RefreshView: pull to refresh", screen);
            Assert.Contains("  2. PERS | 4 | " + day.ToString("D") + " | 9:00 AM | 1:00 PM | Dentist", screen);
        }

        [Fact]
        public void AccrualsShowTheBalancesOnlyWhenTheLayoutTurnsThemOn()
        {
            OpenRequests();
            string screen = Do("tab Accruals");
            Assert.Contains("grdAccrualSummary RadDataGrid: 3 rows; columns: Type | Available | Taken | Remaining", screen);
            // Remaining is Available minus Taken: 80.0 - 8.0 = 72.0.
            Assert.Contains("  1. VAC | 80.0 | 8.0 | 72.0", screen);
            Assert.Contains("  3. PERS | 16.0 | 0.0 | 16.0", screen);
            Do("back", "tap Logout");
            // With accrualSummary off in the layout, the next sign-in's Requests page has no
            // Accruals tab.
            Store.SetLayoutValue("SonicWebMobile", "accrualSummary", "False");
            Assert.Contains("tabs: *Requests* | Pending | Timesheet\n", OpenRequests());
        }

        [Fact]
        public void OpeningRequestsWhileTheServerFailsSaysSoForEachListThatLoads()
        {
            SignIn();
            BreakServer();
            Do("tap Requests");
            // Pending, Accruals and Timesheet each load their list as the tabs are made.
            Assert.Equal(3, Phone.Alerts.Count(a => a.Title + ": " + a.Message == "Sonic Mobile: Server Error. Status: NotFound-Not Found"));
        }

        [Fact]
        public void TimesheetListsTheEntriesWithTheirTotalAndReloadsOnPull()
        {
            OpenRequests();
            string screen = Do("tab Timesheet");
            Assert.Contains("listTimes RadListView: 3 rows", screen);
            Assert.Contains("  1. Date: " + Store.Entries[0].Date.ToString("yyyy-MM-dd") + " | Hours: 8.5 | Start: 8:00:00 AM | Finish: 4:30:00 PM", screen);
            // The last row is the total, so 3 rows are two entries plus Total Hours 12.5.
            Assert.Contains("  3. Total Hours: 12.5", screen);
            var day = DateTime.Today;
            Store.Entries.Add(new SelteDex.WebService.Entry { id = 5010, user = 1, Date = day, Start = day.AddHours(8), Finish = day.AddHours(10), hours = 2 });
            screen = Do("refresh refreshView");
            Assert.Contains("refreshView RefreshView: pull to refresh", screen);
            // Adding a 2-hour entry and pulling gives a fourth row with 12.5 + 2 = 14.5.
            Assert.Contains("  4. Total Hours: 14.5", screen);
        }

        [Fact]
        public void TimesheetReloadKeepsThePhoneAnsweringAndDropsTheOldRowsWhenTheServerFails()
        {
            OpenRequests();
            Do("tab Timesheet");
            // The reload waits off the UI thread on an address that never answers.
            AssertNoFreeze("refresh refreshView");
            Assert.StartsWith("Sonic Mobile: Server Error. Status: ", LastAlert);
            // After the failed reload, the old rows are dropped and one row is left.
            Assert.Contains("listTimes RadListView: 1 rows", Do("show"));
        }

        [Fact]
        public void OfflineTheRequestsPageAddsTheRequestOfflineTab()
        {
            OpenRequests();
            Do("tab Timesheet", "back");
            // The tabs loaded once online; opened offline, the page raises a no-response alert but
            // no LoadEntries alert.
            string screen = Do("offline", "tap Requests");
            Assert.Contains("ALERT Sonic Mobile: No Reponse from Server, please check your network connection and try again.", screen);
            Assert.DoesNotContain(Phone.Alerts, a => a.Title == "LoadEntries");
            Assert.Contains("tabs: *Requests* | Pending | Accruals | Timesheet | Request Offline", screen);
            // The added Request Offline tab only shows a notice.
            Assert.Contains("Label: Request not available while offline.", Do("tab \"Request Offline\""));
        }
    }
}
