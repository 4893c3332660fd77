// Plain stand-in for the command server (EmsCommandWeb) that the player, the monitor and the
// command-center library talk to. It is not that server: it serves only the routes those callers use,
// keeps its records (companies, display groups, displays) in memory and its files in a data folder, and
// executes no SQL. Any user name and password sign in. Binds to loopback: http://127.0.0.1:5080 unless
// --urls says otherwise; --data <folder> sets the data folder (default: data/ beside this program).
//   data/work, data/archive   FileOperations' work and archive folders (api/...)
//   data/audio/<DisplayID>/<AudioFileID>.wav   the audio queue: POST api/signage/audio?DisplayID=N adds one,
//                             POST api/signage/play?DisplayID=N[&AudioFileID=M] has the display play it
//   data/logs/<DisplayID>/    player log files;  data/analytics.jsonl   analytics entries
//   data/ping/<PlayerID>.txt  last status report; write RESTART or EXIT into <PlayerID>.reply for the next reply
//   data/pull/                the monitor's HTTP pull folder (api2/{folder}monitor/{file})
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Microsoft.AspNetCore.SignalR;

var builder = WebApplication.CreateBuilder(args);
if (builder.Configuration["urls"] == null) builder.WebHost.UseUrls("http://127.0.0.1:5080");
builder.Services.AddSignalR();
builder.Services.AddSingleton<Displays>();
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

var data = Path.GetFullPath(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data"));
string Dir(params string[] parts) { var d = Path.Combine([data, .. parts]); Directory.CreateDirectory(d); return d; }
string work = Dir("work"), archive = Dir("archive");
var hub = app.Services.GetRequiredService<IHubContext<SignageHub>>();
var displays = app.Services.GetRequiredService<Displays>();
var store = new Store();
var ok = new { Code = 0, Message = "SUCCESS" };
int audioID = Directory.GetFiles(Dir("audio"), "*.wav", SearchOption.AllDirectories)
    .Select(f => int.TryParse(Path.GetFileNameWithoutExtension(f), out var i) ? i : 0).DefaultIfEmpty(0).Max();

// A failed operation answers with its message as the body (the callers treat any body but "OK" as an error).
app.Use(async (ctx, next) =>
{
    try { await next(); }
    catch (Exception e) { ctx.Response.StatusCode = 500; await ctx.Response.WriteAsync(e.Message); }
});
app.MapHub<SignageHub>("/signagehub");

// ---- player: api/signage, api3/analytics ----
object AudioList(int displayID) => Directory.GetFiles(Dir("audio", displayID.ToString()), "*.wav")
    .Select(f => int.Parse(Path.GetFileNameWithoutExtension(f))).Order()
    .Select(id => new { ID = id, Filename = id + ".wav", Streaming = false }).ToArray();
app.MapGet("/api/signage/audioList", (int displayID) => new { ok.Code, ok.Message, Data = AudioList(displayID) });
app.MapGet("/api/signage/audio", (int audioFileID) =>
{
    var f = Directory.GetFiles(Dir("audio"), audioFileID + ".wav", SearchOption.AllDirectories).FirstOrDefault();
    return f == null ? Results.NotFound() : Results.File(f, "audio/wav");
});
app.MapGet("/api/signage/audioDequeue", (int displayID, int audioFileID) =>
{
    var f = Path.Combine(Dir("audio", displayID.ToString()), audioFileID + ".wav");
    if (!File.Exists(f)) return Results.Json(new { Code = 3, Message = "NOT FOUND" });
    File.Delete(f);
    return Results.Json(new { ok.Code, ok.Message, Data = AudioList(displayID) });
});
// Queues a WAV file (the request body) for a display; answers its AudioFileID.
app.MapPost("/api/signage/audio", async (int displayID, HttpRequest req) =>
{
    var id = Interlocked.Increment(ref audioID);
    using (var fs = File.Create(Path.Combine(Dir("audio", displayID.ToString()), id + ".wav"))) await req.Body.CopyToAsync(fs);
    return id.ToString();
});
// Tells a display to play its queue (AudioPlayback), or with AudioFileID to play that one file (AudioStream).
app.MapPost("/api/signage/play", async (int displayID, int? audioFileID) =>
{
    if (!displays.IsConnected(displayID)) return "NOT CONNECTED";
    if (audioFileID != null) await hub.Clients.Group("D" + displayID).SendAsync("AudioStream", displayID, audioFileID.Value);
    else await hub.Clients.Group("D" + displayID).SendAsync("AudioPlayback");
    return "OK";
});
app.MapGet("/api/signage/logs", (int displayID) => new
{
    ok.Code, ok.Message,
    Data = new DirectoryInfo(Dir("logs", displayID.ToString())).GetFiles()
        .Select(f => new { f.Name, Size = f.Length, LastModified = f.LastWriteTime }).ToArray()
});
app.MapPost("/api/signage/log/{name}", async (string name, int displayID, HttpRequest req) =>
{
    var body = req.HasFormContentType ? (await req.ReadFormAsync()).Files[0].OpenReadStream() : req.Body;
    using (var fs = File.Create(Path.Combine(Dir("logs", displayID.ToString()), Path.GetFileName(name)))) await body.CopyToAsync(fs);
    return ok;
});
app.MapPost("/api/signage/trigger", async (int displayID, string playlist) =>
{
    if (!displays.IsConnected(displayID)) return "NOT CONNECTED";
    await hub.Clients.Group("D" + displayID).SendAsync("TriggerPlaylist", displayID, playlist);
    return "OK";
});
app.MapPost("/api/signage/playItem", async (string playlist, string syncID) =>
{
    await hub.Clients.All.SendAsync("PlayItem", playlist, syncID);
    return "OK";
});
app.MapPost("/api3/analytics", async (HttpRequest req) =>
{
    var entry = JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync())!.ToJsonString();
    lock (store)
    {
        var file = Path.Combine(data, "analytics.jsonl");
        File.AppendAllLines(file, [entry]);
        return File.ReadLines(file).Count().ToString();
    }
});

// ---- library: base .../api ----
app.MapPost("/api/command", async (int displayID, HttpRequest req) =>
{
    var command = await new StreamReader(req.Body).ReadToEndAsync();
    if (!displays.IsConnected(displayID)) return "NOT CONNECTED";
    await hub.Clients.Group("D" + displayID).SendAsync("Command", displayID, command);
    return "OK";
});
app.MapGet("/api/publish", () => "OK");
app.MapPost("/api/audit", async (HttpRequest req) =>
{
    var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {await new StreamReader(req.Body).ReadToEndAsync()}";
    lock (store) File.AppendAllLines(Path.Combine(data, "audit.log"), [line]);
    return "OK";
});
foreach (var sql in new[] { "sqlfill", "sqlreaderfill", "sqlschema", "sqlid", "sqlexec", "sqlupdate" })
    app.MapPost("/api/" + sql, () => Results.Text("SQL is not executed by the command-server stand-in", statusCode: 501));

// FileOperations over the work folder (?Archive=True: the archive folder); paths are relative to it.
string Root(HttpRequest r) => r.Query["Archive"] == "True" ? archive : work;
string At(string root, string rel)
{
    var f = Path.GetFullPath(Path.Combine(root, rel ?? ""));
    return f.StartsWith(root) ? f : throw new InvalidOperationException("Outside the folder: " + rel);
}
string Rel(string full) => Path.GetRelativePath(work, full).Replace('\\', '/');
FileInfoJson Info(string f, bool checksum) =>
    File.Exists(f) ? new(Rel(f), "File", new FileInfo(f).Length, File.GetLastWriteTime(f), checksum ? BitConverter.ToString(MD5.HashData(File.ReadAllBytes(f))) : null)
    : Directory.Exists(f) ? new(null, "Directory", Directory.GetFiles(f).Length, Directory.GetLastWriteTime(f), null)
    : new(null, "Missing", 0, DateTime.Now, null);
Fdo FdoOf(string f)
{
    DateTime? from = null, till = null;
    if (File.Exists(f + "._meta"))
        foreach (var l in File.ReadAllLines(f + "._meta"))
        {
            var kv = l.Split('=', 2);
            if (kv.Length == 2 && DateTime.TryParse(kv[1], out var d)) { if (kv[0].Trim() == "ValidFrom") from = d; else if (kv[0].Trim() == "ValidTill") till = d; }
        }
    return new(Path.GetFileName(f), Rel(f), Directory.Exists(f) ? "Directory" : "File", Info(f, false), from, till);
}
void Duplicate(string f)
{
    if (Directory.Exists(f))
    {
        foreach (var x in Directory.GetFiles(f)) Duplicate(x);
        foreach (var x in Directory.GetDirectories(f)) Duplicate(x);
        return;
    }
    string dir = Path.GetDirectoryName(f)!, name = Path.GetFileNameWithoutExtension(f), ext = Path.GetExtension(f), to = f;
    for (int i = 1; File.Exists(to) || Directory.Exists(to); i++) to = Path.Combine(dir, $"{name} {i}{ext}");
    File.Copy(f, to);
}
string NewPath(HttpRequest r, string root) => At(root, r.Query["new"]);
var api = app.MapGroup("/api");
api.MapGet("/exist/{**path}", (string path, HttpRequest r) => File.Exists(At(Root(r), path)) ? "True" : "False");
api.MapGet("/direxist/{**path}", (string path, HttpRequest r) => Directory.Exists(At(Root(r), path)) ? "True" : "False");
api.MapGet("/delete/{**path}", (string path, HttpRequest r) => { File.Delete(At(Root(r), path)); return "OK"; });
api.MapGet("/deletedir/{**path}", (string path, HttpRequest r) => { Directory.Delete(At(Root(r), path), true); return "OK"; });
api.MapGet("/createdir/{**path}", (string path, HttpRequest r) => { Directory.CreateDirectory(At(Root(r), path)); return "OK"; });
api.MapGet("/read/{**path}", (string path, HttpRequest r) => Results.File(At(Root(r), path), "application/octet-stream"));
api.MapGet("/lines/{**path}", (string path) => string.Join("\n", File.ReadAllLines(At(work, path))));
api.MapGet("/duplicate/{**path}", (string path) => { Duplicate(At(work, path)); return "OK"; });
api.MapGet("/fdo/{**path}", (string path) =>
{
    var f = At(work, path);
    return File.Exists(f) && !f.EndsWith("._meta") || Directory.Exists(f) ? Results.Json(FdoOf(f)) : Results.Text("null", "application/json");
});
api.MapGet("/list/{**path}", (string? path, string? pattern) =>
{
    var d = At(work, path);
    return Directory.GetDirectories(d).Concat(Directory.GetFiles(d, string.IsNullOrEmpty(pattern) ? "*" : pattern)
        .Where(f => Path.GetExtension(f) != "._meta")).Select(FdoOf).ToList();
});
api.MapGet("/info/{**path}", (string path, bool? checksum) => Info(At(work, path), checksum == true));
api.MapGet("/copy2/{**path}", (string path, HttpRequest r) => { var to = NewPath(r, work); File.Copy(At(work, path), to, true); return Info(to, true); });
api.MapGet("/move/{**path}", (string path, HttpRequest r) => { File.Move(At(work, path), NewPath(r, work)); return "OK"; });
api.MapGet("/movedir/{**path}", (string path, HttpRequest r) => { Directory.Move(At(work, path), NewPath(r, work)); return "OK"; });
api.MapGet("/archive/{**path}", (string path, HttpRequest r) =>
{
    var to = NewPath(r, archive);
    Directory.CreateDirectory(Path.GetDirectoryName(to)!);
    Directory.Move(At(work, path), to);
    return "OK";
});
api.MapGet("/findinfo/{**path}", (string path, int displayGroupID, bool audio, HttpRequest r) =>
{
    string over = r.Query["path"];
    var dir = !string.IsNullOrEmpty(over) ? over : $"DISPLAY_GROUP_{displayGroupID}/{(audio ? "Audio" : "Media")}";
    return Info(At(work, Path.Combine(dir, path)), false);
});
api.MapPost("/{**path}", async (string path, HttpRequest r) =>
{
    var f = At(Root(r), path);
    Directory.CreateDirectory(Path.GetDirectoryName(f)!);
    using (var fs = File.Create(f)) await r.Body.CopyToAsync(fs);
    return "OK";
});

// ---- WebOperations: api2 JSON over records kept in memory ----
async Task<JsonObject> Body(HttpRequest r) => JsonNode.Parse(await new StreamReader(r.Body).ReadToEndAsync()) as JsonObject ?? new JsonObject();
int? Int(JsonObject o, string key) => o[key] is JsonValue v && v.TryGetValue<int>(out var i) ? i : null;
IEnumerable<JsonObject> OfCompany(List<JsonObject> list, JsonObject req) =>
    Int(req, "CompanyID") is int c ? list.Where(x => Int(x, "CompanyID") == c) : list;
object Login(string user) => new
{
    ApplicationUserID = 1, UserID = 1, UserName = user, FullName = user, ActiveCompanyID = 1, RoleID = "Admin",
    Companies = store.Companies
};
var api2 = app.MapGroup("/api2");
api2.MapPost("/test", () => new { ServerVersion = 1, SessionID = Guid.NewGuid().ToString() });
api2.MapPost("/login", async (HttpRequest r, HttpResponse resp) =>
{
    var user = (string?)(await Body(r))["Username"] ?? "";
    resp.Cookies.Append("session", Guid.NewGuid().ToString());
    return Login(user);
});
api2.MapPost("/isPublishToStagingEnabled", () => Login("user"));
api2.MapPost("/selectCompany", async (HttpRequest r) =>
{
    var id = Int(await Body(r), "CompanyID");
    var c = store.Companies.FirstOrDefault(x => x.ID == id);
    return c == null ? Results.NotFound() : Results.Json(new { CompanyID = c.ID, c.CompanyName });
});
foreach (var (kind, idKey, list) in new[] { ("group", "DisplayGroupID", store.Groups), ("display", "DisplayID", store.Displays) })
{
    api2.MapPost($"/{kind}s", async (HttpRequest r) => { var q = await Body(r); lock (store) return OfCompany(list, q).ToList(); });
    api2.MapPost($"/{kind}", async (HttpRequest r) =>
    {
        var id = Int(await Body(r), "ID");
        lock (store) return list.FirstOrDefault(x => Int(x, idKey) == id) is JsonObject o ? Results.Json(o) : Results.NotFound();
    });
    api2.MapPost($"/add{kind}", async (HttpRequest r) =>
    {
        var o = await Body(r);
        lock (store)
        {
            var id = list.Select(x => Int(x, idKey) ?? 0).DefaultIfEmpty(0).Max() + 1;
            o[idKey] = id;
            list.Add(o);
            return new { ID = id };
        }
    });
    api2.MapPost($"/update{kind}", async (HttpRequest r) =>
    {
        var o = await Body(r);
        lock (store)
        {
            var i = list.FindIndex(x => Int(x, idKey) == Int(o, idKey));
            if (i < 0) return Results.NotFound();
            list[i] = o;
            return Results.Ok();
        }
    });
    api2.MapPost($"/delete{kind}", async (HttpRequest r) =>
    {
        var id = Int(await Body(r), "ID");
        lock (store) return list.RemoveAll(x => Int(x, idKey) == id) > 0 ? Results.Ok() : Results.NotFound();
    });
}
api2.MapPost("/displaysInGroup", async (HttpRequest r) =>
{
    var id = Int(await Body(r), "ID");
    lock (store) return store.Displays.Where(x => Int(x, "DisplayGroupID") == id).ToList();
});
api2.MapPost("/schedulePublish", async (HttpRequest r) =>
{
    var q = await Body(r);
    lock (store)
    {
        var g = store.Groups.FirstOrDefault(x => Int(x, "DisplayGroupID") == Int(q, "DisplayGroupID"));
        if (g == null) return Results.NotFound();
        g["NextPublish"] = q["NextPublish"]?.DeepClone();
        return Results.Ok();
    }
});
// Approval: the groups and displays are sent as one pending file; approving it makes it the approved copy,
// and resetgroups puts the approved copy back in place of the working records.
api2.MapPost("/SendGroupsForApproval", () =>
{
    lock (store)
    {
        store.Pending = new(Copy(store.Groups), Copy(store.Displays), Path.Combine(Dir("work", "Approval"), $"approval_{DateTime.Now:yyyyMMddHHmmssfff}.json"));
        File.WriteAllText(store.Pending.File, JsonSerializer.Serialize(new { DisplayGroups = store.Pending.Groups, Displays = store.Pending.Displays }));
        return Results.Ok();
    }
});
api2.MapPost("/DisplayGroupApproval", () =>
{
    lock (store) return new
    {
        OldDisplays = store.Approved.Displays, NewDisplays = store.Pending?.Displays ?? [],
        OldDisplayGroups = store.Approved.Groups, NewDisplayGroups = store.Pending?.Groups ?? [],
        ApprovingFdo = store.Pending == null ? null : FdoOf(store.Pending.File)
    };
});
api2.MapPost("/ApproveDisplayGroup", async (HttpRequest r) =>
{
    var name = (string?)(await Body(r))["ApprovingFileName"];
    lock (store)
    {
        if (store.Pending == null || name == null || Path.GetFileName(name) != Path.GetFileName(store.Pending.File)) return Results.NotFound();
        store.Approved = store.Pending;
        store.Pending = null;
        return Results.Ok();
    }
});
api2.MapPost("/resetgroups", () =>
{
    lock (store)
    {
        store.Groups.Clear(); store.Groups.AddRange(Copy(store.Approved.Groups));
        store.Displays.Clear(); store.Displays.AddRange(Copy(store.Approved.Displays));
        return new { DisplayGroups = store.Groups, Displays = store.Displays };
    }
});
// A playlist (.ems, the EMSFile/PlayItem XML) with the file entry of each media file it names, from the group's Media folder.
api2.MapPost("/readPlaylist", async (HttpRequest r) =>
{
    var q = await Body(r);
    var group = Int(q, "DisplayGroupID") ?? 0;
    var file = (string?)q["PlaylistFile"] ?? "";
    var f = File.Exists(At(work, file)) ? At(work, file) : At(work, $"DISPLAY_GROUP_{group}/Playlist/{file}");
    if (!File.Exists(f)) return Results.NotFound();
    var xml = XDocument.Load(f);
    var ems = xml.Descendants("EMSFile").FirstOrDefault();
    return Results.Json(new
    {
        FileName = (string?)ems?.Element("FileName"), DisplayName = (string?)ems?.Element("DisplayName"), DisplayGroupID = group,
        FdoDict = xml.Descendants("PlayItem").Select(x => (string?)x.Element("FileName")).Where(x => !string.IsNullOrEmpty(x)).Distinct()
            .ToDictionary(x => x!, x => FdoOf(At(work, $"DISPLAY_GROUP_{group}/Media/{x}")))
    });
});
api2.MapPost("/listReports", () => store.Reports);

// ---- monitor: status report and HTTP pull ----
app.MapGet("/Ping.ashx", (HttpRequest r) =>
{
    string id = Path.GetFileName(r.Query["PlayerID"].ToString()), dir = Dir("ping"), reply = Path.Combine(dir, id + ".reply");
    File.WriteAllText(Path.Combine(dir, id + ".txt"), $"{DateTime.Now:s} {r.QueryString}");
    if (!File.Exists(reply)) return "OK";
    var text = File.ReadAllText(reply).Trim();
    File.Delete(reply);
    return text;
});
api2.MapGet("/{**path}", (string path) =>
    path.Contains("monitor/") && File.Exists(At(Dir("pull"), path)) ? Results.File(At(Dir("pull"), path), "application/octet-stream") : Results.NotFound());
api2.MapPost("/{**path}", async (string path, HttpRequest r) =>
{
    if (!path.Contains("monitor/")) return Results.NotFound();
    var f = At(Dir("pull"), path);
    Directory.CreateDirectory(Path.GetDirectoryName(f)!);
    using (var fs = File.Create(f)) await r.Body.CopyToAsync(fs);
    return Results.Text("OK");
});

app.Run();

static List<JsonObject> Copy(List<JsonObject> list) => list.Select(x => (JsonObject)x.DeepClone()).ToList();

record FileInfoJson(string? FullPath, string InfoType, long Length, DateTime LastWriteTime, string? Checksum);
record Fdo(string DisplayName, string FullPath, string Type, FileInfoJson FileInfo, DateTime? ValidFrom, DateTime? ValidTill);
record Company(int ID, string CompanyName);
record Snapshot(List<JsonObject> Groups, List<JsonObject> Displays, string? File);

class Store
{
    public List<Company> Companies = [new(1, "Company")];
    public List<JsonObject> Groups = [], Displays = [], Reports = [];
    public Snapshot Approved = new([], [], null);
    public Snapshot? Pending;
}

// Displays that joined the hub with Connect(DisplayID), by connection.
class Displays
{
    readonly System.Collections.Concurrent.ConcurrentDictionary<string, int> byConnection = new();
    public void Add(string connection, int displayID) => byConnection[connection] = displayID;
    public void Remove(string connection) => byConnection.TryRemove(connection, out _);
    public bool IsConnected(int displayID) => byConnection.Values.Contains(displayID);
}

class SignageHub(Displays displays) : Hub
{
    public async Task Connect(int displayID)
    {
        // in the group before it counts as connected: a command sent once it counts reaches it
        await Groups.AddToGroupAsync(Context.ConnectionId, "D" + displayID);
        displays.Add(Context.ConnectionId, displayID);
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        displays.Remove(Context.ConnectionId);
        return base.OnDisconnectedAsync(exception);
    }
}
