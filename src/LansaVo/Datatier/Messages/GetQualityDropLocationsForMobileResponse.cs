/*
 * Reply listing drop locations. GetValue returns this same list instance rather than a copy.
 */
using LansaVo.Datatier.Maindefs;
using System.Collections.Generic;

namespace LansaVo.Datatier.Messages
{
    public class GetQualityDropLocationsForMobileResponse : GetEntitiesResponse {

        public List<QualityDropLocation> qualityDropLocations = new();

        public override object GetValue() { return qualityDropLocations; }
    }
}
