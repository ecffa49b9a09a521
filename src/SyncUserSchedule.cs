/*
 * Holds the user schedule sync result as one string.
 */
namespace SelteDex
{
    #region SyncUserSchedule
    public class SyncUserSchedule
    {
        public String getsyncuserscheduleResult { get; set; }
    }
    #endregion
}
