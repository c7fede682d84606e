/*
 * Reply carrying the alternate parts for a work order, starting as an empty list.
 */
using LansaVo.Datatier.Maindefs;
using System.Collections.Generic;

namespace LansaVo.Datatier.Messages
{
    public class GetAlternatePartsForWorkOrderResponse : Response {

        public List<AlternatePart> alternateParts = new();
    }
}
