/*
 * An empty reply to a file data upload.
 */
namespace LansaVo.Datatier.Messages
{
    public class UploadFileDataResponse : Response
    {
    }
}
