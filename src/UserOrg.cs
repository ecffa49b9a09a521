/*
 * Holds an org position across ten levels, 0 to 9, as a numeric id (iOrgN) and text (sOrgN) per
 * level, the same shape ProjectDetails uses for projects; SMdb.OrgTable likewise has ten level
 * columns.
 */
namespace SelteDex
{
    #region UserOrg
    public class UserOrg
    {
        public long iOrg0 { get; set; }
        public long iOrg1 { get; set; }
        public long iOrg2 { get; set; }
        public long iOrg3 { get; set; }
        public long iOrg4 { get; set; }
        public long iOrg5 { get; set; }
        public long iOrg6 { get; set; }
        public long iOrg7 { get; set; }
        public long iOrg8 { get; set; }
        public long iOrg9 { get; set; }
        public string sOrg0 { get; set; }
        public string sOrg1 { get; set; }
        public string sOrg2 { get; set; }
        public string sOrg3 { get; set; }
        public string sOrg4 { get; set; }
        public string sOrg5 { get; set; }
        public string sOrg6 { get; set; }
        public string sOrg7 { get; set; }
        public string sOrg8 { get; set; }
        public string sOrg9 { get; set; }

    }
    #endregion
}
