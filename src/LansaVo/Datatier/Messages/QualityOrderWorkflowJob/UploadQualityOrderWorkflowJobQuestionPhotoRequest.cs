/*
 * Form request uploading one photo for a workflow job question; the file is tagged
 * JsonRequestIgnore, while the question ID is not.
 */
namespace LansaVo.Datatier.Messages
{
    public class UploadQualityOrderWorkflowJobQuestionPhotoRequest : FormRequest
    {
        public string qualityOrderWorkflowJobQuestion_id;
        [JsonRequestIgnore]
        public FormRequestFile qualityOrderWorkflowJobQuestionPhotoData;

        public UploadQualityOrderWorkflowJobQuestionPhotoRequest()
        {
            Command = Datatier.Command.uploadQualityOrderWorkflowJobQuestionPhoto;
            ResponseType = typeof(UploadQualityOrderWorkflowJobQuestionPhotoResponse);
        }
    }
}
