/*
 * Carries the part status list, which GetValue exposes as the response's generic value.
 */
using LansaVo.Datatier.Maindefs;
using System.Collections.Generic;

namespace LansaVo.Datatier.Messages
{
    public class GetQualityPartStatusesForMobileResponse : GetEntitiesResponse {

        public List<QualityPartStatus> qualityPartStatuses = new();

        public override object GetValue() { return qualityPartStatuses; }
    }
}
