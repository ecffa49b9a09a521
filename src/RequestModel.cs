using System.Collections.ObjectModel;

namespace SelteDex
{
    /// <summary>
    /// The rows of a request grid, and the row selected in it (bound two-way to the grid).
    /// </summary>
    public class RequestModel
    {
        public ObservableCollection<RequestItem> NewRequestItems { get; set; }
        public RequestItem RequestItemSelected { get; set; }

        public RequestModel()
        {
            NewRequestItems = new ObservableCollection<RequestItem>();
        }
    }

    /// <summary>
    /// One leave request row; RequestID 0 marks a request not yet sent.
    /// </summary>
    public class RequestItem
    {
        public long RequestID { get; set; }
        public long RequestUser { get; set; }
        public string RequestType { get; set; }
        public string RequestHours { get; set; }
        public DateTime RequestDate { get; set; }
        public DateTime RequestStarttime { get; set; }
        public DateTime RequestEndtime { get; set; }
        public string RequestComments { get; set; }
    }
}
