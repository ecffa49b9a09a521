/*
 * CodeDetails is one id, code and description; CodeList holds the picker-list result as one
 * string.
 */
namespace SelteDex
{
    #region CodeDetails
    public class CodeDetails
    {
        public long id { get; set; }
        public string code { get; set; }
        public string descrip { get; set; }
    }

    public class CodeList
    {
        public String getpickerlistResult { get; set; }
    }
    #endregion
}
