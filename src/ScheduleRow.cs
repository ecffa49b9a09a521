/*
 * Has the same thirteen properties, by name and type, as SMdb.ScheduleTable but no [PrimaryKey],
 * so sqlite-net query results from that table can map into it column by column.
 */
namespace SelteDex
{
    #region ScheduleRow
    public class ScheduleRow
    {
        public long iSID { get; set; }
        public long iUserid { get; set; }
        public string sDate { get; set; }
        public string sStart { get; set; }
        public string sEnd { get; set; }
        public string sComments { get; set; }
        public string sTimeCode { get; set; }
        public string sEmployeeName { get; set; }
        public string sColour { get; set; }
        public bool sTentative { get; set; }
        public bool sSick { get; set; }
        public bool sSkipped { get; set; }
        public bool active { get; set; }

    }
    #endregion
}
