// Stands in for the firm's Azure Blob storage account: starts Azurite (npm, stubs/node_modules) on 127.0.0.1:10000
// unless one already listens there, makes a container per tenant, uploads the seed documents encrypted under
// their own AES key and IV (as MessageSender uploads and DocViewerActivity decrypts), and issues SAS URLs.
using System.Diagnostics;
using System.Net.Sockets;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using SafeChat.Droid.Security;

namespace SafeChat.Server;

public class Blobs : IDisposable
{
    const int Port = 10000;
    /// <summary>
    /// DevelopmentStorageAccount is the Azure SDK's fixed, publicly known emulator account and key,
    /// so SAS URLs from SasUri are signed with that key rather than with a real storage account's
    /// credentials.
    /// </summary>
    readonly CloudBlobClient client = CloudStorageAccount.DevelopmentStorageAccount.CreateCloudBlobClient();
    Process azurite;

    /// <summary>"P_SOLROTIACyneNor" -> "p-solrotiacynenor" (container names are lower case, no underscore).</summary>
    public static string Container(string tenant) => tenant.ToLowerInvariant().Replace('_', '-');

    public async Task StartAsync(Store store, string docsFolder)
    {
        if (!await Listening())
        {
            var bin = FindAzurite() ?? throw new InvalidOperationException("Azurite not found: run `npm ci` in stubs/.");
            // With --inMemoryPersistence, Azurite keeps blobs only in memory, so unlike an Azure
            // storage account every container and upload is gone once this process ends, and
            // StartAsync must upload the seed documents again on each start.
            var psi = new ProcessStartInfo(bin, "--blobHost 127.0.0.1 --blobPort " + Port + " --inMemoryPersistence --skipApiVersionCheck --loose --silent")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            azurite = Process.Start(psi);
            azurite.OutputDataReceived += (_, e) => { if (e.Data != null) Console.WriteLine("azurite: " + e.Data); };
            azurite.ErrorDataReceived += (_, e) => { if (e.Data != null) Console.WriteLine("azurite: " + e.Data); };
            azurite.BeginOutputReadLine();
            azurite.BeginErrorReadLine();
            for (int i = 0; i < 150 && !await Listening(); i++) await Task.Delay(200);
            if (!await Listening()) throw new InvalidOperationException("Azurite did not start on 127.0.0.1:" + Port);
        }
        List<DocRec> docs;
        lock (store.Gate) docs = store.Docs.Values.Where(d => d.SeedFile != null).ToList();
        foreach (var t in store.Tenants.Keys) await client.GetContainerReference(Container(t)).CreateIfNotExistsAsync();
        foreach (var d in docs)
        {
            var data = AESCryptoHelper.Encrypt(File.ReadAllBytes(Path.Combine(docsFolder, d.SeedFile)), Convert.FromBase64String(d.Key), Convert.FromBase64String(d.IV));
            await UploadAsync(d, data, null);
        }
    }

    /// <summary>Uploads already encrypted bytes with the metadata MessageSender sets.</summary>
    public async Task UploadAsync(DocRec d, byte[] encrypted, string sourceMessageId)
    {
        var blob = client.GetContainerReference(Container(d.Tenant)).GetBlockBlobReference(d.BlobPath);
        blob.Metadata["SELNERIODocFormat"] = Path.GetExtension(d.FileName).Replace(".", "").ToUpper();
        blob.Metadata["SELNERIODocVersionId"] = d.VersionId;
        blob.Metadata["SELNERIOMessageSenderId"] = d.UploaderId ?? "";
        if (sourceMessageId != null) blob.Metadata["SELNERIOMessageSourceId"] = sourceMessageId;
        await blob.UploadFromByteArrayAsync(encrypted, 0, encrypted.Length);
    }

    public string SasUri(DocRec d, SharedAccessBlobPermissions permissions)
    {
        var blob = client.GetContainerReference(Container(d.Tenant)).GetBlockBlobReference(d.BlobPath);
        var sas = blob.GetSharedAccessSignature(new SharedAccessBlobPolicy
        {
            Permissions = permissions,
            SharedAccessStartTime = DateTimeOffset.UtcNow.AddMinutes(-5),
            SharedAccessExpiryTime = DateTimeOffset.UtcNow.AddHours(1)
        });
        return blob.Uri.AbsoluteUri + sas;
    }

    static async Task<bool> Listening()
    {
        using var tcp = new TcpClient();
        try { await tcp.ConnectAsync("127.0.0.1", Port); return true; }
        catch (SocketException) { return false; }
    }

    /// <summary>stubs/node_modules/.bin/azurite-blob, searched upwards from the program's folder.</summary>
    static string FindAzurite()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            var bin = Path.Combine(dir.FullName, "node_modules", ".bin", "azurite-blob");
            if (File.Exists(bin)) return bin;
            bin = Path.Combine(dir.FullName, "stubs", "node_modules", ".bin", "azurite-blob");
            if (File.Exists(bin)) return bin;
        }
        return null;
    }

    public void Dispose()
    {
        if (azurite != null && !azurite.HasExited) azurite.Kill(true);
    }
}
