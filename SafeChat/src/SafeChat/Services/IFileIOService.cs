/*
 * Writes byte buffers under a documents subpath, resolves subpaths to URIs, and opens file
 * streams.
 */
using System.IO;

namespace SafeChat.Services
{
    public interface IFileIOService
    {
        string SaveFileToDocPath(string fileSubPath, byte[] buffer);
        string GetFileUriInDocPath(string fileSubPath);
        Stream GetFileStream(string filePath);
    }
}
