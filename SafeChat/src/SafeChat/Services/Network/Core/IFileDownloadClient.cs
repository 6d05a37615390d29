/*
 * Declares file download and upload between URLs and local paths; both return void, so callers
 * cannot await them.
 */
namespace SafeChat.Services.Network.Core
{
    public interface IFileDownloadClient
    {
        void DownloadFileAsync(string fromURL, string toPath);
        void UploadFileasync(string fromPath, string toURL,IUserSettingsService userSettingsService);
    }
}
