/*
 * Declares secure storage of string-keyed typed objects, with optional expiration on insert.
 */
using System;
using System.Threading.Tasks;

namespace LansaVo.Interfaces;

/// <summary>
/// An interface to support secure storage access.
/// </summary>
public interface ICrossStorageSecure
{
    Task Flush();
    Task<T> GetObject<T>(string key, Func<T> defaultValue);
    /// <summary>
    /// Besides the key and default that GetObject takes, this also receives an older key and an app
    /// version string.
    /// </summary>
    Task<T> GetObjectAndMigrate<T>(string key, string oldKey, string migratedAppVersion, Func<T> defaultValue);
    Task InsertObject<T>(string key, T value, DateTimeOffset? absoluteExpiration = null);
    Task InvalidateObject<T>(string key);
    Task Vacuum();
}
