/*
 * Holds AccrualCode rows in an ObservableCollection, created empty by the constructor so it starts
 * non-null.
 */
using System.Collections.ObjectModel;

namespace SelteDex
{
    public class AccrualSummaryModel
    {
        public ObservableCollection<AccrualCode> AccrualItems { get; set; }

        public AccrualSummaryModel()
        {
            AccrualItems = new ObservableCollection<AccrualCode>();
        }
    }
}
