/*
 * A time entry with one text value each for location, org, project, rate and resource, and hours,
 * quantity and scrap as decimals; TimeEntry uses the same names but keeps hours, quantity and
 * scrap as text.
 */
namespace SelteDex
{
    #region TimeEntryDetails
    public class TimeEntryDetails
    {
        public string eDescription { get; set; }
        public string eEffectiveDate { get; set; }
        public decimal eHours { get; set; }
        public long eID { get; set; }
        public string eLocalFinish { get; set; }
        public string eLocalStart { get; set; }
        public string eLocation { get; set; }
        public string eOrg { get; set; }
        public string eProject { get; set; }
        public decimal eQty { get; set; }
        public string eRate { get; set; }
        public string eResource { get; set; }
        public decimal eScrap { get; set; }
        public string eNote { get; set; }

    }
    #endregion
}
