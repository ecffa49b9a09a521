/*
 * A full time entry, property for property like SMdb.TimeEntryTable: numeric ids for location, org
 * levels 0 to 3, project levels 0 to 2, rate and resource, each with a text counterpart, plus
 * times, hours, quantity, scrap, entry mode and note. It lacks the table's generated id, iLevel,
 * clock in and out ids and processed flag, and adds sessionid.
 */
namespace SelteDex
{
    #region TimeEntryRow
    public class TimeEntryRow
    {
        public string eDescription { get; set; }
        public string eEffectiveDate { get; set; }
        public string eFinish { get; set; }
        public decimal eHours { get; set; }
        public long eID { get; set; }
        public string eLocalFinish { get; set; }
        public string eLocalStart { get; set; }
        public long eLocation { get; set; }
        public long eOrg0 { get; set; }
        public long eOrg1 { get; set; }
        public long eOrg2 { get; set; }
        public long eProject0 { get; set; }
        public long eProject1 { get; set; }
        public long eProject2 { get; set; }
        public decimal eQty { get; set; }
        public long eRate { get; set; }
        public long eResource { get; set; }
        public decimal eScrap { get; set; }
        public string eStart { get; set; }    
        public long eUserid { get; set; }
        public string sLocation { get; set; }
        public string sOrg0 { get; set; }
        public string sOrg1 { get; set; }
        public string sOrg2 { get; set; }
        public string sProject0 { get; set; }
        public string sProject1 { get; set; }
        public string sProject2 { get; set; }
        public string sRate { get; set; }
        public string sResource { get; set; }
        public long iEntryMode { get; set; }
        public string eNote { get; set; }
        public long eOrg3 { get; set; }
        public string sOrg3 { get; set; }
        /// <summary>
        /// TimeEntryTable has no sessionid column.
        /// </summary>
        public long sessionid { get; set; }
    }
    #endregion
}
