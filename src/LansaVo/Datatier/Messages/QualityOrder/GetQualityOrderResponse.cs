/*
 * Reply holding one quality order, null unless set, and returned untyped by GetValue.
 */
using LansaVo.Datatier.Maindefs;

namespace LansaVo.Datatier.Messages {

    public class GetQualityOrderResponse : GetEntityResponse {

        public QualityOrder qualityOrder;

        public override object GetValue() { return qualityOrder; }
    }
}
