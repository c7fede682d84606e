/*
 * Base for list replies, exposing their payload untyped through GetValue.
 */
namespace LansaVo.Datatier.Messages {

    public abstract class GetEntitiesResponse : Response {

        protected GetEntitiesResponse() {
        }

        public abstract object GetValue();
    }
}
