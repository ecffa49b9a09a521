/*
 * TimeEntry is a time entry in text form, with hours, quantity, rate and scrap as strings rather
 * than numbers, plus two colors; EntryList holds the user entries result as one string.
 */
using Microsoft.Maui.Graphics;

namespace SelteDex
{
    #region EntryList
    public class EntryList
    {
        public String getuserentriesResult { get; set; }
    }

    public class TimeEntry
    {
        public string eDescription { get; set; }
        public string eEffectiveDate { get; set; }
        public string eHours { get; set; }
        public long eID { get; set; }
        public string eLocalFinish { get; set; }
        public string eLocalStart { get; set; }
        public string eLocation { get; set; }
        public string eOrg { get; set; }
        public string eProject { get; set; }
        public string eQty { get; set; }
        public string eRate { get; set; }
        public string eResource { get; set; }
        public string eScrap { get; set; }
        public string eNote { get; set; }

        /// <summary>
        /// These use the Microsoft.Maui.Graphics Color type imported above, not System.Drawing.
        /// </summary>
        public Color eBackgroundColor { get; set; }
        public Color eTextColor { get; set; }
    }
    #endregion
}
