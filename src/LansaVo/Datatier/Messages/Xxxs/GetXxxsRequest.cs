using System.Collections.Generic;

namespace LansaVo.Datatier.Messages {

    public abstract class GetXxxsRequest : Request {

        protected GetXxxsRequest() {
        }

        public List<string> site_ids = new();
    }
}
