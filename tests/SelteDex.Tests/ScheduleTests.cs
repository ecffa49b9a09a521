using Telerik.Maui.Controls;
using Telerik.Maui.Controls.Scheduler;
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
            var monday = Store.Schedule[0].Start.Date;
            Assert.Contains($"  1. {monday:yyyy-MM-dd} 08:00-16:30 REG", screen);
            Assert.Contains($"  6. {monday.AddDays(5):yyyy-MM-dd} 09:00-13:00 OT", screen);
            // The scheduler opens on its Multi Day view from today; the person pages back to the shift's day.
            var calendar = Phone.Find<RadScheduler>("myCalendar");
            Phone.Ui(() =>
            {
                calendar.CurrentDate = monday.AddDays(5);
                calendar.TapAppointment(calendar.AppointmentsSource.OfType<Appointment>().Last());
                return 0;
            });
            Do("show");
            Assert.Equal(monday.AddDays(5).ToLongDateString() + ": OT", LastAlert);
        }
    }
}
