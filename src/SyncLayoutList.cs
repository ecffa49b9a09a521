/*
 * Holds the layout sync result as one string.
 */
namespace SelteDex
{
    #region SyncLayoutList
    public class SyncLayoutList
    {
        public String getsynclayoutlistResult { get; set; }
    }
    #endregion
}
