/*
 * LogonDetails carries a login attempt: id, password, device IP and name, app, type, option, a
 * facial recognition flag with picture bytes, and a card value. UserProfile holds a user's id,
 * code, name, admin and manager flags and the long sessionid that other request types also carry.
 */
namespace SelteDex
{   
    #region LogonDetails
    public class LogonDetails
    {
        public string liID { get; set; }
        public string liPW { get; set; }
        public string liDeviceIP { get; set; }
        public string liDeviceName { get; set; }
        public string liApp { get; set; }
        public string liType { get; set; }
        public string liOption { get; set; }
        public bool liFacialrec { get; set; }
        public byte[] liPicture { get; set; }
        public string liCard { get; set; }    
    }

    public class UserProfile
    {
        public long id { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public bool admin { get; set; }
        public bool manager { get; set; }
        public long sessionid { get; set; }
    }
    #endregion
}
