/*
 * NewMessage is a message from a user id to a recipient given as text. NewRequests groups
 * RequestDetails items, each with a request id and user id, then type, hours, date, start and end
 * times and comments, all as text.
 */
using System.Collections.Generic;

namespace SelteDex
{
    #region NewMessage
    public class NewMessage
    {
        public long User { get; set; }
        public string To { get; set; }
        public string Message { get; set; }
    }
    #endregion

    #region NewRequests
    public class NewRequests
    {
        public List<RequestDetails> Items { get; set; }
    }

    public class RequestDetails
    {
        public long ReqId { get; set; }
        public long User { get; set; }
        public string Type { get; set; }
        public string Hours { get; set; }
        public string Date { get; set; }
        public string Starttime { get; set; }
        public string Endtime { get; set; }
        public string Comments { get; set; }
    }
    #endregion

}
