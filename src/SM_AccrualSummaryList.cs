/*
 * AccrualSummaryList holds the accrual balances result as one string; AccrualBalances and
 * AccrualCode give the typed shape, one row per type with available, taken, remaining and
 * carryover amounts.
 */
namespace SelteDex
{
    #region AccrualSummaryList
    public class AccrualBalances
    {
        public List<AccrualCode> codes { get; set; }
    }

    public class AccrualCode
    {
        public string type { get; set; }
        public decimal available { get; set; }
        public decimal taken { get; set; }
        public decimal remaining { get; set; }
        public decimal carryover { get; set; }
    }

    public class AccrualSummaryList
    {
        public String getaccrualbalancesResult { get; set; }
    }
    #endregion
}
