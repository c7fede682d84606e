using LansaVo.Datatier.Maindefs;

namespace LansaVo.Datatier.Messages {

    public class GetQualityOrderResponse : GetXxxResponse {

        public QualityOrder qualityOrder;

        public override object GetValue() { return qualityOrder; }
    }
}
