/*
 * Remote staging API stand-in (a test double, not the real service) for the library's tests. It
 * answers the requests that StagingRepositoryApiClient sends under /api/staging and those that
 * ModuleSetRepositoryApiClient sends under /api/moduleset, on 127.0.0.1 at the port given as its
 * first argument (else STAGING_API_STANDIN_PORT, else 14380). It accepts only Basic credentials
 * for the user name and password given as its second and third arguments (else
 * STAGING_API_STANDIN_USERNAME and STAGING_API_STANDIN_PASSWORD) and answers 401 otherwise. Its
 * data lives in memory for its lifetime.
 */
using System.Text;
using Prinerio.Storefront.Connector.Common.Staging;

string Setting(int index, string name, string fallback) =>
    args.Length > index ? args[index] : Environment.GetEnvironmentVariable(name) ?? fallback;

var port = Setting(0, "STAGING_API_STANDIN_PORT", "14380");
var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(
    $"{Setting(1, "STAGING_API_STANDIN_USERNAME", "staging")}:{Setting(2, "STAGING_API_STANDIN_PASSWORD", "staging")}"));

var documents = new List<Document>();
var processed = new HashSet<(int Id, string ProcessName)>();
var sets = new List<ModuleSet>();
var setsProcessed = new HashSet<(int Set, string Module)>();
var gate = new SemaphoreSlim(1);
var lastId = 0;

var builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
var app = builder.Build();

app.Use(async (context, next) =>
{
    if (context.Request.Headers.Authorization != $"Basic {credentials}")
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }

    await gate.WaitAsync();
    try
    {
        await next(context);
    }
    finally
    {
        gate.Release();
    }
});

string Text(HttpRequest request, string name) => request.Query[name].ToString();

int? Number(HttpRequest request, string name) => int.TryParse(Text(request, name), out var number) ? number : null;

bool Same(string left, string right) => string.Equals(left, right, StringComparison.OrdinalIgnoreCase);

// Pending: of the type and store, in the group and set where given, not yet marked for the process.
IEnumerable<Document> Pending(HttpRequest request)
{
    var type = (StagingType)Number(request, "stagingType").GetValueOrDefault();
    var group = Text(request, "group");
    var set = Number(request, "set");
    var storeId = Text(request, "storeId");
    var processName = Text(request, "processName").ToLowerInvariant();
    return documents.Where(d =>
        d.Type == type
        && Same(d.StoreId, storeId)
        && (group.Length == 0 || Same(d.Group, group))
        && (set == null || d.Set == set)
        && !processed.Contains((d.Id, processName)));
}

var staging = app.MapGroup("/api/staging");

staging.MapGet("/GetCount", (HttpRequest request) => Pending(request).Count().ToString());

staging.MapGet("/GetAll", (HttpRequest request) =>
{
    var skipToId = Number(request, "skipToId") ?? 0;
    return Results.Json(
        Pending(request)
            .Where(d => d.Id > skipToId)
            .OrderBy(d => d.Id)
            .Take(Number(request, "take") ?? int.MaxValue)
            .ToList(),
        new System.Text.Json.JsonSerializerOptions());
});

staging.MapPut("/MarkAsProcessed", (HttpRequest request) =>
{
    processed.Add((Number(request, "stagingDocumentId").GetValueOrDefault(), Text(request, "processName").ToLowerInvariant()));
    return Results.NoContent();
});

staging.MapDelete("/RemoveAllOfType", (HttpRequest request) =>
{
    var type = (StagingType)Number(request, "stagingType").GetValueOrDefault();
    var storeId = Text(request, "storeId");
    var removed = documents.Where(d => d.Type == type && Same(d.StoreId, storeId)).Select(d => d.Id).ToHashSet();
    documents.RemoveAll(d => removed.Contains(d.Id));
    processed.RemoveWhere(p => removed.Contains(p.Id));
    return Results.NoContent();
});

staging.MapPost("/Save", (Document document) =>
{
    var saved = document with { Id = ++lastId };
    documents.Add(saved);
    return saved.Id.ToString();
});

var moduleSets = app.MapGroup("/api/moduleset");

moduleSets.MapPost("/CreateSet", (HttpRequest request) =>
{
    var set = new ModuleSet(sets.Count + 1, Text(request, "group"));
    sets.Add(set);
    return set.Id.ToString();
});

moduleSets.MapPut("/MarkSetAsReadyForProcessing", (HttpRequest request) =>
{
    var id = Number(request, "set");
    sets.Where(s => s.Id == id).ToList().ForEach(s => s.Ready = true);
    return Results.NoContent();
});

moduleSets.MapPut("/MarkSetAsProcessed", (HttpRequest request) =>
{
    var id = Number(request, "set");
    var group = Text(request, "group");
    if (sets.Any(s => s.Id == id && Same(s.Group, group)))
    {
        setsProcessed.Add((id.Value, Text(request, "module").ToLowerInvariant()));
    }
    return Results.NoContent();
});

// The lowest ready set of the group that the module has not processed, or -1.
moduleSets.MapGet("/GetCurrentSet", (HttpRequest request) =>
{
    var group = Text(request, "group");
    var module = Text(request, "module").ToLowerInvariant();
    return (sets
        .Where(s => s.Ready && Same(s.Group, group) && !setsProcessed.Contains((s.Id, module)))
        .Select(s => (int?)s.Id)
        .Min() ?? -1).ToString();
});

Console.WriteLine($"Staging API stand-in listening on http://127.0.0.1:{port}/api/staging and /api/moduleset");
app.Run($"http://127.0.0.1:{port}");

record Document(int Id, string Key, string Data, StagingType Type, string StoreId, string Group, int Set);

class ModuleSet(int id, string group)
{
    public int Id { get; } = id;

    public string Group { get; } = group;

    public bool Ready { get; set; }
}
