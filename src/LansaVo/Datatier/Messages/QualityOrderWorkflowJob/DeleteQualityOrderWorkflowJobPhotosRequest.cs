/*
 * Asks to delete photos from one workflow job by listing their file ids. photoFile_ids has no
 * initializer, so it stays null unless the caller assigns a list.
 */
using System.Collections.Generic;

namespace LansaVo.Datatier.Messages
{
    public class DeleteQualityOrderWorkflowJobPhotosRequest : Request
    {
        public string qualityOrderWorkflowJob_id;
        public List<string> photoFile_ids;

        public DeleteQualityOrderWorkflowJobPhotosRequest()
        {
            Command = Datatier.Command.deleteQualityOrderWorkflowJobPhotos;
            ResponseType = typeof(DeleteQualityOrderWorkflowJobPhotosResponse);
        }
    }
}
