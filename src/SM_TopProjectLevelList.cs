/*
 * ProjectLevelDetails is one project id, code and description; the two list classes hold the
 * top-level and sub-project results, each as one string.
 */
namespace SelteDex
{
    #region ProjectLevelDetails
    public class ProjectLevelDetails
    {
        public long projid { get; set; }
        public string projcode { get; set; }
        public string projdescrip { get; set; }
    }

    public class TopProjectLevelList
    {
        public String getprojectlistResult { get; set; }
    }

    public class ProjectLevelList
    {
        public String getsubprojectlistResult { get; set; }
    }
    #endregion
}
