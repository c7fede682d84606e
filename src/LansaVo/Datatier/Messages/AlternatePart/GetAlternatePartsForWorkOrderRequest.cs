/*
 * Asks for the alternate parts of one work order at a site; the constructor sets the command and
 * the type the reply is read into.
 */
namespace LansaVo.Datatier.Messages
{
    public class GetAlternatePartsForWorkOrderRequest : Request {

        public string site_id = "99999999-9999-9999-9999-999999999999";
        public string workOrderNumber = "";

        public GetAlternatePartsForWorkOrderRequest() {

            Command = Datatier.Command.getAlternatePartsForWorkOrder;
            ResponseType = typeof(GetAlternatePartsForWorkOrderResponse);
        }
    }
}
