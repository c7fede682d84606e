/*
 * Declares a store for downloaded URL bytes and string-keyed typed objects, with optional absolute
 * expiration.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace LansaVo.Interfaces;

/// <summary>
/// An interface to support Local Machine access.
/// </summary>
public interface ICrossStorageLocalMachine
{
    Task<byte[]> DownloadUrl(string url, bool alwaysFetch = false, DateTimeOffset? absoluteExpiration = null);
    /// <summary>
    /// The default comes as a Func delegate rather than as a ready value.
    /// </summary>
    Task<T> GetObject<T>(string key, Func<T> defaultValue);
    Task InsertObject<T>(string key, T value, DateTimeOffset? absoluteExpiration = null);
    Task InvalidateObject<T>(string key);
    Task Flush();
    Task Vacuum();
}
