/*
 * Reply to a cancel request; it adds nothing to Response's status fields.
 */
namespace LansaVo.Datatier.Messages
{
    public class CancelQualityOrderWorkflowJobResponse : Response
    {
    }
}
