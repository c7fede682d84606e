/*
 * Base for single-entity requests; each subclass stores the id given to SetID in its own field.
 */
namespace LansaVo.Datatier.Messages {

    public abstract class GetEntityRequest : Request {

        protected GetEntityRequest() {
        }

        public abstract void SetID(string id);
    }
}
