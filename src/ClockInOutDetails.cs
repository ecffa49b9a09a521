/*
 * Describes one clock event: user and project ids, latitude and longitude as text, description,
 * notes, photo bytes, clock time as text and session id, plus quantity, resource, scrap and org
 * values and app and device details. Its first nine properties match SMdb.ClockInOutTable by name
 * and type.
 */
namespace SelteDex
{
    #region ClockInOutDetails
    public class ClockInOutDetails
    {
        public long id { get; set; }
        public long iuserID { get; set; }
        public long iprojectID { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
        public string description { get; set; }
        public string notes { get; set; }
        public byte[] picture { get; set; }
        public string clocktime { get; set; }

        public long sessionid { get; set; }

        #region New
        public decimal eQty { get; set; }    
        public long eResource { get; set; }    
        public decimal eScrap { get; set; }   
        public long eOrg { get; set; }
        #endregion

        #region New2
        public string apptype { get; set; }
        public string deviceIP { get; set; }
        public string deviceName { get; set; }
        public string spicture { get; set; }
        #endregion

    }
    #endregion
}
