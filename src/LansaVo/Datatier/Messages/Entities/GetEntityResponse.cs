/*
 * Base for single-entity replies, exposing the entity untyped through GetValue.
 */
namespace LansaVo.Datatier.Messages {

    public abstract class GetEntityResponse : Response {

        protected GetEntityResponse() {
        }

        public abstract object GetValue();
    }
}
