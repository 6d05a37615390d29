// Stands in for the firm's Azure IoT hub (HTTP device endpoints) and its message processor. Routes, as written at
// the top of stubs/Microsoft.Azure.Devices.Client/DeviceClient.cs:
//   POST   /devices/{id}/messages/events                  device-to-cloud event
//   GET    /devices/{id}/messages/deviceBound             cloud-to-device long poll: 200 + ETag lock token, or 204
//   DELETE /devices/{id}/messages/deviceBound/{lockToken} complete
// Each request carries a SAS token (sr, sig, se) signed with the device key; 401 when it does not verify, 404 for
// an unknown device. A "Message" event is decrypted with its SCID's session key after its HMAC is checked, and
// stored as the client's chat message; pushes are IOTMessageDTO JSON encrypted under each device's session key.
using System.Net;
using System.Text;
using Newtonsoft.Json;
using SafeChat.Droid;
using SafeChat.Services.Network.Service;

namespace SafeChat.Server;

/// <summary>One device's cloud-to-device queue: a received message stays locked for a minute until completed.</summary>
public class DeviceQueue
{
    class Entry { public string LockToken; public byte[] Body; public DateTime LockedUntil; }
    readonly List<Entry> entries = new();
    TaskCompletionSource signal = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public void Enqueue(byte[] body)
    {
        lock (entries)
        {
            entries.Add(new Entry { Body = body });
            signal.TrySetResult();
            signal = new(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }

    public async Task<(string lockToken, byte[] body)?> ReceiveAsync(TimeSpan wait, CancellationToken ct)
    {
        var until = DateTime.UtcNow + wait;
        while (true)
        {
            Task changed;
            lock (entries)
            {
                // An entry whose lock has lapsed is handed out again under a new lock token, with
                // no delivery count and no time to live. Azure IoT Hub instead dead-letters a
                // cloud-to-device message once it reaches its maximum delivery count or once its
                // time to live passes.
                var e = entries.FirstOrDefault(x => x.LockedUntil < DateTime.UtcNow);
                if (e != null)
                {
                    e.LockToken = Guid.NewGuid().ToString("N");
                    e.LockedUntil = DateTime.UtcNow.AddMinutes(1);
                    return (e.LockToken, e.Body);
                }
                changed = signal.Task;
            }
            var left = until - DateTime.UtcNow;
            if (left <= TimeSpan.Zero || ct.IsCancellationRequested) return null;
            await Task.WhenAny(changed, Task.Delay(left < TimeSpan.FromSeconds(5) ? left : TimeSpan.FromSeconds(5), ct));
        }
    }

    public bool Complete(string lockToken)
    {
        lock (entries) return entries.RemoveAll(e => e.LockToken == lockToken && e.LockedUntil >= DateTime.UtcNow) > 0;
    }
}

public class Hub
{
    readonly Store store;
    readonly Dictionary<string, DeviceQueue> queues = new();
    public Func<SessionRec, RTSendChatMessageDTO, MessageRec> OnChatMessage;

    public Hub(Store store) { this.store = store; }

    public DeviceQueue Queue(string deviceId)
    {
        lock (queues) return queues.TryGetValue(deviceId, out var q) ? q : queues[deviceId] = new DeviceQueue();
    }

    /// <summary>Pushes a message to every registered device of the user, but the one it came from.</summary>
    public void Push(string tenant, string userId, ChatMessageDTO message, string exceptDeviceId)
    {
        var json = JsonConvert.SerializeObject(message);
        List<(DeviceRec d, SessionRec s)> targets;
        lock (store.Gate)
            targets = store.Devices.Values
                .Where(d => d.UserId == userId && string.Equals(d.Tenant, tenant, StringComparison.OrdinalIgnoreCase) && d.Id != exceptDeviceId
                    && d.Scid != null && store.Sessions.ContainsKey(d.Scid))
                .Select(d => (d, store.Sessions[d.Scid])).ToList();
        foreach (var (d, s) in targets)
        {
            var encrypted = ServerCrypto.Encrypt(json, s.Key, s.IV);
            var envelope = new IOTMessageDTO
            {
                Payload = Convert.ToBase64String(encrypted),
                MetaData = new ChatMessageMetaDataDTO { SCID = s.Scid, HMAC = ServerCrypto.Hmac(encrypted, s.Key), DeviceType = "Server", TennentId = s.Tenant, Type = "Message" }
            };
            Queue(d.Id).Enqueue(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(envelope)));
        }
    }

    public void Map(WebApplication app)
    {
        app.MapPost("/devices/{id}/messages/events", async (string id, HttpContext ctx) =>
        {
            var device = Authorize(id, ctx, out var fail);
            if (device == null) return fail;
            using var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8);
            var text = await reader.ReadToEndAsync();
            Process(device, text);
            return Results.NoContent();
        });
        app.MapGet("/devices/{id}/messages/deviceBound", async (string id, HttpContext ctx) =>
        {
            var device = Authorize(id, ctx, out var fail);
            if (device == null) return fail;
            var got = await Queue(id).ReceiveAsync(TimeSpan.FromSeconds(20), ctx.RequestAborted);
            if (got == null) return Results.NoContent();
            ctx.Response.Headers.ETag = "\"" + got.Value.lockToken + "\"";
            return Results.Bytes(got.Value.body, "application/octet-stream");
        });
        app.MapDelete("/devices/{id}/messages/deviceBound/{lockToken}", (string id, string lockToken, HttpContext ctx) =>
        {
            var device = Authorize(id, ctx, out var fail);
            if (device == null) return fail;
            return Queue(id).Complete(lockToken) ? Results.NoContent() : Results.StatusCode(412);
        });
    }

    /// <summary>The hub's side of a device event: a chat message is checked, decrypted and stored; bad ones are dropped.</summary>
    void Process(DeviceRec device, string text)
    {
        try
        {
            var message = JsonConvert.DeserializeObject<IOTMessageDTO>(text);
            if (message?.MetaData?.Type != "Message") { Console.WriteLine("hub: event of device " + device.Id + " is not a chat message; dropped"); return; }
            SessionRec s;
            lock (store.Gate) store.Sessions.TryGetValue(message.MetaData.SCID ?? "", out s);
            if (s == null || s.DeviceId != device.Id || s.Expires < DateTime.UtcNow) { Console.WriteLine("hub: unknown or expired SCID from device " + device.Id + "; dropped"); return; }
            var data = Convert.FromBase64String(message.Payload);
            if (!ServerCrypto.HmacMatches(message.MetaData.HMAC, data, s.Key)) { Console.WriteLine("hub: bad HMAC from device " + device.Id + "; dropped"); return; }
            var chat = JsonConvert.DeserializeObject<RTSendChatMessageDTO>(ServerCrypto.Decrypt(data, s.Key, s.IV));
            OnChatMessage(s, chat);
        }
        catch (Exception e)
        {
            Console.WriteLine("hub: event of device " + device.Id + " dropped: " + e.Message);
        }
    }

    /// <summary>Checks "SharedAccessSignature sr=..&amp;sig=..&amp;se=.." against the device key.</summary>
    DeviceRec Authorize(string id, HttpContext ctx, out IResult fail)
    {
        DeviceRec device;
        lock (store.Gate) store.Devices.TryGetValue(id, out device);
        fail = Results.NotFound();
        if (device == null) return null;
        fail = Results.Unauthorized();
        var header = ctx.Request.Headers.Authorization.ToString();
        const string scheme = "SharedAccessSignature ";
        if (!header.StartsWith(scheme)) return null;
        var parts = header.Substring(scheme.Length).Split('&').Select(p => p.Split('=', 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
        if (!parts.TryGetValue("sr", out var sr) || !parts.TryGetValue("sig", out var sig) || !parts.TryGetValue("se", out var se)) return null;
        if (!long.TryParse(se, out var expiry) || DateTimeOffset.FromUnixTimeSeconds(expiry) < DateTimeOffset.UtcNow) return null;
        if (!WebUtility.UrlDecode(sr).EndsWith("/devices/" + id, StringComparison.OrdinalIgnoreCase)) return null;
        using var hmac = new System.Security.Cryptography.HMACSHA256(Convert.FromBase64String(device.Key));
        var expected = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(sr + "\n" + se)));
        return expected == WebUtility.UrlDecode(sig) ? device : null;
    }
}
