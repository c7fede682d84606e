/*
 * An empty reply to a question photo upload.
 */
namespace LansaVo.Datatier.Messages
{
    public class UploadQualityOrderWorkflowJobQuestionPhotoResponse : Response
    {
    }
}
