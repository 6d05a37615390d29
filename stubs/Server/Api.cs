// Stands in for the firm's SELNERIO API under /{tenant}/api/ (routes of the core's six API services), and the
// case handler's side under /{tenant}/handler/. Replies are ApiResponseDTO (Newtonsoft, like the app reads them);
// "Encrypted" replies carry Base64 AES-CBC ciphertext under the device's session key, with HMAC and signature.
using System.Text;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SafeChat.Core.Networking.DTO;
using SafeChat.Droid;
using SafeChat.Services;
using SafeChat.Services.Network.Service;

namespace SafeChat.Server;

/// <summary>A refused call: a non-Success reply with a log id, or the given HTTP status.</summary>
public class ApiFail : Exception
{
    public int Status;
    public ApiFail(string message, int status = 200) : base(message) { Status = status; }
}

public record Caller(TenantRec Tenant, UserRec User);

public class Api
{
    readonly Store store;
    readonly ServerCrypto crypto;
    readonly Hub hub;
    readonly Blobs blobs;

    public Api(Store store, ServerCrypto crypto, Hub hub, Blobs blobs)
    {
        this.store = store; this.crypto = crypto; this.hub = hub; this.blobs = blobs;
        hub.OnChatMessage = (s, m) => PostFromClient(Lookup(s.Tenant, s.UserId), m.MatterId, m.SourceMessageID, m.Text, m.DocVersionId, s.DeviceId);
    }

    // ---------------------------------------------------------------- envelopes

    public static async Task Guard(HttpContext ctx, Func<Task> next)
    {
        try { await next(); }
        catch (ApiFail f)
        {
            var logId = Guid.NewGuid().ToString("N").Substring(0, 12);
            Console.WriteLine($"api: {ctx.Request.Method} {ctx.Request.Path} refused, LogId {logId}: {f.Message}");
            ctx.Response.StatusCode = f.Status;
            ctx.Response.ContentType = "application/json";
            await ctx.Response.WriteAsync(JsonConvert.SerializeObject(new ApiResponseDTO<object>
            {
                Status = f.Status == 401 ? "Unauthorized" : "Error",
                ErrorDetails = new ErrorDetailsDTO { Message = f.Message, LogId = logId }
            }, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
        }
    }

    static IResult Plain<T>(T payload) =>
        Results.Content(JsonConvert.SerializeObject(new ApiResponseDTO<T> { Status = "Success", Payload = payload }), "application/json");

    IResult Encrypted(SessionRec s, object payload)
    {
        var data = ServerCrypto.Encrypt(JsonConvert.SerializeObject(payload), s.Key, s.IV);
        var hmac = ServerCrypto.Hmac(data, s.Key);
        return Results.Content(JsonConvert.SerializeObject(new ApiResponseDTO<string>
        {
            Status = "Success", Payload = Convert.ToBase64String(data), MetaData = new ApiMetaDataDTO { Hmac = hmac, Signature = crypto.Sign(hmac) }
        }), "application/json");
    }

    // ---------------------------------------------------------------- caller, session, request

    /// <summary>The user of the bearer token (unsigned JWT: oid, exp), who must belong to the tenant.</summary>
    public Caller Authenticate(HttpContext ctx, string tenant, bool tenantMustExist = true)
    {
        var header = ctx.Request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ")) throw new ApiFail("Authorization has been denied for this request.", 401);
        JObject claims;
        try
        {
            var part = header.Substring(7).Split('.')[1].Replace('-', '+').Replace('_', '/');
            claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(part.PadRight(part.Length + (4 - part.Length % 4) % 4, '='))));
        }
        catch (Exception) { throw new ApiFail("Authorization has been denied for this request: malformed token.", 401); }
        var exp = (long?)claims["exp"];
        if (exp != null && DateTimeOffset.FromUnixTimeSeconds(exp.Value) < DateTimeOffset.UtcNow) throw new ApiFail("Authorization has been denied for this request: the token has expired.", 401);
        var oid = (string)claims["oid"];
        lock (store.Gate)
        {
            store.Tenants.TryGetValue(tenant ?? "", out var t);
            if (t == null)
            {
                if (tenantMustExist) throw new ApiFail("Unknown company identifier '" + tenant + "'.");
                return new Caller(null, null);
            }
            store.Users.TryGetValue(oid ?? "", out var u);
            if (u == null || !t.Users.Contains(u.Id)) throw new ApiFail("User '" + oid + "' is not registered with " + t.Name + ".");
            u.LastUsed = DateTime.UtcNow;
            return new Caller(t, u);
        }
    }

    Caller Lookup(string tenant, string userId)
    {
        lock (store.Gate) return new Caller(store.Tenants[tenant], store.Users[userId]);
    }

    SessionRec Session(Caller c, string scid)
    {
        lock (store.Gate)
        {
            if (scid == null || !store.Sessions.TryGetValue(scid, out var s) || s.UserId != c.User.Id || !string.Equals(s.Tenant, c.Tenant.Id, StringComparison.OrdinalIgnoreCase))
                throw new ApiFail("Invalid secure session. Please register the device again.");
            if (s.Expires < DateTime.UtcNow) throw new ApiFail("The secure session has expired. Please register the device again.");
            return s;
        }
    }

    SessionRec Session(HttpContext ctx, Caller c) => Session(c, ctx.Request.Headers["SELNERIO-SCID"].FirstOrDefault());

    /// <summary>Reads a RequestViewModel body, checks its HMAC under the session key and returns the plain payload.</summary>
    static async Task<(JObject meta, byte[] data)> ReadEnvelope(HttpContext ctx)
    {
        JObject body;
        try { body = JObject.Parse(await new StreamReader(ctx.Request.Body, Encoding.UTF8).ReadToEndAsync()); }
        catch (JsonException) { throw new ApiFail("The request body is not a valid request.", 400); }
        var meta = body["MetaData"] as JObject ?? throw new ApiFail("The request has no metadata.", 400);
        return (meta, Convert.FromBase64String((string)body["Payload"] ?? ""));
    }

    static T Open<T>(SessionRec s, JObject meta, byte[] data)
    {
        if (!ServerCrypto.HmacMatches((string)meta["HMAC"], data, s.Key)) throw new ApiFail("Message integrity check failed (HMAC).");
        return JsonConvert.DeserializeObject<T>(ServerCrypto.Decrypt(data, s.Key, s.IV));
    }

    async Task<(Caller c, SessionRec s, T body)> Command<T>(HttpContext ctx, string tenant)
    {
        var c = Authenticate(ctx, tenant);
        var (meta, data) = await ReadEnvelope(ctx);
        var s = Session(c, ctx.Request.Headers["SELNERIO-SCID"].FirstOrDefault() ?? (string)meta["SCID"]);
        return (c, s, Open<T>(s, meta, data));
    }

    // ---------------------------------------------------------------- wire shapes

    ChatUserDTO UserDto(string id)
    {
        if (id == null || !store.Users.TryGetValue(id, out var u)) return null;
        return new ChatUserDTO { Id = u.Id, FirstName = u.FirstName, LastName = u.LastName, UserName = u.Email, EmailAddress = u.Email, IsProPicAvailable = u.Picture != null };
    }

    T CaseDto<T>(CaseRec c) where T : CaseDTO, new() => new T
    {
        Id = c.Id, MatterName = c.Name, MatterRef = c.Ref, CreatedOn = Store.Utc(c.Created), LastUpdated = Store.Utc(c.LastUpdated),
        CaseHandler = UserDto(c.Handler), Client = c.Client, MatterDetail = c.Detail, NextStep = c.NextStep,
        ReviewDate = Store.Utc(c.ReviewDate), SolsRef = c.SolsRef, AppId = "SafeChat", FileId = c.Ref, BranchId = "1"
    };

    ChatMessageDTO MessageDto(MessageRec m)
    {
        DocRec d = null;
        if (m.DocVersionId != null) store.Docs.TryGetValue(m.DocVersionId, out d);
        return new ChatMessageDTO
        {
            Id = m.Id, SourceId = m.SourceId, Text = m.Text, MessageSender = UserDto(m.SenderId), MatterID = m.CaseId,
            DatePosted = Store.Utc(m.Posted), DateViewed = Store.Utc(m.Viewed), DocVersionId = m.DocVersionId, IsMilestone = m.Milestone,
            DocumentDetails = d == null ? null : new DocumentDetailsDTO
            {
                Version = d.Version, Note = d.Note, Lettername = d.Lettername, FileName = d.FileName, OnDate = Store.Utc(d.OnDate),
                LastAccessed = Store.Utc(d.LastAccessed), AESKey = d.Key, AESIV = d.IV, Status = d.Status
            }
        };
    }

    FileSASUriDTO SasDto(DocRec d, SharedAccessBlobPermissions permissions) => new FileSASUriDTO
    {
        DocumentVersionID = d.VersionId, FileSasUri = blobs.SasUri(d, permissions), Container = Blobs.Container(d.Tenant),
        // a download gets the document's folder, an upload the blob path with the file name
        SELNERIODocPath = permissions == SharedAccessBlobPermissions.Read ? d.BlobPath.Substring(0, d.BlobPath.LastIndexOf('/')) : d.BlobPath, AesKey = d.Key, AesIV = d.IV
    };

    CaseRec MyCase(Caller c, string caseId) =>
        c.Tenant.Cases.FirstOrDefault(x => x.Id == caseId && (x.Client == c.User.Id || x.Handler == c.User.Id))
        ?? throw new ApiFail("Matter '" + caseId + "' not found.");

    static List<T> Page<T>(IEnumerable<T> items, int page, int pageSize) =>
        items.Skip((Math.Max(page, 1) - 1) * Math.Max(pageSize, 1)).Take(Math.Max(pageSize, 1)).ToList();

    // ---------------------------------------------------------------- posting

    /// <summary>A client's message (API or IoT hub): stored once per source id, and pushed to the client's other devices.</summary>
    public MessageRec PostFromClient(Caller c, string caseId, string sourceId, string text, string docVersionId, string fromDeviceId)
    {
        MessageRec m;
        ChatMessageDTO dto;
        lock (store.Gate)
        {
            var kase = MyCase(c, caseId);
            var existing = store.Messages.FirstOrDefault(x => sourceId != null && x.SourceId == sourceId && x.CaseId == caseId);
            if (existing != null) return existing;
            if (kase.Handler == null) throw new ApiFail("Handler not defined for the matter. Cannot send the message.");
            if (string.IsNullOrWhiteSpace(text) && docVersionId == null) throw new ApiFail("Message cannot be blank.");
            if (docVersionId != null && (!store.Docs.TryGetValue(docVersionId, out var d) || d.CaseId != caseId)) throw new ApiFail("Unknown document version '" + docVersionId + "'.");
            m = store.Add(new MessageRec
            {
                SourceId = sourceId ?? Guid.NewGuid().ToString(), Tenant = c.Tenant.Id, CaseId = caseId, SenderId = c.User.Id,
                ToUserId = kase.Handler, Text = text, DocVersionId = docVersionId, Posted = DateTime.UtcNow
            }, kase);
            dto = MessageDto(m);
        }
        Console.WriteLine($"chat: {c.User.Id} -> {m.ToUserId} in {caseId}: {m.Text}");
        hub.Push(c.Tenant.Id, c.User.Id, dto, fromDeviceId);
        return m;
    }

    /// <summary>The case handler's message, with an optional document encrypted under its own key: stored and pushed to the client's devices.</summary>
    async Task<MessageRec> PostFromHandler(Caller c, string caseId, string text, bool milestone, string note, string status, IFormFile file)
    {
        CaseRec kase;
        lock (store.Gate) kase = c.Tenant.Cases.FirstOrDefault(x => x.Id == caseId) ?? throw new ApiFail("Matter '" + caseId + "' not found.", 404);
        if (kase.Handler != c.User.Id) throw new ApiFail("Only the case handler can post to this matter.", 403);
        if (string.IsNullOrWhiteSpace(text) && file == null) throw new ApiFail("Message cannot be blank.", 400);
        DocRec doc = null;
        var sourceId = Guid.NewGuid().ToString();
        if (file != null)
        {
            var versionId = "DV-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var name = Path.GetFileName(file.FileName);
            doc = new DocRec
            {
                VersionId = versionId, Tenant = c.Tenant.Id, CaseId = caseId, FileName = name, Lettername = name, Status = status ?? "Available",
                Note = note, Key = Convert.ToBase64String(ServerCrypto.Random(32)), IV = Convert.ToBase64String(ServerCrypto.Random(16)),
                OnDate = DateTime.UtcNow, UploaderId = c.User.Id, BlobPath = caseId + "/" + versionId + "/" + name
            };
            using var ms = new MemoryStream();
            await file.CopyToAsync(ms);
            await blobs.UploadAsync(doc, SafeChat.Droid.Security.AESCryptoHelper.Encrypt(ms.ToArray(), Convert.FromBase64String(doc.Key), Convert.FromBase64String(doc.IV)), sourceId);
        }
        MessageRec m;
        ChatMessageDTO dto;
        lock (store.Gate)
        {
            if (doc != null) store.Docs[doc.VersionId] = doc;
            m = store.Add(new MessageRec
            {
                SourceId = sourceId, Tenant = c.Tenant.Id, CaseId = caseId, SenderId = c.User.Id, ToUserId = kase.Client,
                Text = text ?? "", Milestone = milestone, DocVersionId = doc?.VersionId, Posted = DateTime.UtcNow
            }, kase);
            dto = MessageDto(m);
        }
        Console.WriteLine($"chat: handler {c.User.Id} -> {kase.Client} in {caseId}: {m.Text}");
        hub.Push(c.Tenant.Id, kase.Client, dto, null);
        return m;
    }

    // ---------------------------------------------------------------- routes

    public void Map(WebApplication app)
    {
        var api = app.MapGroup("/{tenant}/api");

        api.MapGet("Company/ValidateDbPointer", (string tenant, string dbPointer, HttpContext ctx) =>
        {
            var c = Authenticate(ctx, tenant, tenantMustExist: false);
            return Plain(c.Tenant != null && string.Equals(dbPointer ?? tenant, c.Tenant.Id, StringComparison.OrdinalIgnoreCase));
        });

        api.MapGet("Company/Details", (string tenant, HttpContext ctx) =>
        {
            var t = Authenticate(ctx, tenant).Tenant;
            return Plain(new CompanyDetailsDTO { DBPointer = t.Id, Name = t.Name, Contact = t.Contact, Phone = t.Phone, Email = t.Email });
        });

        api.MapPost("Device/Register", async (string tenant, HttpContext ctx) =>
        {
            var c = Authenticate(ctx, tenant);
            var (meta, data) = await ReadEnvelope(ctx);
            var info = meta["SessionKeyInfo"] ?? throw new ApiFail("No session key was sent.", 400);
            byte[] key, iv;
            try
            {
                key = crypto.RsaDecrypt((string)info["EncryptedAESKey"]);
                iv = Convert.FromBase64String((string)info["AESIV"]);
                if (iv.Length != 16) iv = crypto.RsaDecrypt((string)info["AESIV"]);
            }
            catch (Exception e) when (e is System.Security.Cryptography.CryptographicException || e is FormatException || e is ArgumentNullException)
            {
                throw new ApiFail("The session key could not be decrypted.");
            }
            var s = new SessionRec { Scid = Guid.NewGuid().ToString("N"), Tenant = c.Tenant.Id, UserId = c.User.Id, Key = key, IV = iv, Expires = DateTime.UtcNow.AddDays(30) };
            var device = Open<JObject>(s, meta, data);
            var udid = (string)device["UDID"];
            lock (store.Gate)
            {
                var d = store.Devices.Values.FirstOrDefault(x => udid != null && x.Udid == udid && x.UserId == c.User.Id && x.Tenant == c.Tenant.Id)
                        ?? new DeviceRec { Id = "device-" + Guid.NewGuid().ToString("N").Substring(0, 12), Tenant = c.Tenant.Id, UserId = c.User.Id, Udid = udid };
                if (d.Scid != null) store.Sessions.Remove(d.Scid);
                d.Key = Convert.ToBase64String(ServerCrypto.Random(32));
                d.Scid = s.Scid;
                s.DeviceId = d.Id;
                store.Devices[d.Id] = d;
                store.Sessions[s.Scid] = s;
                store.SaveState();
                Console.WriteLine($"device: {c.User.Id} registered {d.Id} (UDID {udid}), SCID {s.Scid}");
                return Encrypted(s, new DeviceInfo { SCID = s.Scid, SCIDExpiresOn = Store.Utc(s.Expires), IOTHubInfo = new IOTHubInfo { IOTHubId = d.Id, IOTHubKey = d.Key } });
            }
        });

        api.MapGet("Case/List", (string tenant, int? page, int? pageSize, HttpContext ctx) =>
        {
            var c = Authenticate(ctx, tenant);
            var s = Session(ctx, c);
            lock (store.Gate)
                return Encrypted(s, Page(c.Tenant.Cases.Where(x => x.Client == c.User.Id).OrderByDescending(x => x.LastUpdated), page ?? 1, pageSize ?? 20).Select(CaseDto<CaseDTO>).ToList());
        });

        api.MapGet("ChatMessage/ByMatter", (string tenant, string matterId, string searchText, int? page, int? pageSize, HttpContext ctx) =>
        {
            var c = Authenticate(ctx, tenant);
            var s = Session(ctx, c);
            lock (store.Gate)
            {
                var kase = MyCase(c, matterId);
                var found = store.Messages.Where(m => m.CaseId == kase.Id && m.Tenant == c.Tenant.Id
                    && (string.IsNullOrEmpty(searchText) || (m.Text ?? "").Contains(searchText, StringComparison.OrdinalIgnoreCase)));
                return Encrypted(s, Page(found.OrderByDescending(m => m.Posted).ThenByDescending(m => m.Id), page ?? 1, pageSize ?? 50).Select(MessageDto).ToList());
            }
        });

        api.MapGet("ChatMessage/Recent", (string tenant, string lastSyncTime, int? page, int? pageSize, HttpContext ctx) =>
        {
            var c = Authenticate(ctx, tenant);
            var s = Session(ctx, c);
            if (!DateTime.TryParse(lastSyncTime, System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var since))
                throw new ApiFail("lastSyncTime is not a date: '" + lastSyncTime + "'.", 400);
            lock (store.Gate)
            {
                var cases = c.Tenant.Cases.Where(x => x.Client == c.User.Id && x.LastUpdated > since).OrderByDescending(x => x.LastUpdated);
                var list = Page(cases, page ?? 1, pageSize ?? 10).Select(x =>
                {
                    var r = CaseDto<RecentCaseDTO>(x);
                    r.ChatMessages = store.Messages.Where(m => m.CaseId == x.Id && m.Tenant == x.Tenant && m.Posted > since).OrderBy(m => m.Posted).Select(MessageDto).ToList();
                    return r;
                }).ToList();
                return Encrypted(s, new RecentDataDTO { Data = new RecentCaseListDTO { CaseList = list } });
            }
        });

        api.MapPost("ChatMessage/Send", async (string tenant, HttpContext ctx) =>
        {
            var (c, s, body) = await Command<JObject>(ctx, tenant);
            var m = PostFromClient(c, (string)body["MatterId"], (string)body["SourceMessageId"], (string)body["Text"], (string)body["DocVersionId"], s.DeviceId);
            lock (store.Gate) return Encrypted(s, MessageDto(m));
        });

        api.MapGet("Document/ReadSasUri", (string tenant, string docVersionId, HttpContext ctx) =>
        {
            var c = Authenticate(ctx, tenant);
            var s = Session(ctx, c);
            lock (store.Gate)
            {
                if (docVersionId == null || !store.Docs.TryGetValue(docVersionId, out var d) || !string.Equals(d.Tenant, c.Tenant.Id, StringComparison.OrdinalIgnoreCase))
                    throw new ApiFail("Document version '" + docVersionId + "' not found.");
                MyCase(c, d.CaseId);
                d.LastAccessed = DateTime.UtcNow;
                return Encrypted(s, SasDto(d, SharedAccessBlobPermissions.Read));
            }
        });

        api.MapPost("Document/UploadSasUri", async (string tenant, HttpContext ctx) =>
        {
            var (c, s, body) = await Command<JObject>(ctx, tenant);
            var fileName = Path.GetFileName((string)body["DocumentFileName"] ?? (string)body["DocumentName"] ?? "");
            if (fileName.Length == 0) throw new ApiFail("The document has no name.");
            lock (store.Gate)
            {
                var kase = MyCase(c, (string)body["MatterId"]);
                var versionId = "DV-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                var d = new DocRec
                {
                    VersionId = versionId, Tenant = c.Tenant.Id, CaseId = kase.Id, FileName = fileName, Lettername = (string)body["DocumentName"],
                    Key = Convert.ToBase64String(ServerCrypto.Random(32)), IV = Convert.ToBase64String(ServerCrypto.Random(16)),
                    OnDate = DateTime.UtcNow, UploaderId = c.User.Id, BlobPath = kase.Id + "/" + versionId + "/" + fileName
                };
                store.Docs[versionId] = d;
                return Encrypted(s, SasDto(d, SharedAccessBlobPermissions.Create | SharedAccessBlobPermissions.Write));
            }
        });

        api.MapGet("User/MyDetails", (string tenant, HttpContext ctx) =>
        {
            var c = Authenticate(ctx, tenant);
            var s = Session(ctx, c);
            var u = c.User;
            lock (store.Gate)
                return Encrypted(s, new GetMyDetailsDTO
                {
                    UserProfile = new UserProfileDTO
                    {
                        UserId = u.Id, FirstName = u.FirstName, LastName = u.LastName, UserName = u.Email, EmailAddress = u.Email, MobileNumber = u.Mobile,
                        LastUsed = Store.Utc(u.LastUsed), IsProPicAvailable = u.Picture != null, EmailMeDocs = u.EmailMeDocs,
                        EmailMeMilestones = u.EmailMeMilestones, TextMeDocs = u.TextMeDocs, TextMeMilestones = u.TextMeMilestones
                    }
                });
        });

        api.MapPost("User/MyDetails", async (string tenant, HttpContext ctx) =>
        {
            var (c, s, dto) = await Command<UpdateMyDetailsDTO>(ctx, tenant);
            if (dto.UserId != null && dto.UserId != c.User.Id) throw new ApiFail("A user can only update their own details.", 403);
            lock (store.Gate)
            {
                var u = c.User;
                u.FirstName = dto.FirstName; u.LastName = dto.LastName; u.Mobile = dto.MobileNumber;
                u.EmailMeDocs = dto.EmailMeDocs; u.EmailMeMilestones = dto.EmailMeMilestones; u.TextMeDocs = dto.TextMeDocs; u.TextMeMilestones = dto.TextMeMilestones;
            }
            return Encrypted(s, true);
        });

        api.MapPost("User/ProfileImage", async (string tenant, HttpContext ctx) =>
        {
            var c = Authenticate(ctx, tenant);
            var file = ctx.Request.HasFormContentType ? (await ctx.Request.ReadFormAsync()).Files.GetFile("file") : null;
            if (file == null || file.Length == 0) throw new ApiFail("No picture was sent.", 400);
            using var ms = new MemoryStream();
            await file.CopyToAsync(ms);
            lock (store.Gate) c.User.Picture = ms.ToArray();
            return Plain(true);
        });

        api.MapGet("User/ProfileImage/{userId}", (string tenant, string userId, HttpContext ctx) =>
        {
            var c = Authenticate(ctx, tenant);
            lock (store.Gate)
            {
                if (!c.Tenant.Users.Contains(userId) || store.Users[userId].Picture == null) return Results.NotFound();
                var picture = store.Users[userId].Picture;
                return Results.Bytes(picture, picture.Length > 2 && picture[0] == 0xFF && picture[1] == 0xD8 ? "image/jpeg" : "image/png");
            }
        });

        // The firm's side: the case handler (bearer token of the handler) posts text, a milestone flag and an optional
        // document as multipart form fields text, milestone, note, status (of the document, default Available), file; or JSON {"text", "milestone"}.
        var handler = app.MapGroup("/{tenant}/handler");
        handler.MapPost("cases/{caseId}/messages", async (string tenant, string caseId, HttpContext ctx) =>
        {
            var c = Authenticate(ctx, tenant);
            string text, note = null, status = null;
            bool milestone;
            IFormFile file = null;
            if (ctx.Request.HasFormContentType)
            {
                var form = await ctx.Request.ReadFormAsync();
                text = form["text"];
                note = form["note"];
                status = form["status"];
                milestone = bool.TryParse(form["milestone"], out var b) && b;
                file = form.Files.GetFile("file");
            }
            else
            {
                var body = JObject.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync());
                text = (string)body["text"];
                milestone = (bool?)body["milestone"] ?? false;
            }
            var m = await PostFromHandler(c, caseId, text, milestone, note, status, file);
            lock (store.Gate) return Plain(MessageDto(m));
        });

        // The handler's view of a case's messages, oldest first, with the addressee the API stored.
        handler.MapGet("cases/{caseId}/messages", (string tenant, string caseId, HttpContext ctx) =>
        {
            var c = Authenticate(ctx, tenant);
            lock (store.Gate)
            {
                var kase = c.Tenant.Cases.FirstOrDefault(x => x.Id == caseId && x.Handler == c.User.Id) ?? throw new ApiFail("Matter '" + caseId + "' not found.", 404);
                return Plain(store.Messages.Where(m => m.CaseId == kase.Id && m.Tenant == kase.Tenant).OrderBy(m => m.Id)
                    .Select(m => new { m.Id, m.SourceId, m.SenderId, m.ToUserId, m.Text, m.DocVersionId, m.Milestone, DatePosted = Store.Utc(m.Posted) }).ToList());
            }
        });
    }
}
