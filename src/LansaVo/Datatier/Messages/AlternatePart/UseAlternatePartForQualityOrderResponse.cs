/*
 * Carries a quality order in the reply to the alternate part request.
 */
using LansaVo.Datatier.Maindefs;

namespace LansaVo.Datatier.Messages
{
    public class UseAlternatePartForQualityOrderResponse : Response {

        public QualityOrder qualityOrder;
    }
}
