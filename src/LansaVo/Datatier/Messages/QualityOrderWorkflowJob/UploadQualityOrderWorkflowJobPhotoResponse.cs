/*
 * An empty reply to a workflow job photo upload.
 */
namespace LansaVo.Datatier.Messages
{
    public class UploadQualityOrderWorkflowJobPhotoResponse : Response
    {
    }
}
