using LansaVo.Datatier.Maindefs;
using System.Collections.Generic;

namespace LansaVo.Datatier.Messages {

    public abstract class UpdateXxxRequest : Request {

        public List<UpdateFieldData> fields = new();

        protected UpdateXxxRequest() {
        }

        public abstract void SetID(string id);
    }
}
