/*
 * Routes entity reads and updates to handlers registered per entity type; each handler calls the
 * API and may keep a cache. RegisterHandler files a handler into one of three static dictionaries
 * according to its class name. The static GetEntity, GetEntities and UpdateEntity methods then
 * look up the handler for TType and pass it a private params object, which that handler casts
 * back. The Sync variants never call the API and only read what an earlier async call cached.
 * Registered handlers, and the caches inside them, live in static fields for as long as the
 * process runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LansaVo.Datatier.Maindefs;
using LansaVo.Datatier.Messages;

namespace LansaVo
{
    public class Entities
    {
        /// <summary>
        /// Keyed by entity type, so each type has at most one handler of each kind.
        /// </summary>
        static Dictionary<Type, Handler> GetEntityHandlers = new Dictionary<Type, Handler>();
        static Dictionary<Type, Handler> GetEntitiesHandlers = new Dictionary<Type, Handler>();
        static Dictionary<Type, Handler> UpdateEntityHandlers = new Dictionary<Type, Handler>();

        public static void RegisterHandler(Handler handler)
        {
            // The runtime name of a generic class carries an arity suffix, such as
            // "GetEntityHandler`3", which is why Contains is used rather than equality. A handler
            // whose name matches none of the three is ignored. Registering a second handler for
            // the same type replaces the first.
            string name = handler.GetType().Name;


            if (name.Contains("GetEntityHandler"))
            {
                GetEntityHandlers[handler.Type] = handler;
                return;
            }

            if (name.Contains("GetEntitiesHandler"))
            {
                GetEntitiesHandlers[handler.Type] = handler;
                return;
            }

            if (name.Contains("UpdateEntityHandler"))
            {
                UpdateEntityHandlers[handler.Type] = handler;
                return;
            }
        }

        /// <summary>
        /// With no registered handler this returns a new, empty TType, whereas GetEntitySync
        /// returns null in the same case.
        /// </summary>
        public static async Task<TType> GetEntity<TType>(string id, bool useCache = false) where TType : class, new()
        {
            Type type = typeof(TType);
            if (!GetEntityHandlers.ContainsKey(type))
            {
                return new TType();
            }

            GetEntityParams par = new GetEntityParams()
            {
                Id = id,
                UseCache = useCache
            };

            return (TType)await GetEntityHandlers[type].Async(par);
        }

        /// <summary>
        /// Never reaches the API. Returns only what an earlier GetEntity call stored for this id,
        /// or null.
        /// </summary>
        public static TType GetEntitySync<TType>(string id) where TType : class, new()
        {
            Type type = typeof(TType);
            if (!GetEntityHandlers.ContainsKey(type))
            {
                return null;
            }

            GetEntityParams par = new GetEntityParams()
            {
                Id = id
            };

            return (TType)GetEntityHandlers[type].Sync(par);
        }

        /// <summary>
        /// UseCache defaults to true here but to false in GetEntity.
        /// </summary>
        public static async Task<List<TType>> GetEntities<TType>(List<string> siteIDs, bool useCache = true) where TType : class, new()
        {
            Type type = typeof(TType);
            if (!GetEntitiesHandlers.ContainsKey(type))
            {
                return new List<TType>();
            }

            GetEntitiesParams par = new GetEntitiesParams()
            {
                SiteIDs = siteIDs,
                UseCache = useCache
            };

            return (List<TType>)await GetEntitiesHandlers[type].Async(par);
        }



        /// <summary>
        /// Returns the handler's whole cache across every site fetched so far. Sync ignores the
        /// empty params object.
        /// </summary>
        public static List<TType> GetEntitiesSync<TType>() where TType : class, new()
        {
            Type type = typeof(TType);
            if (!GetEntitiesHandlers.ContainsKey(type))
            {
                return new List<TType>();
            }

            GetEntitiesParams par = new GetEntitiesParams();

            return (List<TType>)GetEntitiesHandlers[type].Sync(par);
        }


        public static async Task<TType> UpdateEntity<TType>(string id, List<UpdateFieldData> fields) where TType : class, new()
        {
            Type type = typeof(TType);
            if (!UpdateEntityHandlers.ContainsKey(type))
            {
                return new TType();
            }

            UpdateEntityParams par = new UpdateEntityParams()
            {
                Id = id,
                Fields = fields
            };

            return (TType)await UpdateEntityHandlers[type].Async(par);
        }

        /// <summary>
        /// The array is copied into a list, and the call then behaves like the list overload.
        /// </summary>
        public static async Task<TType> UpdateEntity<TType>(string id, params UpdateFieldData[] fields) where TType : class, new()
        {
            Type type = typeof(TType);
            if (!UpdateEntityHandlers.ContainsKey(type))
            {
                return new TType();
            }

            UpdateEntityParams par = new UpdateEntityParams()
            {
                Id = id,
                Fields = new List<UpdateFieldData>(fields)
            };

            return (TType)await UpdateEntityHandlers[type].Async(par);
        }

        public abstract class Handler
        {
            /// <summary>
            /// Each handler's constructor sets this to the entity type it serves; RegisterHandler
            /// uses it as the dictionary key.
            /// </summary>
            public Type Type;

            public abstract Task<object> Async(object value);
            public abstract object Sync(object value);
        }

        class GetEntityParams
        {
            public string Id;
            public bool UseCache;
        }

        class GetEntitiesParams
        {
            public List<string> SiteIDs = new List<string>();
            public bool UseCache;
        }

        public class GetEntityHandler<TRequest, TResponse, TType>
            : Handler
            where TRequest : GetEntityRequest, new()
            where TResponse : GetEntityResponse, new()
            where TType : class, new()
        {
            Dictionary<string, TType> _cache = new Dictionary<string, TType>();

            public GetEntityHandler()
            {
                Type = typeof(TType);
            }

            /// <summary>
            /// A cache hit is used only when UseCache is set, but every successful fetch is stored.
            /// A call with UseCache false therefore still refreshes the entry for later cached or
            /// sync reads. A response with ok false throws with the server's message and leaves the
            /// cache untouched.
            /// </summary>
            public override async Task<object> Async(object value)
            {
                GetEntityParams p = (GetEntityParams)value;
                if (p.UseCache && _cache.ContainsKey(p.Id))
                {
                    return _cache[p.Id];
                }

                TResponse resp = await Api.GetEntity<TRequest, TResponse>(p.Id);
                if (!resp.ok) throw new Exception(resp.message);

                TType val = (TType)resp.GetValue();
                _cache[p.Id] = val;
                return val;
            }

            public override object Sync(object value)
            {
                GetEntityParams p = (GetEntityParams)value;
                return _cache.ContainsKey(p.Id) ? _cache[p.Id] : null;
            }
        }

        public class GetEntitiesHandler<TRequest, TResponse, TType>
            : Handler
            where TRequest : GetEntitiesRequest, new()
            where TResponse : GetEntitiesResponse, new()
            where TType : class, new()
        {
            /// <summary>
            /// One list holds the records of all sites together. _cachedSiteIDs records which sites
            /// have been fetched, and _getIDFunc gives the key used to replace duplicates.
            /// </summary>
            List<TType> _cache = new List<TType>();
            List<string> _cachedSiteIDs = new List<string>();

            Func<TType, string> _getIDFunc;

            public GetEntitiesHandler(Func<TType, string> getIDFunc)
            {
                Type = typeof(TType);

                _getIDFunc = getIDFunc;
            }

            public override async Task<object> Async(object value)
            {
                GetEntitiesParams p = (GetEntitiesParams)value;
                // An empty SiteIDs list satisfies All, so with UseCache set it returns the cache
                // without any API call.
                if (p.UseCache && HasAllSiteIDs(p.SiteIDs))
                {
                    //
                    //  If we have all the SiteIDs already requested before, just return the cache... super fast.
                    return _cache;
                }

                TResponse response = await Api.GetEntities<TRequest, TResponse>(p.SiteIDs);
                if (!response.ok) throw new Exception(response.message);

                List<TType> val = (List<TType>)response.GetValue();

                // 
                //  Fetched records replace the cached ones with the same IDs.
                // 
                foreach ( TType v in val )
                {
                    // Worked example: with A(1) and B(2) cached, a fetch returning B'(2) and C(3)
                    // leaves A, B' and C. Records missing from the response are kept, not pruned.
                    _cache.RemoveAll((item) => _getIDFunc(item) == _getIDFunc(v));
                    _cache.Add(v);
                }

                // Site ids are recorded without duplicates, so HasAllSiteIDs can later skip the
                // fetch for any subset of them.
                foreach (string id in p.SiteIDs)
                {
                    if (!_cachedSiteIDs.Contains(id))
                    {
                        _cachedSiteIDs.Add(id);
                    }
                }
                // The live cache list is returned, not a copy, so callers see it change on later
                // fetches.
                return _cache;
            }

            bool HasAllSiteIDs(List<string> siteIDs)
            {
                return siteIDs.All((siteID) => _cachedSiteIDs.Contains(siteID));
            }

            public override object Sync(object value)
            {
                return _cache;
            }
        }


        class UpdateEntityParams
        {
            public string Id;
            public List<UpdateFieldData> Fields;
        }

        public class UpdateEntityHandler<TRequest, TResponse, TType>
            : Handler
            where TRequest : UpdateEntityRequest, new()
            where TResponse : UpdateEntityResponse, new()
            where TType : class, new()
        {
            public UpdateEntityHandler()
            {
                Type = typeof(TType);
            }

            /// <summary>
            /// No cache is read or written here. The result is the entity carried in the response.
            /// </summary>
            public override async Task<object> Async(object value)
            {
                UpdateEntityParams p = (UpdateEntityParams)value;
                TResponse response = await Api.UpdateEntity<TRequest, TResponse>(p.Id, p.Fields);
                if (!response.ok) throw new Exception(response.message);
                return (TType)response.GetValue();
            }

            /// <summary>
            /// Updates have no synchronous form, so calling Sync always throws.
            /// </summary>
            public override object Sync(object value)
            {
                throw new Exception("No Sync method for UpdateEntity");
            }
        }
    }
}
