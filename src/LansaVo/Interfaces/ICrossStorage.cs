/*
 * Declares a storage contract that pairs a local-machine store and a secure store with name-keyed
 * byte-array files, logging, key listing and maintenance calls.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LansaVo.Interfaces;

public interface ICrossStorage
{
    ICrossStorageLocalMachine LocalMachine { get; set; }
    ICrossStorageSecure Secure { get; set; }
    Task DeleteFile(string name);
    Task<bool> FileExists(string name);
    Task Flush();
    Task<byte[]> LoadFile(string name);
    Task Log(string message);
    /// <summary>
    /// Only rename reports success through a bool result, while DeleteFile and SaveFile return
    /// plain tasks.
    /// </summary>
    Task<bool> RenameFile(string currentName, string newName);
    Task SaveFile(string name, byte[] buffer);
    void Shutdown();
    Task Sync();
    Task Vacuum();
    Task<List<string>> GetAllKeys();
}
