/*
 * Keeps RequestType items, each a code and description, in an ObservableCollection, which raises
 * change events as items are added or removed.
 */
using System.Collections.ObjectModel;

namespace SelteDex
{
    public class RequestTypeModel
    {
        public ObservableCollection<RequestType> RequestTypes { get; set; }

        public RequestTypeModel()
        {
            RequestTypes = new ObservableCollection<RequestType>();
        }
    }
    public class RequestType
    {
        public string code { get; set; }
        public string descrip { get; set; }
    }
}
