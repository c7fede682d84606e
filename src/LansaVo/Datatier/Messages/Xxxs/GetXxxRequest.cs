namespace LansaVo.Datatier.Messages {

    public abstract class GetXxxRequest : Request {

        protected GetXxxRequest() {
        }

        public abstract void SetID(string id);
    }
}
