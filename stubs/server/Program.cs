// Stand-in for the game's web server: remote config, promo image, progress sync and A/B test records.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using BlowFishCS;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// Serves a game backend in memory: the JSON file named by --config (else config.json beside the
// binary), one generated 16x16 white PNG for any image name, a progress sync route and A/B
// records. Sync bodies and answers are Blowfish ECB under the lowercase hex SHA-1 of the syncid
// query value, and all state changes under the gate lock. Upload merges: arrays gain missing
// items, hints change unless HintsIgnore, counters keep the larger value, flags are ORed, and the
// earliest nonzero firstLaunchTime wins. A reset marks the syncid's other devices, whose next
// download_full carries serverProgressReseted.
const int HintsIgnore = -888;
string[] flags = { "gameCompleted", "removedAds", "advancedPackShown", "masterPackUnlocked",
    "treasuryOpened", "grannyUnlocked", "analyticsDisabled" };

var configPath = Path.Combine(AppContext.BaseDirectory, "config.json");
int ci = Array.IndexOf(args, "--config");
if (ci >= 0 && ci + 1 < args.Length) configPath = Path.GetFullPath(args[ci + 1]);

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

var gate = new object();
var progress = new Dictionary<string, JObject>();
var devices = new Dictionary<string, HashSet<string>>();
var pendingReset = new Dictionary<string, HashSet<string>>();
var records = new JArray();
byte[] png = BlankPng(16, 16);

app.Use(async (ctx, next) =>
{
    await next();
    Console.WriteLine($"{ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}");
});

const string configDir = "/services/projects/hex.nd/data/v1/config/{platform}";
app.MapGet(configDir + "/config.json", () => Results.Text(File.ReadAllText(configPath), "application/json"));
app.MapGet(configDir + "/{image}.png", () => Results.Bytes(png, "image/png"));

app.MapPost("/services/progress/reg_progress.php", async (HttpRequest req) =>
{
    string syncId = req.Query["syncid"].ToString();
    var body = new MemoryStream();
    await req.Body.CopyToAsync(body);
    var bf = new BlowFish(Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(syncId))));
    JObject sync;
    try { sync = JObject.Parse(Encoding.UTF8.GetString(bf.Decrypt_ECB(body.ToArray()))); }
    catch (JsonException) { return Results.BadRequest(); }

    string method = (string?)sync["method"] ?? "";
    string device = (string?)sync["syncInfoDO"]?["d"] ?? "";
    var sent = sync["syncProgressDO"] as JObject ?? new JObject();
    var answer = new JObject { ["resultCode"] = 0 };
    lock (gate)
    {
        if (!progress.TryGetValue(syncId, out var stored))
        {
            progress[syncId] = stored = Fresh((string?)sync["syncInfoDO"]?["u"]);
            devices[syncId] = new HashSet<string>();
            pendingReset[syncId] = new HashSet<string>();
        }
        devices[syncId].Add(device);
        switch (method)
        {
            case "download_full":
            case "download_hints":
                var copy = (JObject)stored.DeepClone();
                if (method == "download_full" && pendingReset[syncId].Remove(device))
                    copy["serverProgressReseted"] = true;
                answer["syncProgressDO"] = copy;
                break;
            case "upload":
                Merge(stored, sent);
                break;
            case "reset_progress":
                var reset = Fresh((string?)stored["serverUserId"]);
                foreach (var p in sent.Properties())
                    if (p.Value.Type != JTokenType.Null && p.Name is not ("completedLevels" or "treasuries"
                        or "grannyProgress" or "serverUserId" or "serverProgressReseted"))
                        reset[p.Name] = p.Value;
                progress[syncId] = reset;
                pendingReset[syncId].UnionWith(devices[syncId].Where(d => d != device));
                break;
            default:
                answer["resultCode"] = 1;
                break;
        }
    }
    return Results.Bytes(bf.Encrypt_ECB(Encoding.UTF8.GetBytes(answer.ToString(Formatting.None))),
        "application/octet-stream");
});

app.MapGet("/services/ab_tests/reg_ab_user.php", (HttpRequest req) => Record(req, "user"));
app.MapGet("/services/ab_tests/reg_ab_event.php", (HttpRequest req) => Record(req, "event"));
app.MapGet("/services/ab_tests/records", () =>
{
    lock (gate) return Results.Text(records.ToString(Formatting.None), "application/json");
});

app.Run();

string Record(HttpRequest req, string kind)
{
    var rec = new JObject();
    foreach (var kv in req.Query) rec[kv.Key] = kv.Value.ToString();
    rec["kind"] = kind;
    lock (gate) records.Add(rec);
    return "ok";
}

JObject Fresh(string? userId) => new JObject
{
    ["completedLevels"] = new JArray(), ["grannyProgress"] = new JObject(), ["treasuries"] = new JArray(),
    ["gameCompleted"] = false, ["hints"] = HintsIgnore, ["removedAds"] = false, ["advancedPackShown"] = false,
    ["masterPackUnlocked"] = false, ["treasuryOpened"] = false, ["grannyUnlocked"] = false,
    ["analyticsDisabled"] = false, ["firstLaunchTime"] = 0L, ["purchasesCount"] = 0, ["circleBestScores"] = 0,
    ["serverProgressReseted"] = false, ["serverUserId"] = userId,
};

void Merge(JObject stored, JObject sent)
{
    foreach (var key in new[] { "completedLevels", "treasuries" })
        if (sent[key] is JArray items)
            foreach (var item in items)
                if (!((JArray)stored[key]!).Any(x => JToken.DeepEquals(x, item))) ((JArray)stored[key]!).Add(item);
    if (sent["grannyProgress"] is JObject granny)
        foreach (var p in granny.Properties()) stored["grannyProgress"]![p.Name] = p.Value;
    long hints = Num(sent["hints"], HintsIgnore);
    if (hints != HintsIgnore) stored["hints"] = hints;
    foreach (var key in new[] { "circleBestScores", "purchasesCount" })
    {
        long v = Num(sent[key], HintsIgnore);
        if (v != HintsIgnore && v > Num(stored[key], 0)) stored[key] = v;
    }
    foreach (var key in flags)
        stored[key] = Num(stored[key], 0) != 0 || Num(sent[key], 0) != 0;
    long first = Num(sent["firstLaunchTime"], 0), had = Num(stored["firstLaunchTime"], 0);
    if (first != 0 && (had == 0 || first < had)) stored["firstLaunchTime"] = first;
}

static long Num(JToken? t, long missing) => t?.Type switch
{
    JTokenType.Integer or JTokenType.Float => t.Value<long>(),
    JTokenType.Boolean => t.Value<bool>() ? 1 : 0,
    _ => missing,
};

static byte[] BlankPng(int width, int height)
{
    var raw = new byte[height * (1 + width * 4)];
    for (int i = 0; i < raw.Length; i++) raw[i] = (byte)(i % (1 + width * 4) == 0 ? 0 : 255);
    var idat = new MemoryStream();
    using (var z = new ZLibStream(idat, CompressionLevel.Optimal, leaveOpen: true)) z.Write(raw);
    var ihdr = new byte[13];
    System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(ihdr, width);
    System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), height);
    ihdr[8] = 8; ihdr[9] = 6; // 8-bit RGBA, white opaque pixels
    var png = new MemoryStream();
    png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
    Chunk(png, "IHDR", ihdr);
    Chunk(png, "IDAT", idat.ToArray());
    Chunk(png, "IEND", Array.Empty<byte>());
    return png.ToArray();
}

static void Chunk(Stream s, string type, byte[] data)
{
    var head = new byte[8];
    System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(head, data.Length);
    Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
    s.Write(head);
    s.Write(data);
    var tail = new byte[4];
    System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(tail, Crc32([.. head[4..], .. data]));
    s.Write(tail);
}

static uint Crc32(byte[] bytes)
{
    uint crc = 0xFFFFFFFF;
    foreach (byte b in bytes)
    {
        crc ^= b;
        for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
    }
    return ~crc;
}
