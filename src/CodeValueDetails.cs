/*
 * Pairs a string code with a short (16-bit) value.
 */
namespace SelteDex
{
    #region CodeValueDetails
    public class CodeValueDetails
    {
        public string code { get; set; }
        public short value { get; set; }

    }
    #endregion
}
