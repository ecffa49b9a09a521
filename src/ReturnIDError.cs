/*
 * Pairs a numeric id with an error message text.
 */
namespace SelteDex
{
    #region ReturnIDError
    public class ReturnIDError
    {
        public long id { get; set; }
        public string errorMessage { get; set; }
    }
    #endregion
}
