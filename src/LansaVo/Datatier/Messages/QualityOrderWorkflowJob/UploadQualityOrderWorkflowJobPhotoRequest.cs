/*
 * Form request uploading one photo for a workflow job; the file is tagged JsonRequestIgnore,
 * unlike the job ID.
 */
namespace LansaVo.Datatier.Messages
{
    public class UploadQualityOrderWorkflowJobPhotoRequest : FormRequest
    {
        public string qualityOrderWorkflowJob_id;
        [JsonRequestIgnore]
        public FormRequestFile qualityOrderWorkflowJobPhotoData;

        public UploadQualityOrderWorkflowJobPhotoRequest()
        {
            Command = Datatier.Command.uploadQualityOrderWorkflowJobPhoto;
            ResponseType = typeof(UploadQualityOrderWorkflowJobPhotoResponse);
        }
    }
}
