/*
 * Carries the runner product references in a list that starts empty.
 */
using LansaVo.Datatier.Maindefs;
using System.Collections.Generic;

namespace LansaVo.Datatier.Messages
{
    public class GetRunnerProductReferencesResponse : Response {

        public List<RunnerProductReference> references = new();
    }
}
