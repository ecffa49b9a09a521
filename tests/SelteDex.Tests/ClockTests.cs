/*
 * Drives the app's Clock page through the JobTest harness. Each test signs in, taps btnClock, and
 * checks four things: the button label, the last alert, the server Store's punches and clocked
 * entries, and the phone's local clock queue. Online clocks go straight to the server. With
 * offlinemodeenabled set, clocks made offline wait in the local queue and go up ahead of the next
 * online clock, and that clock stops if the queued ones are refused. The button names the next
 * action, so "[Clock Out]" means the user is clocked in.
 */
using Xunit;

namespace SelteDex.Tests
{
    public class ClockTests : JobTest
    {
        /// <summary>Signs in and opens the Clock page from the tile menu.</summary>
        string OpenClock()
        {
            SignIn();
            return Do("tap Clock");
        }

        /// <summary>
        /// Counts the clockings waiting in the phone's local ClockInOut table to be sent. It reads
        /// them through Phone.Ui, like the other reads of the app's database in these tests.
        /// </summary>
        int QueuedPunches => Phone.Ui(() => App.Database.SelectClockInOutTable().Count);

        [Fact]
        public void ClockInThenOutOnlineShowsOnTheTimesheet()
        {
            Assert.Contains("[Clock In]", OpenClock());
            // The label flips after each successful tap: before any clock it offers Clock In, and
            // after one tap it offers Clock Out.
            Assert.Contains("[Clock Out]", Do("tap btnClock"));
            // LastAlert shows only the newest alert, so each confirmation is checked right after
            // the tap that raised it.
            Assert.StartsWith("Sonic Mobile: Clocked In at", LastAlert);
            Assert.Contains("[Clock In]", Do("tap btnClock"));
            Assert.StartsWith("Sonic Mobile: Clocked Out at", LastAlert);
            // The clock out fills in Finish on the same entry the clock in opened, so only one
            // clocked entry exists.
            var e = Assert.Single(Store.Entries, x => x.Clocked);
            Assert.NotNull(e.Finish);
            // The in and out are moments apart, so the timesheet row for the entry's date shows
            // 0.00 hours.
            Assert.Contains("Date: " + e.Date.ToString("yyyy-MM-dd") + " | Hours: 0.00", Do("back", "tap Timesheet"));
        }

        [Fact]
        public void OfflineClockingsAreSentAtTheNextOnlineClock()
        {
            Store.SetSetting("offlinemodeenabled", "True");
            OpenClock();
            // Offline, the tap still flips the button, but nothing reaches the server; both taps
            // are queued locally, as checked below.
            Assert.Contains("[Clock Out]", Do("offline", "tap btnClock"));
            Assert.Contains("[Clock In]", Do("tap btnClock"));
            Assert.Empty(Store.Punches);
            Assert.Equal(2, QueuedPunches);
            // The next online tap sends the two queued clockings first and then its own, so the
            // server receives in, out, in in that order and the queue empties.
            Assert.Contains("[Clock Out]", Do("online", "tap btnClock"));
            Assert.Equal(new[] { true, false, true }, Store.Punches.Select(p => p.In));
            Assert.All(Store.Punches, p => Assert.Equal("", p.Message));
            // Each queued clocking carries an empty message and keeps a time from within the last
            // two minutes.
            Assert.All(Store.Punches, p => Assert.InRange(p.Time.Value, DateTime.Now.AddMinutes(-2), DateTime.Now));
            // The queued in and out share one entry, so the first clocked entry is closed and the
            // second, opened by the online clock in, stays open.
            Assert.Equal(Store.Punches[0].EntryId, Store.Punches[1].EntryId);
            var entries = Store.Entries.Where(x => x.Clocked).ToList();
            Assert.Equal(2, entries.Count);
            Assert.NotNull(entries[0].Finish);
            Assert.Null(entries[1].Finish);
            Assert.Equal(0, QueuedPunches);
        }

        [Fact]
        public void ClockInToAPickedDepartment()
        {
            // Setting changeDepartment in the SonicWebMobile layout makes the Clock page show the
            // pickOrg picker.
            Store.SetLayoutValue("SonicWebMobile", "changeDepartment", "True");
            Assert.Contains("pickOrg", OpenClock());
            Do("pick pickOrg Electrical", "tap btnClock");
            // Picking Electrical gives org 211, which the punch carries and the server entry
            // records as org2.
            Assert.Equal(211, Assert.Single(Store.Punches).Org);
            Assert.Equal(211, Store.Entries.Single(x => x.Clocked).org2);
        }

        [Fact]
        public void OfflineClockInKeepsTheStoredDepartmentPicked()
        {
            Store.SetSetting("offlinemodeenabled", "True");
            Store.SetLayoutValue("SonicWebMobile", "changeDepartment", "True");
            SignIn();
            // The department is picked while offline, yet the queued clock in and the later online
            // clock out both carry 211.
            Do("offline", "tap Clock", "pick pickOrg Electrical", "tap btnClock", "online", "tap btnClock");
            Assert.Equal(new long[] { 211, 211 }, Store.Punches.Select(p => p.Org));
            Assert.Equal(211, Store.Entries.Single(x => x.Clocked).org2);
        }

        [Fact]
        public void ThePunchCarriesThePicture()
        {
            Store.SetLayoutValue("SonicWebMobile", "usePictures", "True");
            string file = Path.Combine(Data, "face.jpg");
            // A small fixed byte array, so the exact bytes can be compared after the round trip.
            byte[] picture = { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };
            File.WriteAllBytes(file, picture);
            // The picture file has to be given when the phone starts, so the default phone is
            // stopped and restarted on the same Data folder with pictureFile set.
            Phone.Stop();
            Phone = SelteDex.Device.Phone.Start(Data, pictureFile: file);
            OpenClock();
            Do("tap btnClock");
            // The same bytes arrive on the punch and are stored on the clocked entry.
            Assert.Equal(picture, Assert.Single(Store.Punches).Picture);
            Assert.Equal(picture, Store.Entries.Single(x => x.Clocked).Picture);
        }

        [Fact]
        public void ClockingWithNoNetworkAndOfflineModeOffStoresNothing()
        {
            OpenClock();
            // With offline mode off, the offline tap fails and the button stays on Clock In.
            // Nothing is sent, queued or written to the local time entry table.
            Assert.Contains("[Clock In]", Do("offline", "tap btnClock"));
            Assert.Equal("Clock Error: No Reponse from Server, please check your network connection and try again.", LastAlert);
            Assert.Empty(Store.Punches);
            Assert.Equal(0, QueuedPunches);
            Assert.Empty(Phone.Ui(() => App.Database.SelectTimeEntryTable()));
        }

        [Fact]
        public void AClockOutTheServerRefusesKeepsTheUserClockedIn()
        {
            OpenClock();
            Do("tap btnClock");
            // Closing every server session makes the server refuse the clock out; the button stays
            // on Clock Out and the entry keeps no Finish.
            Store.Sessions.ForEach(x => x.Open = false);
            Assert.Contains("[Clock Out]", Do("tap btnClock"));
            Assert.Equal("Clock Error: Invalid or expired session.", LastAlert);
            Assert.Null(Store.Entries.Single(x => x.Clocked).Finish);
        }

        [Fact]
        public void ARefusedQueuedClockingStopsTheNewClock()
        {
            Store.SetSetting("offlinemodeenabled", "True");
            OpenClock();
            Do("offline", "tap btnClock", "online");
            // One clock in was queued offline; closing the sessions before the online tap makes
            // sending that queue fail.
            Store.Sessions.ForEach(x => x.Open = false);
            Assert.Contains("[Clock Out]", Do("tap btnClock"));
            Assert.Equal("Clock Error: Stored clockings could not be sent to the server, please try again.", LastAlert);
            // The new clock out is not made: the server holds a single clock-in punch, the queued
            // clocking stays, and the button still shows Clock Out.
            Assert.True(Assert.Single(Store.Punches).In);
            Assert.Equal(1, QueuedPunches);
        }

        [Fact]
        public void ClockKeepsThePhoneAnsweringWhileTheServerIsSlow()
        {
            OpenClock();
            // The app is pointed at an address that never answers; the clock must wait off the UI
            // thread, then report no response and leave the button on Clock In.
            AssertNoFreeze("tap btnClock");
            Assert.Equal("Clock Error: No Reponse from Server, please check your network connection and try again.", LastAlert);
            Assert.Contains("[Clock In]", Do("show"));
            Assert.Empty(Store.Punches);
        }
    }
}
