/*
 * Base for update replies, exposing the result untyped through GetValue.
 */
namespace LansaVo.Datatier.Messages {

    public abstract class UpdateEntityResponse : Response {

        protected UpdateEntityResponse() {

        }

        public abstract object GetValue();
    }
}
