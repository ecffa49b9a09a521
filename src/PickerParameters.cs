/*
 * Bundles the filters for a picker lookup: a user id, a level, search text, and codes for
 * employee, rate, org levels 0 to 3, project levels 0 to 2, location and resource.
 */
namespace SelteDex
{
    #region PickerParameters
    public class PickerParameters
    {
        public long User { get; set; }
        /// <summary>
        /// String filters start as empty strings, so they are not null unless assigned null.
        /// </summary>
        public string Employee_Code { get; set; } = "";
        public string Rate_Code { get; set; } = "";
        public string Org0_Code { get; set; } = "";
        public string Org1_Code { get; set; } = "";
        public string Org2_Code { get; set; } = "";
        public string Org3_Code { get; set; } = "";
        public string Project0_Code { get; set; } = "";
        public string Project1_Code { get; set; } = "";
        public string Project2_Code { get; set; } = "";
        public string Location_Code { get; set; } = "";
        public string Resource_Code { get; set; } = "";
        public string Search { get; set; } = "";
        public int Level { get; set; }
    }
    #endregion
}
