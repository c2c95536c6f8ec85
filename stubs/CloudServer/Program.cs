// Stand-in of the cloud server that both parts talk to, which cannot be had here: WebDAV under
// /remote.php/webdav on a stored folder (one sub-folder a user), status.php, the OCS user and share
// calls and avatars, bound to 127.0.0.1. It stands in for the desktop client's notification server as
// well: /Account/Login signs in with a cookie and the SignalR hub /FileNotificationHub sends each
// WebDAV change to the user's connections.
// Usage: CloudServer <port> <folder> <user:password>...
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;
using System.Xml.Linq;

int port = int.Parse(args[0]);
string root = Path.GetFullPath(args[1]);
var users = args.Skip(2).Select(a => a.Split(':', 2)).ToDictionary(a => a[0], a => a[1]);
const long QuotaTotal = 1L << 30;
XNamespace d = "DAV:", oc = "http://owncloud.org/ns";
var fileIds = new ConcurrentDictionary<string, string>();
var properties = new ConcurrentDictionary<string, ConcurrentDictionary<XName, string>>();
var shares = new ConcurrentDictionary<string, List<int>>();
var signIns = new ConcurrentDictionary<string, string>();
const string SignInCookie = ".AspNetCore.Identity.Application";
int nextId = 0, nextShare = 0, nextOperation = 0;

var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
builder.Logging.ClearProviders();
builder.Services.AddSignalR();
var app = builder.Build();
var hub = app.Services.GetRequiredService<IHubContext<FileNotificationHub>>();

string User(HttpContext c)
{
    string header = c.Request.Headers.Authorization;
    if (header == null || !header.StartsWith("Basic ")) return null;
    var pair = Encoding.Latin1.GetString(Convert.FromBase64String(header.Substring(6))).Split(':', 2);
    return pair.Length == 2 && users.TryGetValue(pair[0], out var password) && password == pair[1] ? pair[0] : null;
}

IResult Ocs(int httpStatus, string status, int code, string message, XElement data = null) =>
    Results.Text(new XDocument(new XElement("ocs",
        new XElement("meta", new XElement("status", status), new XElement("statuscode", code), new XElement("message", message)),
        data ?? new XElement("data"))).ToString(), "text/xml", Encoding.UTF8, httpStatus);

IResult Unauthorized() => Ocs(401, "failure", 997, "Current user is not logged in");

string UserRoot(string user) => Directory.CreateDirectory(Path.Combine(root, user)).FullName;

string Local(string user, string path)
{
    string userRoot = UserRoot(user);
    string full = Path.GetFullPath(Path.Combine(userRoot, (path ?? "").Trim('/')));
    return full == userRoot || full.StartsWith(userRoot + Path.DirectorySeparatorChar) ? full : null;
}

long Used(string folder) => new DirectoryInfo(folder).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);

string ItemPath(string user, string full) => "/" + Path.GetRelativePath(UserRoot(user), full).Replace('\\', '/');

Task Notify(string user, NotiFileSyncType type, string full, string old = null) =>
    hub.Clients.Group(user).SendAsync("SendClientFileNoti", JsonSerializer.Serialize(new[] { new
    {
        OperationID = Interlocked.Increment(ref nextOperation), Email = user, FileSyncType = (int)type,
        FilePathByName = ItemPath(user, full), ActionDate = DateTime.Now, SyncState = 2,
        FileOldPathByName = old == null ? null : ItemPath(user, old), ApplicationUserId = user,
    } }));

string FileId(string full) => fileIds.GetOrAdd(full, _ => Interlocked.Increment(ref nextId).ToString("D8"));

app.MapGet("/status.php", () => Results.Json(new
{
    installed = true, maintenance = false, needsDbUpgrade = false,
    version = "10.0.0.0", versionstring = "10.0.0", edition = "", productname = "RenraRio",
}));

app.MapGet("/ocs/v1.php/cloud/users/{id}", (HttpContext c, string id) =>
{
    string user = User(c);
    if (user == null) return Unauthorized();
    if (user != id) return Ocs(404, "failure", 998, "The requested user could not be found");
    long used = Used(UserRoot(user));
    return Ocs(200, "ok", 100, "OK", new XElement("data",
        new XElement("enabled", "true"), new XElement("id", user), new XElement("storageLocation", UserRoot(user)),
        new XElement("lastLogin", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()), new XElement("backend", "Database"),
        new XElement("quota", new XElement("free", QuotaTotal - used), new XElement("used", used), new XElement("total", QuotaTotal),
            new XElement("relative", Math.Round(100.0 * used / QuotaTotal, 2)), new XElement("quota", QuotaTotal)),
        new XElement("email", user + "@localhost"), new XElement("displayname", user),
        new XElement("groups", new XElement("element", "users")), new XElement("language", "en")));
});

app.MapPost("/ocs/v2.php/apps/files_sharing/api/v1/shares", (HttpContext c) =>
{
    string user = User(c);
    if (user == null) return Unauthorized();
    var q = c.Request.Query;
    string path = "/" + q["path"].ToString().Trim('/');
    string full = Local(user, path);
    if (full == null || (!File.Exists(full) && !Directory.Exists(full)))
        return Ocs(404, "failure", 404, "Wrong path, file/folder doesn't exist");
    int shareType = int.Parse(q["shareType"].FirstOrDefault() ?? "3");
    int id = Interlocked.Increment(ref nextShare);
    string token = Guid.NewGuid().ToString("N").Substring(0, 15);
    shares.AddOrUpdate(full, _ => new List<int> { shareType }, (_, l) => { lock (l) l.Add(shareType); return l; });
    return Ocs(200, "ok", 200, "OK", new XElement("data",
        new XElement("id", id), new XElement("share_type", shareType), new XElement("uid_owner", user),
        new XElement("displayname_owner", user), new XElement("permissions", q["permissions"].FirstOrDefault() ?? "1"),
        new XElement("stime", DateTimeOffset.UtcNow.ToUnixTimeSeconds()), new XElement("token", token),
        new XElement("path", path), new XElement("item_type", Directory.Exists(full) ? "folder" : "file"),
        new XElement("file_target", path), new XElement("share_with", q["shareWith"].ToString()),
        new XElement("url", $"{c.Request.Scheme}://{c.Request.Host}/s/{token}")));
});

app.MapPost("/Account/Login", async (HttpContext c) =>
{
    var form = await c.Request.ReadFormAsync();
    if (!users.TryGetValue(form["Email"].ToString(), out var password) || password != form["Password"]) return Results.Unauthorized();
    string token = Guid.NewGuid().ToString("N");
    signIns[token] = form["Email"].ToString();
    c.Response.Cookies.Append(SignInCookie, token, new CookieOptions { Path = "/", HttpOnly = true });
    return Results.Ok();
});

app.Use(async (c, next) =>
{
    if (c.Request.Path.StartsWithSegments("/FileNotificationHub"))
    {
        if (!c.Request.Cookies.TryGetValue(SignInCookie, out string token) || !signIns.TryGetValue(token, out string user))
        {
            c.Response.StatusCode = 401;
            return;
        }
        c.Items["user"] = user;
    }
    await next();
});
app.MapHub<FileNotificationHub>("/FileNotificationHub");

app.MapGet("/avatar/{user}/{size:int}", (int size) => Results.Bytes(Avatar.Png(Math.Clamp(size, 1, 512)), "image/png"));

app.Map("/remote.php/webdav/{**path}", async (HttpContext c, string path) =>
{
    string user = User(c);
    if (user == null)
    {
        c.Response.Headers.WWWAuthenticate = "Basic realm=\"RenraRio\"";
        return Results.StatusCode(401);
    }
    string full = Local(user, path);
    if (full == null) return Results.StatusCode(403);
    bool isFile = File.Exists(full), isDir = Directory.Exists(full);
    switch (c.Request.Method.ToUpperInvariant())
    {
        case "PROPFIND":
            if (!isFile && !isDir) return Results.NotFound();
            var items = new List<string> { full };
            // RFC 4918 treats a PROPFIND with no Depth header, or with Depth infinity, as covering
            // the whole subtree. This stub lists only the item and its direct children for any
            // value other than "0".
            if (isDir && c.Request.Headers["Depth"] != "0") items.AddRange(Directory.EnumerateFileSystemEntries(full));
            long available = QuotaTotal - Used(UserRoot(user));
            // The request body is never read, so every PROPFIND returns the same property set. RFC
            // 4918 servers instead return only the properties asked for and report unknown ones in
            // a 404 propstat.
            var multistatus = new XElement(d + "multistatus", new XAttribute(XNamespace.Xmlns + "d", d), new XAttribute(XNamespace.Xmlns + "oc", oc),
                items.Select(i => Describe(user, i, available)));
            return Results.Text(multistatus.ToString(), "application/xml", Encoding.UTF8, 207);
        case "PROPPATCH":
            if (!isFile && !isDir) return Results.NotFound();
            var body = XDocument.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync());
            var stored = properties.GetOrAdd(FileId(full), _ => new ConcurrentDictionary<XName, string>());
            // Only d:set instructions are applied. d:remove entries are ignored and left out of
            // the reply, whereas RFC 4918 has them delete the property.
            var set = body.Root.Elements(d + "set").SelectMany(s => s.Elements(d + "prop").Elements()).ToList();
            foreach (var p in set) stored[p.Name] = p.Value;
            return Results.Text(new XElement(d + "multistatus", new XElement(d + "response", new XElement(d + "href", Href(user, full)),
                new XElement(d + "propstat", new XElement(d + "prop", set.Select(p => new XElement(p.Name))),
                    new XElement(d + "status", "HTTP/1.1 200 OK")))).ToString(), "application/xml", Encoding.UTF8, 207);
        case "MKCOL":
            if (isFile || isDir) return Results.StatusCode(405);
            if (!Directory.Exists(Path.GetDirectoryName(full))) return Results.StatusCode(409);
            Directory.CreateDirectory(full);
            await Notify(user, NotiFileSyncType.Created, full);
            return Results.StatusCode(201);
        case "PUT":
            if (isDir) return Results.StatusCode(405);
            if (!Directory.Exists(Path.GetDirectoryName(full))) return Results.StatusCode(409);
            using (var file = File.Create(full)) await c.Request.Body.CopyToAsync(file);
            await Notify(user, isFile ? NotiFileSyncType.Changed : NotiFileSyncType.Created, full);
            return Results.StatusCode(isFile ? 204 : 201);
        case "GET":
            return isFile ? Results.File(full, Mime(full)) : Results.NotFound();
        case "DELETE":
            if (isDir) Directory.Delete(full, true);
            else if (isFile) File.Delete(full);
            else return Results.NotFound();
            await Notify(user, NotiFileSyncType.Deleted, full);
            return Results.StatusCode(204);
        case "COPY":
        case "MOVE":
            if (!isFile && !isDir) return Results.NotFound();
            string target = Local(user, Uri.UnescapeDataString(new Uri(c.Request.Headers["Destination"]).AbsolutePath).Substring("/remote.php/webdav".Length));
            if (target == null || target == full) return Results.StatusCode(403);
            if (!Directory.Exists(Path.GetDirectoryName(target))) return Results.StatusCode(409);
            bool exists = File.Exists(target) || Directory.Exists(target);
            if (exists && c.Request.Headers["Overwrite"] == "F") return Results.StatusCode(412);
            if (Directory.Exists(target)) Directory.Delete(target, true);
            else if (File.Exists(target)) File.Delete(target);
            bool move = c.Request.Method.Equals("MOVE", StringComparison.OrdinalIgnoreCase);
            if (isFile && move) File.Move(full, target);
            else if (isFile) File.Copy(full, target);
            else if (move) Directory.Move(full, target);
            else CopyFolder(full, target);
            if (move && fileIds.TryRemove(full, out string id)) fileIds[target] = id;
            await Notify(user, !move ? NotiFileSyncType.Copied
                : Path.GetDirectoryName(full) == Path.GetDirectoryName(target) ? NotiFileSyncType.Renamed : NotiFileSyncType.Moved, target, full);
            return Results.StatusCode(exists ? 204 : 201);
        default:
            return Results.StatusCode(405);
    }
});

app.Run();

string Href(string user, string full)
{
    string relative = ItemPath(user, full).Substring(1);
    string escaped = relative == "." ? "" : string.Join("/", relative.Split('/').Select(Uri.EscapeDataString));
    return "/remote.php/webdav/" + escaped + (Directory.Exists(full) && escaped != "" ? "/" : "");
}

XElement Describe(string user, string full, long available)
{
    bool dir = Directory.Exists(full);
    string id = FileId(full);
    long size = dir ? Used(full) : new FileInfo(full).Length;
    DateTime modified = dir ? Directory.GetLastWriteTimeUtc(full) : File.GetLastWriteTimeUtc(full);
    var prop = new XElement(d + "prop",
        new XElement(d + "getlastmodified", modified.ToString("R")),
        new XElement(d + "getetag", $"\"{id}{modified.Ticks:x}\""),
        new XElement(d + "resourcetype", dir ? new XElement(d + "collection") : null),
        new XElement(oc + "fileid", id), new XElement(oc + "id", id + "ocrenrario"), new XElement(oc + "size", size),
        new XElement(oc + "owner-id", user), new XElement(oc + "owner-display-name", user));
    if (dir)
    {
        prop.Add(new XElement(d + "quota-used-bytes", size), new XElement(d + "quota-available-bytes", available));
    }
    else
    {
        prop.Add(new XElement(d + "getcontentlength", size), new XElement(d + "getcontenttype", Mime(full)));
    }
    if (shares.TryGetValue(full, out var types))
        lock (types) prop.Add(new XElement(oc + "share-types", types.Distinct().Select(t => new XElement(oc + "share-type", t))));
    var stored = properties.GetOrAdd(id, _ => new ConcurrentDictionary<XName, string>());
    prop.Add(new XElement(oc + "favorite", stored.TryGetValue(oc + "favorite", out string favorite) ? favorite : "0"));
    prop.Add(stored.Where(p => p.Key != oc + "favorite").Select(p => new XElement(p.Key, p.Value)));
    return new XElement(d + "response", new XElement(d + "href", Href(user, full)),
        new XElement(d + "propstat", prop, new XElement(d + "status", "HTTP/1.1 200 OK")));
}

static string Mime(string file) =>
    new Microsoft.AspNetCore.StaticFiles.FileExtensionContentTypeProvider().TryGetContentType(file, out string type) ? type : "application/octet-stream";

static void CopyFolder(string source, string target)
{
    Directory.CreateDirectory(target);
    foreach (string file in Directory.GetFiles(source)) File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
    foreach (string folder in Directory.GetDirectories(source)) CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
}

/// <summary>The numbers of the desktop client's Constants.NotiFileSyncType.</summary>
enum NotiFileSyncType { Created = 1, Changed = 2, Deleted = 3, Renamed = 4, Moved = 5, Copied = 6 }

/// <summary>The notification hub: each signed-in connection joins its user's group.</summary>
class FileNotificationHub : Hub
{
    public override Task OnConnectedAsync() =>
        Groups.AddToGroupAsync(Context.ConnectionId, (string)Context.GetHttpContext().Items["user"]);
}

/// <summary>A square grey PNG of the asked size.</summary>
static class Avatar
{
    public static byte[] Png(int size)
    {
        var raw = new MemoryStream();
        using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            for (int y = 0; y < size; y++)
            {
                z.WriteByte(0);
                for (int x = 0; x < size; x++) z.Write(new byte[] { 0x9e, 0x9e, 0x9e });
            }
        var png = new MemoryStream();
        png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
        var header = new byte[13];
        BigEndian(header, 0, size);
        BigEndian(header, 4, size);
        header[8] = 8; header[9] = 2;
        Chunk(png, "IHDR", header);
        Chunk(png, "IDAT", raw.ToArray());
        Chunk(png, "IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    private static void BigEndian(byte[] buffer, int offset, int value)
    {
        for (int i = 0; i < 4; i++) buffer[offset + i] = (byte)(value >> (24 - 8 * i));
    }

    private static void Chunk(Stream png, string type, byte[] data)
    {
        var bytes = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        var number = new byte[4];
        BigEndian(number, 0, data.Length);
        png.Write(number);
        png.Write(bytes);
        uint crc = 0xFFFFFFFF;
        foreach (byte b in bytes)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
        }
        BigEndian(number, 0, (int)~crc);
        png.Write(number);
    }
}
