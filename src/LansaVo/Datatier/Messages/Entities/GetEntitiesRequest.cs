/*
 * Base for list requests scoped to sites; site_ids starts empty, not null.
 */
using System.Collections.Generic;

namespace LansaVo.Datatier.Messages {

    public abstract class GetEntitiesRequest : Request {

        protected GetEntitiesRequest() {
        }

        public List<string> site_ids = new();
    }
}
