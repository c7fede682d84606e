/*
 * Reply listing alternate-part reasons. GetValue returns this same list instance, so generic code
 * that changes it changes the typed field too.
 */
using LansaVo.Datatier.Maindefs;
using System.Collections.Generic;

namespace LansaVo.Datatier.Messages
{
    public class GetQualityAlternatePartReasonsForMobileResponse : GetEntitiesResponse {

        public List<QualityAlternatePartReason> qualityAlternatePartReasons = new();

        public override object GetValue() { return qualityAlternatePartReasons; }
    }
}
