/*
 * Reads and writes byte files under the user's personal documents folder, resolving caller
 * sub-paths against it and creating missing folders before writing.
 */
using System;
using System.IO;
using SafeChat.Services;
using Environment = System.Environment;

namespace SafeChat.Droid.Services
{
    public class FileIOService : IFileIOService
    {
        private string DocumentFolder => Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        public string DraftFileSubPath => "drafts/";

        public FileIOService()
        {
            // The sub-path ends in a slash, so the FileInfo's Directory is the drafts folder
            // itself, which Create makes if absent.
            var draftPath = Path.Combine(DocumentFolder, DraftFileSubPath);
            var fi = new FileInfo(draftPath);
            fi.Directory.Create();
        }

        public string GetFileUriInDocPath(string fileSubPath)
        {
            return Path.Combine(DocumentFolder, fileSubPath);
        }

        public string SaveFileToDocPath(string fileSubPath, byte[] data)
        {
            var path = Path.Combine(DocumentFolder, fileSubPath);
            var fi = new FileInfo(path);
            // Creating parent folders first lets nested sub-paths be written; any existing file is
            // overwritten.
            fi.Directory.Create();
            File.WriteAllBytes(fi.FullName, data);
            return path;
        }

        public byte[] GetFileInDocPath(string path)
        {
            // The path is used as given, not combined with the documents folder, so pass a full
            // path such as SaveFileToDocPath returns.
            return File.ReadAllBytes(path);
        }

        public Stream GetFileStream(string filePath)
        {
            // FileMode.Create truncates an existing file; the caller must dispose this exclusive
            // asynchronous stream.
            return new FileStream(
                filePath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true);
        }
    }
}
