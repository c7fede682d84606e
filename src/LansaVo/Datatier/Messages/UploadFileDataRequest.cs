/*
 * Form request uploading data for a file ID; the file itself is tagged JsonRequestIgnore.
 */
namespace LansaVo.Datatier.Messages
{
    public class UploadFileDataRequest : FormRequest {

        public string file_id;
        [JsonRequestIgnore]
        public FormRequestFile fileData;

        public UploadFileDataRequest() {

            Command = Datatier.Command.uploadFileData;
            ResponseType = typeof(UploadFileDataResponse);
        }
    }
}
