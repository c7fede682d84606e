using LansaVo.Datatier.Maindefs;
using System.Collections.Generic;

namespace LansaVo.Datatier.Messages
{
    public class GetQualityDropLocationsForMobileResponse : GetXxxsResponse {

        public List<QualityDropLocation> qualityDropLocations = new();

        public override object GetValue() { return qualityDropLocations; }
    }
}
