/*
 * Asks the server to use an alternate part on a quality order, with a reason ID and free-text
 * reason; the constructor sets the command and the response type to expect.
 */
namespace LansaVo.Datatier.Messages
{
    public class UseAlternatePartForQualityOrderRequest : Request {

        /// <summary>
        /// This literal equals Maindefs.NullID, so an unset ID reads as no ID to isIDNull.
        /// </summary>
        public string qualityOrder_id = "99999999-9999-9999-9999-999999999999";
        public string alternatePart_id = "99999999-9999-9999-9999-999999999999";
        public string qualityAlternatePartReason_id = "99999999-9999-9999-9999-999999999999";
        public string reason = "";
        public string siteUser_id = "99999999-9999-9999-9999-999999999999";

        public UseAlternatePartForQualityOrderRequest() {

            Command = Datatier.Command.useAlternatePartForQualityOrder;
            ResponseType = typeof(UseAlternatePartForQualityOrderResponse);
        }
    }
}
