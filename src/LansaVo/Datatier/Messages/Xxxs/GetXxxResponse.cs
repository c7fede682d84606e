namespace LansaVo.Datatier.Messages {

    public abstract class GetXxxResponse : Response {

        protected GetXxxResponse() {
        }

        public abstract object GetValue();
    }
}
