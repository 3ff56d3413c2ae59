// Stand-in for the plugin's server, in memory: the whitelist from the file given with --whitelist,
// deaths, completed runs, each player's highest tier and the hall of fame page. Requests for the
// plugin's addresses reach it through the proxy setting. A player's name is their Steam id.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;

var app = WebApplication.Create(args);
var deaths = new ConcurrentQueue<Dictionary<string, string>>();
var runs = new ConcurrentQueue<Dictionary<string, string>>();

app.MapGet("/modWhitelist/", () => Results.Text(File.ReadAllText(app.Configuration["whitelist"]), "application/json"));

var api = app.MapGroup("/ultranightmare");
api.MapGet("/getMaxRadiance/{steamId}", (string steamId) =>
    new { maxRadiance = runs.Where(r => r["steamId"] == steamId).Select(r => int.Parse(r["radiance"])).DefaultIfEmpty(-1).Max() });
api.MapGet("/deaths/{steamId}/{scene}/{difficulty}/{radiance}", (string steamId, string scene, string difficulty, string radiance) =>
    deaths.Where(d => d["steamId"] != steamId && d["levelId"] == scene && d["difficulty"] == difficulty && d["radiance"] == radiance)
        .Select(d => new
        {
            x = float.Parse(d["X"], CultureInfo.InvariantCulture),
            y = float.Parse(d["Y"], CultureInfo.InvariantCulture),
            z = float.Parse(d["Z"], CultureInfo.InvariantCulture),
            steamId = d["steamId"],
            levelId = d["levelId"],
            deathDate = DateTimeOffset.FromUnixTimeSeconds(long.Parse(d["deathDate"])).ToString("o"),
            killedBy = d["killedBy"],
            steamUsername = d["steamId"]
        }));
api.MapPost("/registerDeath/", async (HttpRequest request) => deaths.Enqueue(await Form(request)));
api.MapPost("/registerCompletedRun/", async (HttpRequest request) => runs.Enqueue(await Form(request)));

// Completed runs made with whitelisted mods only.
string[] columns = { "steamId", "difficulty", "radiance", "time", "style", "saveType", "pRanksRequired", "completionDate" };
api.MapGet("/leaderboards/", () => Results.Content("<html><body><h1>Hall of Fame</h1><table><tr><th>" + string.Join("</th><th>", columns) + "</th></tr>"
    + string.Concat(runs.Where(r => r["usedWhitelistedMods"] == "True")
        .Select(r => "<tr><td>" + string.Join("</td><td>", columns.Select(c => WebUtility.HtmlEncode(r.GetValueOrDefault(c)))) + "</td></tr>"))
    + "</table></body></html>", "text/html"));

app.Run();

static async Task<Dictionary<string, string>> Form(HttpRequest request) =>
    (await request.ReadFormAsync()).ToDictionary(f => f.Key, f => f.Value.ToString());
