/*
 * Carries the updated quality order, which GetValue also returns.
 */
using LansaVo.Datatier.Maindefs;

namespace LansaVo.Datatier.Messages {

    public class UpdateQualityOrderResponse : UpdateEntityResponse {

        public QualityOrder qualityOrder;

        public override object GetValue() { return qualityOrder; }
    }
}
