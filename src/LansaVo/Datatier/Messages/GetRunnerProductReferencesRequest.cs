/*
 * Requests runner product references, binding the command and its response type in the
 * constructor.
 */
namespace LansaVo.Datatier.Messages
{
    public class GetRunnerProductReferencesRequest : Request {

        public GetRunnerProductReferencesRequest() {

            Command = Datatier.Command.getRunnerProductReferences;
            ResponseType = typeof(GetRunnerProductReferencesResponse);
        }
    }
}
