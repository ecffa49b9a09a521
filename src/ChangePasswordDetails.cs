/*
 * Carries one password change: user id, current password, the new password and its confirmation,
 * and the session id.
 */
namespace SelteDex
{
    #region ChangePasswordDetails
    public class ChangePasswordDetails
    {
        public string userID { get; set; }
        public string userPW { get; set; }
        public string newuserPW { get; set; }
        public string confirmnewuserPW { get; set; }
        public long sessionID { get; set; }
    }
    #endregion
}
