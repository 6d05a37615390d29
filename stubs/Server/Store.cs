// Stands in for the SELNERIO API's database: the seeded tenants, users, cases, messages and documents,
// and the secure sessions (SCID -> AES session key) and IoT hub device identities the API issues. In memory.
using System.Globalization;
using Newtonsoft.Json;

namespace SafeChat.Server;

public class UserRec
{
    public string Id, FirstName, LastName, Email, Mobile;
    public bool Handler, EmailMeDocs, EmailMeMilestones, TextMeDocs, TextMeMilestones;
    public byte[] Picture; // seed: Base64 PNG
    [JsonIgnore] public DateTime LastUsed = DateTime.UtcNow;
}

public class TenantRec
{
    public string Id, Name, Contact, Phone, Email;
    public List<string> Users = new();
    public List<CaseRec> Cases = new();
}

public class CaseRec
{
    public string Id, Name, Ref, Client, Handler, Detail, NextStep, SolsRef;
    public DateTime Created;
    public DateTime? ReviewDate;
    public History History;
    public List<SeedMessage> Messages = new();
    [JsonIgnore] public string Tenant;
    [JsonIgnore] public DateTime LastUpdated;
}

public class History { public int Count; public DateTime Start; public double Hours; public List<string> Texts; }
public class SeedMessage { public string From, Text; public DateTime At; public bool Milestone; public SeedDoc Document; }
public class SeedDoc { public string VersionId, File, Lettername, Note, Key, IV, Status = "Available"; }

public class MessageRec
{
    public int Id;
    public string SourceId, Tenant, CaseId, SenderId, ToUserId, Text, DocVersionId;
    public DateTime Posted;
    public DateTime? Viewed;
    public bool Milestone;
}

public class DocRec
{
    public string VersionId, Tenant, CaseId, FileName, Lettername, Note, Key, IV, BlobPath, UploaderId, SeedFile, Status;
    public int Version = 1;
    public DateTime OnDate;
    public DateTime? LastAccessed;
}

public class SessionRec { public string Scid, Tenant, UserId, DeviceId; public byte[] Key, IV; public DateTime Expires; }
public class DeviceRec { public string Id, Key, Tenant, UserId, Udid, Scid; }

/// <summary>All state behind one lock (Gate): a stand-in's load is small.</summary>
public class Store
{
    public readonly object Gate = new();
    public Dictionary<string, UserRec> Users = new();
    public Dictionary<string, TenantRec> Tenants = new(StringComparer.OrdinalIgnoreCase);
    public List<MessageRec> Messages = new();
    public Dictionary<string, DocRec> Docs = new();
    public Dictionary<string, SessionRec> Sessions = new();
    public Dictionary<string, DeviceRec> Devices = new();
    int lastMessageId;

    class SeedFile { public List<UserRec> Users = new(); public List<TenantRec> Tenants = new(); }

    public static string Utc(DateTime d) => d.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffffffZ", CultureInfo.InvariantCulture);
    public static string Utc(DateTime? d) => d == null ? null : Utc(d.Value);

    public static Store Load(string path)
    {
        var seed = JsonConvert.DeserializeObject<SeedFile>(File.ReadAllText(path));
        var store = new Store();
        foreach (var u in seed.Users) store.Users[u.Id] = u;
        foreach (var t in seed.Tenants)
        {
            store.Tenants[t.Id] = t;
            foreach (var c in t.Cases)
            {
                c.Tenant = t.Id;
                c.LastUpdated = c.Created;
                var all = new List<SeedMessage>(c.Messages);
                var h = c.History;
                for (int i = 0; h != null && i < h.Count; i++)
                    all.Add(new SeedMessage
                    {
                        From = i % 2 == 0 && c.Handler != null ? c.Handler : c.Client,
                        Text = h.Texts[i % h.Texts.Count] + " (" + (i + 1) + ")",
                        At = h.Start.AddHours(h.Hours * i)
                    });
                int n = 0;
                foreach (var m in all.OrderBy(m => m.At))
                {
                    var d = m.Document;
                    if (d != null)
                        store.Docs[d.VersionId] = new DocRec
                        {
                            VersionId = d.VersionId, Tenant = t.Id, CaseId = c.Id, FileName = d.File, Lettername = d.Lettername, Status = d.Status,
                            Note = d.Note, Key = d.Key, IV = d.IV, OnDate = m.At, UploaderId = m.From, SeedFile = d.File,
                            BlobPath = c.Id + "/" + d.VersionId + "/" + d.File
                        };
                    store.Add(new MessageRec
                    {
                        SourceId = c.Id + "-" + (++n), Tenant = t.Id, CaseId = c.Id, SenderId = m.From,
                        ToUserId = m.From == c.Client ? c.Handler : c.Client, Text = m.Text, Posted = m.At,
                        Milestone = m.Milestone, DocVersionId = d?.VersionId
                    }, c);
                }
            }
        }
        return store;
    }

    /// <summary>Stores a message under a new id and marks its case updated (call under Gate).</summary>
    public MessageRec Add(MessageRec m, CaseRec c)
    {
        m.Id = ++lastMessageId;
        Messages.Add(m);
        if (m.Posted > c.LastUpdated) c.LastUpdated = m.Posted;
        return m;
    }

    /// <summary>Registered devices and their sessions outlive a restart (as the firm's database keeps them): kept in StatePath.</summary>
    public string StatePath;
    class State { public Dictionary<string, SessionRec> Sessions = new(); public Dictionary<string, DeviceRec> Devices = new(); }

    public void LoadState()
    {
        if (StatePath == null || !File.Exists(StatePath)) return;
        var state = JsonConvert.DeserializeObject<State>(File.ReadAllText(StatePath));
        Sessions = state.Sessions; Devices = state.Devices;
    }

    /// <summary>Call under Gate.</summary>
    public void SaveState()
    {
        // Only sessions and devices are written to StatePath; users, tenants, cases, messages and
        // documents are rebuilt from seed.json on every start, so unlike a database, messages and
        // documents added while running do not survive a restart.
        if (StatePath != null) File.WriteAllText(StatePath, JsonConvert.SerializeObject(new State { Sessions = Sessions, Devices = Devices }));
    }
}
