namespace LansaVo.Datatier.Messages {

    public abstract class GetXxxsResponse : Response {

        protected GetXxxsResponse() {
        }

        public abstract object GetValue();
    }
}
