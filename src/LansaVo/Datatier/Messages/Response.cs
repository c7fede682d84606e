/*
 * Base for every reply: ok, code and message carry the status, ok starting true; Request links
 * back to the message that produced it.
 */
namespace LansaVo.Datatier.Messages {

    public abstract class Response {

        protected Response() {
        }

        public string responseID = "";
        public bool ok = true;
        public ushort code;
        public string message = "";

        [JsonRequestIgnore]
        public bool IsQueued;
        [JsonRequestIgnore]
        public bool IsNetworkError;
        [JsonRequestIgnore]
        public Request? Request;
    }
}
