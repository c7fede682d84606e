/*
 * Reply listing a site user's quality orders, starting as an empty list.
 */
using LansaVo.Datatier.Maindefs;
using System.Collections.Generic;

namespace LansaVo.Datatier.Messages {
    public class GetQualityOrdersForSiteUserResponse : Response {

        public List<QualityOrder> qualityOrders = new();
    }
}
