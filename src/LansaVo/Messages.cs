using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LansaVo.Datatier.Maindefs;
using LansaVo.Datatier.Messages;

namespace LansaVo
{
    public class Xxx
    {
        static Dictionary<Type, Handler> GetXxxHandlers = new Dictionary<Type, Handler>();
        static Dictionary<Type, Handler> GetXxxsHandlers = new Dictionary<Type, Handler>();
        static Dictionary<Type, Handler> UpdateXxxHandlers = new Dictionary<Type, Handler>();

        public static void RegisterHandler(Handler handler)
        {
            string name = handler.GetType().Name;


            if (name.Contains("GetXxxHandler"))
            {
                GetXxxHandlers[handler.Type] = handler;
                return;
            }

            if (name.Contains("GetXxxsHandler"))
            {
                GetXxxsHandlers[handler.Type] = handler;
                return;
            }

            if (name.Contains("UpdateXxxHandler"))
            {
                UpdateXxxHandlers[handler.Type] = handler;
                return;
            }
        }

        public static async Task<TType> GetXxx<TType>(string id, bool useCache = false) where TType : class, new()
        {
            Type type = typeof(TType);
            if (!GetXxxHandlers.ContainsKey(type))
            {
                return new TType();
            }

            GetXxxParams par = new GetXxxParams()
            {
                Id = id,
                UseCache = useCache
            };

            object val = await GetXxxHandlers[type].Async(par);
            return (TType)val;
        }

        public static TType GetXxxSync<TType>(string id) where TType : class, new()
        {
            Type type = typeof(TType);
            if (!GetXxxHandlers.ContainsKey(type))
            {
                return null;
            }

            GetXxxParams par = new GetXxxParams()
            {
                Id = id
            };

            object val = GetXxxHandlers[type].Sync(par);
            return (TType)val;
        }

        public static async Task<List<TType>> GetXxxs<TType>(List<string> siteIDs, bool useCache = true) where TType : class, new()
        {
            Type type = typeof(TType);
            if (!GetXxxsHandlers.ContainsKey(type))
            {
                return new List<TType>();
            }

            GetXxxsParams par = new GetXxxsParams()
            {
                SiteIDs = siteIDs,
                UseCache = useCache
            };

            object val = await GetXxxsHandlers[type].Async(par);
            return (List<TType>)val;
        }



        public static List<TType> GetXxxsSync<TType>() where TType : class, new()
        {
            Type type = typeof(TType);
            if (!GetXxxsHandlers.ContainsKey(type))
            {
                return new List<TType>();
            }

            GetXxxsParams par = new GetXxxsParams();

            return (List<TType>)GetXxxsHandlers[type].Sync(par);
        }


        public static async Task<TType> UpdateXxx<TType>(string id, List<UpdateFieldData> fields) where TType : class, new()
        {
            Type type = typeof(TType);
            if (!UpdateXxxHandlers.ContainsKey(type))
            {
                return new TType();
            }

            UpdateXxxParams par = new UpdateXxxParams()
            {
                Id = id,
                Fields = fields
            };

            object val = await UpdateXxxHandlers[type].Async(par);
            return (TType)val;
        }

        public static async Task<TType> UpdateXxx<TType>(string id, params UpdateFieldData[] fields) where TType : class, new()
        {
            Type type = typeof(TType);
            if (!UpdateXxxHandlers.ContainsKey(type))
            {
                return new TType();
            }

            UpdateXxxParams par = new UpdateXxxParams()
            {
                Id = id,
                Fields = new List<UpdateFieldData>(fields)
            };

            object val = await UpdateXxxHandlers[type].Async(par);
            return (TType)val;
        }

        public abstract class Handler
        {
            public Type Type;

            public abstract Task<object> Async(object value);
            public abstract object Sync(object value);
        }

        class GetXxxParams
        {
            public string Id;
            public bool UseCache;
        }

        class GetXxxsParams
        {
            public List<string> SiteIDs = new List<string>();
            public bool UseCache;
        }

        public class GetXxxHandler<TRequest, TResponse, TType>
            : Handler
            where TRequest : GetXxxRequest, new()
            where TResponse : GetXxxResponse, new()
            where TType : class, new()
        {
            Dictionary<string, TType> _cache = new Dictionary<string, TType>();

            public GetXxxHandler()
            {
                Type = typeof(TType);
            }

            public override async Task<object> Async(object value)
            {
                GetXxxParams p = (GetXxxParams)value;
                if (p.UseCache && _cache.ContainsKey(p.Id))
                {
                    return _cache[p.Id];
                }

                TResponse resp = await Api.GetXxx<TRequest, TResponse>(p.Id);
                if (!resp.ok) throw new Exception(resp.message);

                TType val = (TType)resp.GetValue();
                _cache[p.Id] = val;
                return val;
            }

            public override object Sync(object value)
            {
                GetXxxParams p = (GetXxxParams)value;
                return _cache.ContainsKey(p.Id) ? (TType)_cache[p.Id] : null;
            }
        }

        public class GetXxxsHandler<TRequest, TResponse, TType>
            : Handler
            where TRequest : GetXxxsRequest, new()
            where TResponse : GetXxxsResponse, new()
            where TType : class, new()
        {
            List<TType> _cache = new List<TType>();
            List<string> _cachedSiteIDs = new List<string>();

            Func<TType, string> _getIDFunc;

            public GetXxxsHandler(Func<TType, string> getIDFunc)
            {
                Type = typeof(TType);

                _getIDFunc = getIDFunc;
            }

            public override async Task<object> Async(object value)
            {
                GetXxxsParams p = (GetXxxsParams)value;
                if (p.UseCache && HasAllSiteIDs(p.SiteIDs))
                {
                    //
                    //  If we have all the SiteIDs already requested before, just return the cache... super fast.
                    return _cache;
                }

                TResponse response = await Api.GetXxxs<TRequest, TResponse>(p.SiteIDs);
                if (!response.ok) throw new Exception(response.message);

                List<TType> val = (List<TType>)response.GetValue();

                // 
                //  Fetched records replace the cached ones with the same IDs.
                // 
                foreach ( TType v in val )
                {
                    _cache.RemoveAll((item) => _getIDFunc(item) == _getIDFunc(v));
                    _cache.Add(v);
                }

                foreach (string id in p.SiteIDs)
                {
                    if (!_cachedSiteIDs.Contains(id))
                    {
                        _cachedSiteIDs.Add(id);
                    }
                }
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


        class UpdateXxxParams
        {
            public string Id;
            public List<UpdateFieldData> Fields;
        }

        public class UpdateXxxHandler<TRequest, TResponse, TType>
            : Handler
            where TRequest : UpdateXxxRequest, new()
            where TResponse : UpdateXxxResponse, new()
            where TType : class, new()
        {
            public UpdateXxxHandler()
            {
                Type = typeof(TType);
            }

            public override async Task<object> Async(object value)
            {
                UpdateXxxParams p = (UpdateXxxParams)value;
                TResponse response = await Api.UpdateXxx<TRequest, TResponse>(p.Id, p.Fields);
                if (!response.ok) throw new Exception(response.message);
                return (TType)response.GetValue();
            }

            public override object Sync(object value)
            {
                throw new Exception("No Sync method for UpdateXxx");
            }
        }
    }
}
