/*
 * Base of every outgoing message. Each instance gets a fresh GUID string as requestID, and setting
 * Command also fills the public command string, so subclasses set Command once in their
 * constructor. The fields marked JsonRequestIgnore hold local state: the reply type and queueing
 * data.
 */
using System;

namespace LansaVo.Datatier.Messages {

    public abstract class Request {

        protected Request() {

            requestID = Guid.NewGuid().ToString();
        }


        public string requestID;
        public string command;
        private Command _command;
        public Command Command {
            get {
                return _command;
            }
            protected set {
                _command = value;
                // Enum.GetName gives the member's name, so Command.getQualityOrder becomes
                // "getQualityOrder"; it returns null for a value with no named member.
                command = Enum.GetName(typeof(Command), value);
            }
        }

        public string sessionToken = "";

        [JsonRequestIgnore]
        public Type? ResponseType;
        [JsonRequestIgnore]
        public bool IsQueued;
        [JsonRequestIgnore]
        public long QueuedTimestamp;
    }
}
