/*
 * FormRequestFile names a form field and a file by name and path; FormRequest adds nothing to
 * Request.
 */
namespace LansaVo.Datatier.Messages
{
    public class FormRequestFile
    {
        public string FieldName;
        public string FileName = "";
        public string FilePath;
    }

    public class FormRequest : Request { }
}
