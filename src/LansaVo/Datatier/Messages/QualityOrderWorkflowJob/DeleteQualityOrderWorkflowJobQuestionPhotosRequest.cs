/*
 * Asks to delete photos attached to one workflow job question by listing their file ids.
 * photoFile_ids has no initializer, so it stays null unless the caller assigns a list.
 */
using System.Collections.Generic;

namespace LansaVo.Datatier.Messages
{
    public class DeleteQualityOrderWorkflowJobQuestionPhotosRequest : Request
    {
        public string qualityOrderWorkflowJobQuestion_id;
        public List<string> photoFile_ids;

        public DeleteQualityOrderWorkflowJobQuestionPhotosRequest()
        {
            Command = Datatier.Command.deleteQualityOrderWorkflowJobQuestionPhotos;
            ResponseType = typeof(DeleteQualityOrderWorkflowJobQuestionPhotosResponse);
        }
    }
}
