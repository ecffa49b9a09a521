/*
 * Holds a project across ten levels, 0 to 9, as a numeric id (iProjectN) and a text value
 * (sProjectN) per level. UserOrg has the same shape for orgs, and SMdb.ProjectTable also stores
 * ten level ids.
 */
namespace SelteDex
{
    #region Documents
    public class ProjectDetails
    {
        public long iProject0 { get; set; }
        public long iProject1 { get; set; }
        public long iProject2 { get; set; }
        public long iProject3 { get; set; }
        public long iProject4 { get; set; }
        public long iProject5 { get; set; }
        public long iProject6 { get; set; }
        public long iProject7 { get; set; }
        public long iProject8 { get; set; }
        public long iProject9 { get; set; }
        /// <summary>
        /// sProjectN goes with iProjectN of the same N.
        /// </summary>
        public string sProject0 { get; set; }
        public string sProject1 { get; set; }
        public string sProject2 { get; set; }
        public string sProject3 { get; set; }
        public string sProject4 { get; set; }
        public string sProject5 { get; set; }
        public string sProject6{ get; set; }
        public string sProject7 { get; set; }
        public string sProject8 { get; set; }
        public string sProject9 { get; set; }
    }
    #endregion
}
