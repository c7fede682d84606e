/*
 * Base for update requests that carry changed fields, starting as an empty list, for the entity
 * whose id each subclass stores through SetID.
 */
using LansaVo.Datatier.Maindefs;
using System.Collections.Generic;

namespace LansaVo.Datatier.Messages {

    public abstract class UpdateEntityRequest : Request {

        public List<UpdateFieldData> fields = new();

        protected UpdateEntityRequest() {
        }

        public abstract void SetID(string id);
    }
}
