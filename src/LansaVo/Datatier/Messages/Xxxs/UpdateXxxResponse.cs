namespace LansaVo.Datatier.Messages {

    public abstract class UpdateXxxResponse : Response {

        protected UpdateXxxResponse() {

        }

        public abstract object GetValue();
    }
}
