/*
 * Gets SAS URLs for document blobs through the shared SELNERIOHttpClient. Each method sends an
 * encrypted request, passing cryptoService and deviceInfoService to the client. It then decrypts
 * the string reply with cryptoService.decryptPayload and deserializes the JSON into a
 * FileSASUriDTO. The read call carries the version id in the query string, and the upload call
 * sends a JSON body. One instance is shared through Current.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SOLROTIA.Core.IoC;
using SafeChat.Services.Network.Core;

namespace SafeChat.Services.Network.Service
{
    public class DocumentApiService
    {
        private static DocumentApiService _current;
        public static DocumentApiService Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new DocumentApiService();
                }
                return _current;
            }
        }

        /// <summary>
        /// A read SAS URL for the blob of a document version.
        /// </summary>
        public async Task<FileSASUriDTO> GetFileReadSASUriAsync(IAuthenticationService authService, ICryptoService cryptoService, IUserSettingsService userSettingsService, IDeviceInfoService deviceInfoService, string docVersionId, string errorSummary)
        {
            var client = DependencyManager.Resolve<SELNERIOHttpClient>();
            // A null docVersionId is sent as an empty value ("docVersionId="), because
            // Uri.EscapeDataString throws on null.
            var reply = await client.EncryptedGetAsync<string>("Document/ReadSasUri?docVersionId=" + Uri.EscapeDataString(docVersionId ?? ""), cryptoService, deviceInfoService, errorSummary);
            return JsonConvert.DeserializeObject<FileSASUriDTO>(cryptoService.decryptPayload(reply));
        }

        /// <summary>
        /// Creates a document version in a case and returns a write SAS URL for its blob with the
        /// AES key and IV to encrypt it with.
        /// </summary>
        public async Task<FileSASUriDTO> GetFileUploadSasUri(IAuthenticationService authService, ICryptoService cryptoService, IUserSettingsService userSettingsService, IDeviceInfoService deviceInfoService,
            string documentName, string matterId, string errorSummary, string documentFileName)
        {
            // These property names become the JSON field names the server receives, so renaming
            // them changes the request.
            var payload = JsonConvert.SerializeObject(new
            {
                DocumentName = documentName,
                MatterId = matterId,
                DocumentFileName = documentFileName
            });
            var client = DependencyManager.Resolve<SELNERIOHttpClient>();
            // Unlike Device/Register, this call passes the device info service, and it uses
            // PostMetaData in place of RegisterMetaData.
            var reply = await client.EncryptedPostAsync<string>("Document/UploadSasUri", cryptoService, deviceInfoService, payload, new PostMetaData(), errorSummary);
            return JsonConvert.DeserializeObject<FileSASUriDTO>(cryptoService.decryptPayload(reply));
        }
    }
}
