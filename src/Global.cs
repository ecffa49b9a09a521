namespace SelteDex
{
    /// <summary>
    /// The signed-in user and the menu headings, one instance for the whole process. Login sets the
    /// user, the menus set the headings from the layout, and every page reads them.
    /// </summary>
    public class Global
    {
        public static Global Instance { get; } = new Global();

        public long iUserID { get; set; }
        public string sUserCode { get; set; }
        public string sUserName { get; set; }
        public long iSessionID { get; set; }
        public long iUserOrg { get; set; }

        public string sMenuClockText { get; set; }
        public string sMenuTimeReportingText { get; set; }
        public string sMenuProjectTimeText { get; set; }
        public string sMenuTimeDetailsText { get; set; }
        public string sMenuRequestsText { get; set; }
        public string sMenuScheduleText { get; set; }
    }
}
