/*
 * Caches reference lists fetched from the API, keyed by element type. LoadList sends a request,
 * checks the response and replaces the stored items for that type. GetList and GetItem read the
 * items back as fresh lists cast to the requested type, so reads must use the same type that
 * LoadList stored under.
 */
using RefRequest = LansaVo.Datatier.Messages.Request;
using RefResponse = LansaVo.Datatier.Messages.Response;
namespace LansaVo
{
    public class References
    {
        private static readonly Dictionary<Type, List<Datatier.Maindefs.Reference>> ReferencesDict = new();

        public static List<T> GetList<T>()
        {
            Type key = typeof(T);
            // A type that was never loaded gives an empty list rather than null, so GetItem then
            // returns null.
            return !ReferencesDict.ContainsKey(key)
                ? new()
                : [.. ReferencesDict[key].Cast<T>()];
        }

        public static void Clear() => ReferencesDict.Clear();

        public static T GetItem<T>(Predicate<T> findFunc) where T : Datatier.Maindefs.Reference => GetList<T>()?.Find(findFunc);

        public static async Task LoadList<TReq, TRes, TType>(Func<TRes, List<TType>> getReferencesFromResponseFunc, Action<TReq> requestConfigurer = null) where TReq : RefRequest, new() where TRes : RefResponse, new() where TType : Datatier.Maindefs.Reference
        {
            Type keyType = typeof(TType);

            TReq req = new();
            requestConfigurer?.Invoke(req);

            TRes response = await Api.GetReferences<TReq, TRes>(req);

            // On failure the existing cached list for the type is left as it was.
            if (!response.ok)
                throw new Exception("Failed to load " + typeof(TType).Name + "s: " + response.message);

            ReferencesDict[keyType] = [.. getReferencesFromResponseFunc(response).Cast<Datatier.Maindefs.Reference>()];
        }
    }
}
