/*
 * ClockOrgList holds the clock org list result as one string; OrgDetails is one org id, code and
 * description.
 */
namespace SelteDex
{
    #region ClockOrgList
    public class ClockOrgList
    {
        public String getclockorglistResult { get; set; }
    }

    public class OrgDetails
    {
        public long orgid { get; set; }
        public string orgcode { get; set; }    
        public string orgdescrip { get; set; }
    }
    #endregion
}
