// Stands in for the RenmeNex server: check-in, lookups and form submission behind a bearer token.
using System.Text.Json;
using System.Text.Json.Nodes;

public record SubmitFormRequest(string FormType, string CompletionStatus, DateTime? CreationDate, DateTime? CompletionDate, string FormJson);
public record CheckInRequest(string AppVersion, string Platform, string DeviceModel);
public record StoredForm(int Id, string FormType, string CompletionStatus, DateTime? CreationDate, DateTime? CompletionDate, string FormJson, int? AssessmentId);

/// The server's state: lookups (from the data file, Assessments grows) and the forms it has taken.
public class RenmeNexStore(Dictionary<string, JsonArray> lookups)
{
    public Dictionary<string, JsonArray> Lookups { get; } = new(lookups, StringComparer.OrdinalIgnoreCase);
    public List<StoredForm> Forms { get; } = [];

    public StoredForm Add(SubmitFormRequest r, int? suId)
    {
        lock (this)
        {
            int? assessmentId = null;
            if (suId is int su)
            {
                var rows = Lookups["Assessments"];
                assessmentId = rows.Select(a => (int)a["Id"]).DefaultIfEmpty(1000).Max() + 1;
                var date = r.CreationDate is { } d && d != default ? d : new DateTime(DateTime.Today.Ticks);
                rows.Add(new JsonObject { ["Id"] = assessmentId, ["SUId"] = su, ["AssessmentDate"] = date });
            }
            var form = new StoredForm(Forms.Count + 1, r.FormType, r.CompletionStatus, r.CreationDate, r.CompletionDate, r.FormJson, assessmentId);
            Forms.Add(form);
            return form;
        }
    }
}

public static class RenmeNexApi
{
    public static WebApplication Build(string[] args)
    {
        var dir = Path.GetDirectoryName(typeof(RenmeNexApi).Assembly.Location);
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = dir });
        var dataFile = Path.Combine(dir, builder.Configuration["RenmeNex:DataFile"] ?? "Data/lookups.json");
        var lookups = JsonSerializer.Deserialize<Dictionary<string, JsonArray>>(File.ReadAllText(dataFile), new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip });
        builder.Services.AddSingleton(new RenmeNexStore(lookups));
        var app = builder.Build();
        var store = app.Services.GetRequiredService<RenmeNexStore>();

        app.Use(async (ctx, next) =>
        {
            if (!TokenValid(ctx.Request.Headers.Authorization.ToString()))
            {
                ctx.Response.StatusCode = 401;
                return;
            }
            await next();
        });

        app.MapPost("api/Lookups/CheckIn", (CheckInRequest r, IConfiguration config) =>
        {
            var current = config["RenmeNex:CurrentAppVersion"];
            var ok = string.Equals(r?.AppVersion?.Trim(), current, StringComparison.OrdinalIgnoreCase);
            return Results.Ok(new
            {
                isCurrentVersion = ok,
                currentVersion = current,
                message = ok ? "Your app is up to date." : $"Version {current} is available; please update the app (you have {r?.AppVersion ?? "an unknown version"})."
            });
        });

        app.MapGet("api/Lookups/{endpoint}", (string endpoint) =>
        {
            lock (store)
                return store.Lookups.TryGetValue(endpoint, out var rows) ? Results.Text(rows.ToJsonString(), "application/json") : Results.NotFound();
        });

        app.MapPost("api/FormSync/SubmitForm", (SubmitFormRequest r) =>
        {
            if (string.IsNullOrWhiteSpace(r?.FormType) || string.IsNullOrWhiteSpace(r.FormJson))
                return Results.BadRequest(new { message = "FormType and FormJson are required." });
            var isAssessment = r.FormType.Equals("assessment", StringComparison.OrdinalIgnoreCase);
            int? suId = null;
            try
            {
                using var doc = JsonDocument.Parse(r.FormJson);
                if (isAssessment)
                    suId = Prop(Prop(Prop(doc.RootElement, "ServiceUserSection"), "ServiceUser"), "Id") is { ValueKind: JsonValueKind.Number } id && id.TryGetInt32(out var i) ? i : 0;
            }
            catch (JsonException) { return Results.BadRequest(new { message = "FormJson is not JSON." }); }
            var form = store.Add(r, suId);
            app.Logger.LogInformation("Form {Id} ({Type}) received{Extra}", form.Id, form.FormType, isAssessment ? $": assessment {form.AssessmentId} for service user {suId}" : "");
            return isAssessment ? Results.Ok(new { assessmentId = form.AssessmentId }) : Results.Ok(new { formId = form.Id, received = true });
        });
        return app;
    }

    static JsonElement Prop(JsonElement e, string name) =>
        e.ValueKind == JsonValueKind.Object ? e.EnumerateObject().FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).Value : default;

    // Token as the sign-in stand-in makes it: base64url(header).base64url(payload).  (unsigned); payload needs a future "exp".
    static bool TokenValid(string header)
    {
        if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return false;
        var parts = header[7..].Trim().Split('.');
        if (parts.Length != 3) return false;
        try
        {
            var p = parts[1].Replace('-', '+').Replace('_', '/');
            using var payload = JsonDocument.Parse(Convert.FromBase64String(p.PadRight(p.Length + (4 - p.Length % 4) % 4, '=')));
            return payload.RootElement.TryGetProperty("exp", out var exp) && exp.TryGetInt64(out var s)
                && DateTimeOffset.FromUnixTimeSeconds(s) > DateTimeOffset.UtcNow;
        }
        catch (Exception e) when (e is FormatException or JsonException or ArgumentException or InvalidOperationException) { return false; }
    }
}
