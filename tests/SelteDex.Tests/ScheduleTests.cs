/*
 * Checks the Schedule page through the shared test base. Each test signs in, sends text commands
 * with Do, and checks the returned screen text, LastAlert and the seeded Store. The first test
 * reads the week's six shifts and taps one of them. The second test clears one comment and then
 * breaks the server.
 */
using Xunit;

namespace SelteDex.Tests
{
    public class ScheduleTests : JobTest
    {
        [Fact]
        public void ScheduleShowsTheUsersShiftsOfTheWeekAndATappedOneShowsItsDateAndTimeCode()
        {
            SignIn();
            string screen = Do("tap Schedule");
            Assert.StartsWith("# Schedule  [< back]", screen);
            Assert.Contains("myCalendar RadScheduler: 6 appointments", screen);
            // The expected rows are built from the first seeded shift's date, so the test holds
            // whichever week the store seeds. Row 6 falls five days after it.
            var monday = Store.Schedule[0].Start.Date;
            Assert.Contains($"  1. {monday:yyyy-MM-dd} 08:00-16:30 REG", screen);
            Assert.Contains($"  6. {monday.AddDays(5):yyyy-MM-dd} 09:00-13:00 OT", screen);
            // The scheduler opens from today; the person pages to the shift's day and taps it.
            Do($"date myCalendar {monday.AddDays(5):yyyy-MM-dd}", "row myCalendar 6 tap");
            // The alert is the shift's long date, a colon, then its time code (OT here).
            Assert.Equal(monday.AddDays(5).ToLongDateString() + ": OT", LastAlert);
        }

        [Fact]
        public void AShiftWithoutACommentShowsAndAServerErrorIsToldWithoutTheOldShifts()
        {
            // The comment is cleared before sign-in, so the list must still load all six shifts
            // with one comment missing.
            Store.Schedule[0].sComments = null;
            SignIn();
            Assert.Contains("myCalendar RadScheduler: 6 appointments", Do("tap Schedule"));
            Do("back");
            BreakServer();
            string screen = Do("tap Schedule");
            // The failed reload must be told with its status text, and the screen must not keep
            // the REG rows from the first load.
            Assert.Equal("LoadSchedule: Server Error. Status: NotFound-Not Found", LastAlert);
            Assert.DoesNotContain("REG", screen);
        }
    }
}
