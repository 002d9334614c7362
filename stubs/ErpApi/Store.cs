// Stand-in for the ERP API server: the in-memory store, seeded from seed.json.
using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using Accecia.Framework.Net.Core.Model.DTO;
using AlteRo.ERP.Shared.Model;

namespace AlteRo.ERP.Api;

/// <summary>Rows of one type by id; rows go in and out as copies, so callers never share state with the store.</summary>
public class Table<T> where T : class
{
    private readonly Dictionary<int, T> _rows = new();
    private readonly PropertyInfo _id = typeof(T).GetProperty("Id") ?? throw new InvalidOperationException($"{typeof(T).Name} has no Id");
    private int _next = 1;

    public List<T> All() { lock (_rows) return _rows.Values.Select(Store.Clone).ToList(); }

    public T? Get(int id) { lock (_rows) return _rows.TryGetValue(id, out var row) ? Store.Clone(row) : null; }

    /// <summary>Stores the row; a missing or zero id gets a new one. Returns the id.</summary>
    public int Save(T row)
    {
        lock (_rows)
        {
            int id = Convert.ToInt32(_id.GetValue(row) ?? 0);
            if (id <= 0) { id = _next; _id.SetValue(row, id); }
            _next = Math.Max(_next, id + 1);
            _rows[id] = Store.Clone(row);
            return id;
        }
    }

    public bool Delete(int id) { lock (_rows) return _rows.Remove(id); }
}


/// <summary>A user's place in a group for one company.</summary>
public record Membership(int UserId, int CompanyId, int GroupId);

public class Session
{
    public required int UserId { get; init; }
    /// <summary>Signed in with an expired password: only the password change is allowed.</summary>
    public bool MustChangePassword { get; set; }
}

public class Store
{
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly ConcurrentDictionary<Type, object> _tables = new();

    public Table<T> Of<T>() where T : class => (Table<T>)_tables.GetOrAdd(typeof(T), _ => new Table<T>());

    public static T Clone<T>(T value) => JsonSerializer.Deserialize<T>(JsonSerializer.SerializeToUtf8Bytes(value, Json), Json)!;

    public RSA Rsa { get; } = RSA.Create(2048);
    public ConcurrentDictionary<string, Session> Sessions { get; } = new();
    public ConcurrentDictionary<int, string> PasswordHashes { get; } = new();
    public List<Membership> Memberships { get; } = new();
    public ConcurrentDictionary<string, byte[]> TempFiles { get; } = new();
    public Table<StoredFileRow> Files => Of<StoredFileRow>();
    /// <summary>Last counter used per numbering and year.</summary>
    public ConcurrentDictionary<(int NumberingId, int Year), int> Counters { get; } = new();
    public string LatestVersion { get; set; } = "0.0.0.0";
    public string? SetupUri { get; set; }
    public string? SetupHash { get; set; }

    public static string HashPassword(string password)
        => Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(password)));

    public StoredFileRow AddFile(string name, byte[] data)
    {
        var row = new StoredFileRow { Name = name, Data = data, Hash = Convert.ToHexString(SHA256.HashData(data)) };
        row.Id = Files.Save(row);
        return row;
    }

    public AppFileInfoToList FileInfo(StoredFileRow file) => new()
    {
        AppFileId = file.Id,
        Name = Path.GetFileNameWithoutExtension(file.Name),
        Extension = Path.GetExtension(file.Name),
        Size = file.Data.LongLength,
        MimeType = Path.GetExtension(file.Name).ToLowerInvariant() == ".pdf" ? "application/pdf" : "application/octet-stream"
    };

    /// <summary>Loads the seed: companies, numberings, VAT rates, reminder levels, user groups, users with their password and memberships.</summary>
    public static Store Load(string seedPath, IConfiguration config)
    {
        var store = new Store();
        var seed = JsonNode.Parse(File.ReadAllText(seedPath))!;
        T[] Read<T>(string name) => seed[name]?.Deserialize<T[]>(Json) ?? [];
        foreach (var c in Read<AppCompanyToEdit>("companies")) store.Of<AppCompanyToEdit>().Save(c);
        foreach (var n in Read<AppNumberingToEdit>("numberings")) store.Of<AppNumberingToEdit>().Save(n);
        foreach (var v in Read<VatToEdit>("vats")) store.Of<VatToEdit>().Save(v);
        foreach (var r in Read<RelanceParametresToEdit>("reminderLevels")) store.Of<RelanceParametresToEdit>().Save(r);
        foreach (var g in Read<AppUserGroupToEdit>("userGroups")) store.Of<AppUserGroupToEdit>().Save(g);
        foreach (var u in seed["users"]!.AsArray())
        {
            var user = u!.Deserialize<AppUserToEdit>(Json)!;
            int id = store.Of<AppUserToEdit>().Save(user);
            store.PasswordHashes[id] = HashPassword((string)u["password"]!);
            foreach (var m in u["memberships"]?.AsArray() ?? [])
                store.Memberships.Add(new Membership(id, (int)m!["companyId"]!, (int)m["groupId"]!));
        }
        store.LatestVersion = config["Update:LatestVersion"] ?? (string?)seed["latestVersion"] ?? store.LatestVersion;
        store.SetupUri = config["Update:SetupUri"];
        store.SetupHash = config["Update:SetupHash"];
        return store;
    }
}

public class StoredFileRow
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public byte[] Data { get; set; } = [];
    public string Hash { get; set; } = string.Empty;
}
