// Stand-in for the JalnoTo app's REST server, not the real one: a small ASP.NET Core server that
// answers every call the app's client makes (mounted under /api/) plus the password-recovery
// form post /funcs/f-auth-recovery.php. Data lives in memory, loaded at start from
// data.json; every reply is computed from that store and the request. Listens on 127.0.0.1:5080
// unless --urls (or ASPNETCORE_URLS) says otherwise; --data <file> loads another data file.
// From a test: `var app = ServerApp.Start("http://127.0.0.1:0"); var url = ServerApp.Address(app);`
// then `await app.StopAsync()`; `app.Services.GetRequiredService<Store>()` is the live store.
//
// Rules: success is exactly 200 with a non-empty JSON body (`true` when nothing else
// is meaningful); lists are bare arrays, `[]` when empty; paths match case-insensitively, with or
// without a trailing slash; bodies are read raw (form text labelled JSON, plain text, bare ids, empty
// bodies); a missing/empty/unknown bearer is anonymous: 401 on routes that need a user, ignored on
// the others. Output keeps the declared (PascalCase) names and does not escape & or ' (the client
// un-escapes "&#039;" in the raw reply text of comments).
//
// Choices this stand-in makes:
//  1. `url` is BaseUrl: the token request is POST /api/token. /runedia/... is not served.
//  2. Seed names are those of the app's Helpers/Data.cs: countries Spain, Andorra, France with the
//     ids the app's country table gives them (2, 3, 4; 1 is its "All" row); their regions and
//     provinces (Catalonia/Barcelona, Andalusia/Seville, Occitania/Haute-Garonne, ...). Race-type
//     codes road, trail, cross, mountain, track. A Type filter that is no race's code (e.g. "All")
//     is no filter. Names compare case- and accent-insensitively; Name also matches the town.
//  3. Filter distances: a value below 1000 is kilometres, otherwise metres; both bounds inclusive.
//  4. "Today" is the server's local date; a race is upcoming when its date is today or later.
//     IsCalendar=True: upcoming races, Date ascending (a Year filter lifts the from-today limit, a
//     Month alone does not). IsCalendar=False: races with results, Date descending. No IsCalendar:
//     no date limit, Date ascending for GetFiltredRaces/GetFiltredByText (page in the query);
//     SearchResultByText (page in the path), the results tab's name search, answers like
//     results/races/{page}: races with results, Date descending. Ties break on Id. Agenda and
//     recommended lists are Date descending.
//  5. Near-by: upcoming, not canceled races with coordinates, by great-circle distance from the point
//     then Date; no radius.
//  6. Recommended: up to 20 upcoming, not canceled races outside the caller's agenda, ranked by the
//     profile's region (+4) and country (+2) and by the types of the caller's agenda/results (+1),
//     then Date; returned Date descending.
//  7. Editions: RaceModel array of the race's series (same race, other years), Date descending.
//     Statistics: {RaceId, Runners, BestTime, LastTime, MeanTime, MedianTime, Details:[{From, To,
//     Number, Value}]} over parseable times; maxDetails equal-width buckets, Value = % (1 decimal).
//  8. Extras: ResultModel.Position (rank in its race), ImportId = RaceId (int), Year int,
//     ResultModel.Date "dd/MM/yyyy"; RunnerModel.Date = registration date (ISO); CommentModel Id,
//     UserId, UserName, Picture, Date; PrivateMessage Date, ReceiverName; RaceModel Province.
//  9. ExistsUser (text/plain POST user) matches a login name or an e-mail: 200 true, else 404.
//     Facebook login needs a registered user with that e-mail (no auto-creation; else 400) and stores
//     the Facebook id. ChangeTempPass makes a temporary password (404 for an unknown e-mail); the
//     recovery post "mails" it by printing it to the console (making one if none is pending; 404 for
//     an unknown e-mail). The temporary password does not log in; ResetPassword uses it.
// 10. Privacy: Address and City are null for Private runners and for OnlyFriends runners seen by a
//     non-friend; their results (Results/Runner) are [] to those callers. Runner lists leave out
//     the caller and are ordered by name.
// 11. The inbox (POST User/PrivateMessages/) holds received messages only, newest first.
// 12. Adding a comment returns the created comment.
// Also: following someone who already asked you makes you friends; accepting with nothing pending
// is still 200 "OK"; registering a taken e-mail or login name gives -2.
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace JalnoTo.Server;

public static class ServerApp
{
    public static void Main(string[] args) => Build(args).Run();

    /// <summary>Builds the server (not started). Args as on the command line: --urls, --data.</summary>
    public static WebApplication Build(string[] args)
    {
        var dir = Path.GetDirectoryName(typeof(ServerApp).Assembly.Location)!;
        var b = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = dir });
        if (string.IsNullOrEmpty(b.Configuration["urls"])) b.WebHost.UseUrls("http://127.0.0.1:5080");
        b.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var data = b.Configuration["data"] is { Length: > 0 } d ? d : Path.Combine(dir, "data.json");
        var store = Store.Load(data);
        b.Services.AddSingleton(store);
        var app = b.Build();
        var gate = new SemaphoreSlim(1, 1); // one request at a time: the store is plain lists
        app.Use(async (c, next) => { await gate.WaitAsync(); try { await next(c); } finally { gate.Release(); } });
        new Api(store).Map(app);
        return app;
    }

    /// <summary>Builds and starts the server on <paramref name="url"/> (port 0 picks a free port).</summary>
    public static WebApplication Start(string url = "http://127.0.0.1:0", params string[] args)
    {
        var app = Build([.. args, "--urls", url]);
        app.Start();
        return app;
    }

    /// <summary>The address a started server listens on, e.g. "http://127.0.0.1:41234".</summary>
    public static string Address(WebApplication app) =>
        app.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.Server.IServer>()
            .Features.Get<Microsoft.AspNetCore.Hosting.Server.Features.IServerAddressesFeature>()!.Addresses.First();
}

sealed class Api(Store S)
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly JsonSerializerOptions Out = new() { PropertyNamingPolicy = null, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly string[] ProfileText = ["Name", "SecondName", "Club", "Picture", "Gender", "Nif", "Country", "Address", "City", "Region", "Cp", "Xip"];
    const int PageSize = 20;

    static IResult J(object? o) => Results.Json(o, Out);
    static IResult Ok => J(true);
    static IResult Page<T>(IEnumerable<T> items, int page, Func<T, object> map) =>
        J(items.Skip(PageSize * Math.Max(0, page)).Take(PageSize).Select(map).ToList());

    // ---- request helpers
    static async Task<string> Text(HttpContext c)
    {
        using var r = new StreamReader(c.Request.Body, Encoding.UTF8);
        return await r.ReadToEndAsync();
    }

    static JsonObject? Obj(string text)
    {
        try { return JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject; }
        catch (JsonException) { return null; }
    }

    static string? Str(JsonObject? o, string k) => o?[k] is JsonValue v
        ? (v.TryGetValue<string>(out var s) ? s : v.ToJsonString()) : null;

    static double Num(JsonObject? o, string k) => double.TryParse(Str(o, k), NumberStyles.Float, Inv, out var d) ? d : 0;

    static Dictionary<string, string> Form(string text) => text.Split('&', StringSplitOptions.RemoveEmptyEntries)
        .Select(p => p.Split('=', 2)).GroupBy(p => WebUtility.UrlDecode(p[0]), StringComparer.OrdinalIgnoreCase)
        .ToDictionary(g => g.Key, g => g.First().Length > 1 ? WebUtility.UrlDecode(g.First()[1]) : "", StringComparer.OrdinalIgnoreCase);

    /// <summary>Lower case without accents, for case- and accent-insensitive comparison.</summary>
    static string N(string? s)
    {
        if (string.IsNullOrEmpty(s)) return "";
        var sb = new StringBuilder();
        foreach (var ch in s.Normalize(NormalizationForm.FormD))
            if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark) sb.Append(ch);
        return sb.ToString().ToLowerInvariant();
    }

    static bool Eq(string? a, string? b) => N(a) == N(b);

    /// <summary>A name path segment: ASP.NET Core decodes it all but an escaped "/" (%2F).</summary>
    static string Seg(string s) => s.Replace("%2F", "/", StringComparison.OrdinalIgnoreCase);

    User? Me(HttpContext c)
    {
        var h = c.Request.Headers.Authorization.ToString();
        if (!h.StartsWith("Bearer", StringComparison.OrdinalIgnoreCase)) return null;
        var t = h[6..].Trim();
        return t.Length > 0 && S.Tokens.TryGetValue(t, out var id) ? S.User(id) : null;
    }

    IResult Auth(HttpContext c, Func<User, IResult> f) => Me(c) is { } u ? f(u) : Results.StatusCode(401);

    User? ByEmail(string? e) => string.IsNullOrWhiteSpace(e) ? null : S.Users.FirstOrDefault(u => Eq(u.Email, e.Trim()));

    // ---- reply shapes
    object RaceJ(Race r) => new
    {
        r.Id, r.Name, Area = r.Region, r.Country, r.Canceled, r.Date, r.Distance, r.Editions, r.Place, r.Type,
        r.Time, r.Price, r.Organizer, r.Web, Latitude = r.Lat?.ToString(Inv), Longitude = r.Lon?.ToString(Inv), r.Province,
    };

    object ResultJ(Result x)
    {
        var r = S.Race(x.RaceId)!;
        return new
        {
            ClasificationId = x.Id, ImportId = r.Id, Race = r.Name, RaceId = r.Id, Date = r.Date.ToString("dd/MM/yyyy", Inv),
            r.Distance, x.Runner, r.Place, x.Time, r.Date.Year, x.Position,
        };
    }

    static object ProfileJ(User u) => new
    {
        u.Id, u.DisplayName, u.Name, u.SecondName, u.Email, u.Club, u.Picture, u.Gender, u.Nif, u.Country,
        u.Address, u.City, u.Region, u.Cp, u.Xip, u.Privacy,
    };

    bool Hidden(User x, User? me) => me?.Id != x.Id && (x.Privacy == 3 || x.Privacy == 2 && (me == null || !S.AreFriends(me.Id, x.Id)));

    object RunnerJ(User x, User? me) => new
    {
        x.Id, Name = x.FullName, Address = Hidden(x, me) ? null : x.Address, City = Hidden(x, me) ? null : x.City,
        x.Date, x.Picture, IsFriend = me != null && S.AreFriends(me.Id, x.Id), x.Privacy,
    };

    object MessageJ(Message m) => new
    {
        m.Id, m.Sender, m.Receiver, m.Content, SenderName = S.User(m.Sender)?.DisplayName, FotoSender = S.User(m.Sender)?.Picture,
        m.IsRead, m.Date, ReceiverName = S.User(m.Receiver)?.DisplayName,
    };

    object CommentJ(Comment m) => new
    {
        m.Id, m.RaceId, m.UserId, UserName = S.User(m.UserId)?.DisplayName, S.User(m.UserId)?.Picture, m.Content, m.Date,
    };

    IEnumerable<Result> ByRaceDateDesc(IEnumerable<Result> rs) =>
        rs.OrderByDescending(x => S.Race(x.RaceId)!.Date).ThenBy(x => x.RaceId).ThenBy(x => x.Position);

    static IOrderedEnumerable<Race> Asc(IEnumerable<Race> rs) => rs.OrderBy(r => r.Date).ThenBy(r => r.Id);
    static IOrderedEnumerable<Race> Desc(IEnumerable<Race> rs) => rs.OrderByDescending(r => r.Date).ThenBy(r => r.Id);
    static bool Upcoming(Race r) => r.Date >= Store.Today;

    // ---- race search: GetFiltredRaces, GetFiltredByText, SearchResultByText,
    // GetRaceResultsFiltredByText, GetCalendarFilter
    IResult Search(HttpContext c, string? seg)
    {
        var q = c.Request.Query;
        string Q(string k) => q[k].ToString().Trim();
        var pageInQuery = q.ContainsKey("page") || seg == null;
        int page = 0; string text = "";
        if (pageInQuery) { int.TryParse(Q("page"), out page); text = seg == null ? "" : Seg(seg); }
        else if (!int.TryParse(seg, out page)) text = seg!;
        bool? cal = bool.TryParse(Q("IsCalendar"), out var b) ? b : null;
        int? Dist(string k) => int.TryParse(Q(k), out var d) && d > 0 ? (d < 1000 ? d * 1000 : d) : null;
        var (min, max) = (Dist("MinDistance"), Dist("MaxDistance"));
        var name = N(Q("Name")); text = N(text);
        var country = N(Q("Country")); var region = N(Q("Region")); var province = N(Q("Province"));
        var type = S.Races.Any(r => Eq(r.Type, Q("Type"))) ? N(Q("Type")) : "";
        int? year = int.TryParse(Q("Year"), out var y) && y > 0 ? y : null;
        int? month = int.TryParse(Q("Month"), out var m) && m is >= 1 and <= 12 ? m : null;
        bool Has(Race r, string t) => t == "" || N(r.Name).Contains(t) || N(r.Place).Contains(t);
        var rs = S.Races.Where(r => Has(r, name) && Has(r, text)
            && (country == "" || N(S.CountryName(r.Country)) == country) && (region == "" || N(r.Region) == region)
            && (province == "" || N(r.Province) == province) && (type == "" || N(r.Type) == type)
            && (year == null || r.Date.Year == year) && (month == null || r.Date.Month == month)
            && (min == null || r.Distance >= min) && (max == null || r.Distance <= max));
        var withResults = cal == false || cal == null && !pageInQuery;
        if (cal == true && year == null) rs = rs.Where(Upcoming);
        if (withResults) rs = rs.Where(S.HasResults);
        return Page(withResults ? Desc(rs) : Asc(rs), page, RaceJ);
    }

    // ---- statistics
    static string Hms(double secs)
    {
        var t = TimeSpan.FromSeconds(Math.Round(secs));
        return $"{(int)t.TotalHours:00}:{t.Minutes:00}:{t.Seconds:00}";
    }

    IResult Statistics(int raceId, int maxDetails)
    {
        var ts = S.Results.Where(x => x.RaceId == raceId && x.Seconds != null).Select(x => x.Seconds!.Value).Order().ToList();
        if (ts.Count == 0)
            return J(new { RaceId = raceId, Runners = 0, BestTime = Hms(0), LastTime = Hms(0), MeanTime = Hms(0), MedianTime = Hms(0), Details = Array.Empty<object>() });
        double best = ts[0], last = ts[^1];
        var median = ts.Count % 2 == 1 ? ts[ts.Count / 2] : (ts[ts.Count / 2 - 1] + ts[ts.Count / 2]) / 2;
        var n = last > best ? Math.Clamp(maxDetails, 1, 100) : 1;
        var w = (last - best) / n;
        int Bucket(double t) => w == 0 ? 0 : Math.Min(n - 1, (int)((t - best) / w));
        var details = Enumerable.Range(0, n).Select(i =>
        {
            var count = ts.Count(t => Bucket(t) == i);
            return new { From = Hms(best + i * w), To = Hms(i == n - 1 ? last : best + (i + 1) * w), Number = count, Value = Math.Round(100.0 * count / ts.Count, 1) };
        }).ToList();
        return J(new { RaceId = raceId, Runners = ts.Count, BestTime = Hms(best), LastTime = Hms(last), MeanTime = Hms(ts.Average()), MedianTime = Hms(median), Details = details });
    }

    // ---- recommended races (choice 6 above)
    IResult Recommended(User u)
    {
        var types = u.Agenda.Select(S.Race).Concat(u.Results.Select(id => S.Results.FirstOrDefault(x => x.Id == id) is { } x ? S.Race(x.RaceId) : null))
            .Where(r => r != null).Select(r => r!.Type).ToHashSet();
        int Score(Race r) => (Eq(r.Region, u.Region) && !string.IsNullOrEmpty(u.Region) ? 4 : 0)
            + (Eq(S.CountryName(r.Country), u.Country) && !string.IsNullOrEmpty(u.Country) ? 2 : 0) + (types.Contains(r.Type) ? 1 : 0);
        var picked = S.Races.Where(r => Upcoming(r) && !r.Canceled && !u.Agenda.Contains(r.Id))
            .OrderByDescending(Score).ThenBy(r => r.Date).ThenBy(r => r.Id).Take(PageSize);
        return J(Desc(picked).Select(RaceJ).ToList());
    }

    static double Km(double lat1, double lon1, double lat2, double lon2)
    {
        double Rad(double d) => d * Math.PI / 180;
        var a = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2) + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lon2 - lon1) / 2), 2);
        return 6371 * 2 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
    }

    string NewPassword() => Convert.ToHexString(RandomNumberGenerator.GetBytes(4)).ToLowerInvariant();

    public void Map(WebApplication app)
    {
        var g = app.MapGroup("/api");

        // ---- UserService: login, registration, profile
        g.MapPost("token", async (HttpContext c) =>
        {
            var f = Form(await Text(c));
            var name = f.GetValueOrDefault("username") ?? ""; var pass = f.GetValueOrDefault("password") ?? "";
            var scope = f.GetValueOrDefault("scope") ?? "";
            User? u;
            if (scope.StartsWith("facebook ", StringComparison.OrdinalIgnoreCase))
            {
                if ((u = ByEmail(name)) != null) u.FacebookId = scope[9..].Trim();
            }
            else u = pass.Length == 0 ? null : S.Users.FirstOrDefault(x => (Eq(x.Email, name) || Eq(x.DisplayName, name)) && x.Pass == pass);
            if (u == null) return Results.Json(new { error = "invalid_grant" }, Out, statusCode: 400);
            var t = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            S.Tokens[t] = u.Id;
            return J(new { access_token = t, token_type = "bearer", expires_in = 1209599, userName = u.DisplayName, AccessToken = t });
        });
        g.MapGet("user", (HttpContext c) => Auth(c, u => J(ProfileJ(u))));
        g.MapPost("user", async (HttpContext c) =>
        {
            var text = await Text(c);
            if ((c.Request.ContentType ?? "").StartsWith("text/plain", StringComparison.OrdinalIgnoreCase)) // ExistsUser
                return S.Users.Any(x => Eq(x.Email, text.Trim()) || Eq(x.DisplayName, text.Trim())) ? Ok : Results.NotFound();
            return Auth(c, u => // SaveProfile: null members (Id, Picture, Region in practice) are left as they are
            {
                if (Obj(text) is not { } o) return Results.BadRequest();
                var dn = Str(o, "DisplayName")?.Trim(); var em = Str(o, "Email")?.Trim();
                if (!string.IsNullOrEmpty(dn) && S.Users.Any(x => x != u && Eq(x.DisplayName, dn))
                    || !string.IsNullOrEmpty(em) && S.Users.Any(x => x != u && Eq(x.Email, em))) return Results.Conflict();
                if (!string.IsNullOrEmpty(dn)) u.DisplayName = dn;
                if (!string.IsNullOrEmpty(em)) u.Email = em;
                foreach (var k in ProfileText)
                    if (Str(o, k) is { } v) typeof(User).GetProperty(k)!.SetValue(u, v);
                if ((int)Num(o, "Privacy") is >= 1 and <= 3 and var p) u.Privacy = p;
                return Ok;
            });
        });
        g.MapPost("user/add", async (HttpContext c) =>
        {
            var o = Obj(await Text(c));
            string name = Str(o, "Name")?.Trim() ?? "", email = Str(o, "Email")?.Trim() ?? "", pass = Str(o, "Pass") ?? "";
            if (name == "" || email == "" || pass == "") return Results.BadRequest();
            if (S.Users.Any(x => Eq(x.Email, email) || Eq(x.DisplayName, name))) return J(-2);
            S.Users.Add(new User { Id = Store.Next(S.Users.Select(x => x.Id)), DisplayName = name, Email = email, Pass = pass, Date = Store.Today });
            return J(1);
        });

        // ---- passwords
        g.MapPost("User/Password", async (HttpContext c) =>
        {
            var pass = await Text(c);
            return Auth(c, u => { if (pass.Length == 0) return Results.BadRequest(); u.Pass = pass; return Ok; });
        });
        g.MapPost("User/ChangeTempPass", async (HttpContext c) =>
        {
            if (ByEmail(Str(Obj(await Text(c)), "Email")) is not { } u) return Results.NotFound();
            u.TempPass = NewPassword();
            return Ok;
        });
        g.MapPost("User/ResetPassword", async (HttpContext c) =>
        {
            var o = Obj(await Text(c));
            string? temp = Str(o, "TempPass"), pass = Str(o, "Pass");
            if (ByEmail(Str(o, "Email")) is not { } u || u.TempPass == null || temp != u.TempPass || string.IsNullOrEmpty(pass)) return J(false);
            u.Pass = pass; u.TempPass = null;
            return Ok;
        });
        app.MapPost("/funcs/f-auth-recovery.php", async (HttpContext c) =>
        {
            var email = Form(await Text(c)).GetValueOrDefault("signup_email");
            if (ByEmail(email) is not { } u) return Results.NotFound();
            u.TempPass ??= NewPassword();
            Console.WriteLine($"[recovery mail] to {u.Email}: your temporary password is {u.TempPass}");
            return Ok;
        });

        // ---- agenda, recommended, my results
        g.MapGet("user/agenda", (HttpContext c) => Auth(c, u => J(Desc(u.Agenda.Select(S.Race).OfType<Race>()).Select(RaceJ).ToList())));
        g.MapPost("user/agenda/{raceId:int}", (HttpContext c, int raceId) => Auth(c, u =>
        {
            if (S.Race(raceId) == null) return Results.NotFound();
            if (!u.Agenda.Contains(raceId)) u.Agenda.Add(raceId);
            return Ok;
        }));
        g.MapDelete("User/Agenda/{raceId:int}", (HttpContext c, int raceId) => Auth(c, u => { u.Agenda.Remove(raceId); return Ok; }));
        g.MapGet("User/RecommendedRaces", (HttpContext c) => Auth(c, Recommended));
        g.MapGet("User/Results/{page:int}", (HttpContext c, int page) =>
            Auth(c, u => Page(ByRaceDateDesc(S.Results.Where(x => u.Results.Contains(x.Id))), page, ResultJ)));
        g.MapPost("User/Result", async (HttpContext c) =>
        {
            var id = (int)Num(Obj(await Text(c)), "ClasificationId");
            return Auth(c, u =>
            {
                if (S.Results.All(x => x.Id != id)) return Results.NotFound();
                if (!u.Results.Contains(id)) u.Results.Add(id);
                return Ok;
            });
        });
        g.MapDelete("User/Result/{id:int}", (HttpContext c, int id) => Auth(c, u => { u.Results.Remove(id); return Ok; }));
        g.MapPost("User/AppRated", (HttpContext c) => Auth(c, u => { u.AppRated = true; return Ok; }));

        // ---- friends and their notifications
        g.MapGet("user/friends", (HttpContext c) => Auth(c, u => J(S.Users.Where(x => x.Id != u.Id && S.AreFriends(u.Id, x.Id))
            .OrderBy(x => N(x.FullName)).ThenBy(x => x.Id).Select(x => RunnerJ(x, u)).ToList())));
        g.MapPost("User/Friends/{userId:int}", (HttpContext c, int userId) => Auth(c, u =>
        {
            if (S.User(userId) == null) return Results.NotFound();
            if (userId == u.Id) return Results.BadRequest();
            var f = S.Friends.FirstOrDefault(f => f.From == u.Id && f.To == userId || f.From == userId && f.To == u.Id);
            if (f == null) S.Friends.Add(new Friendship { From = u.Id, To = userId, Date = Store.Now() });
            else if (f.From == userId) { f.Accepted = true; f.Read = true; } // they had asked: now friends
            return J("OK");
        }));
        g.MapPost("User/Friends/Accept/{userId:int}", (HttpContext c, int userId) => Auth(c, u =>
        {
            if (S.Friends.FirstOrDefault(f => f.From == userId && f.To == u.Id) is { } f) { f.Accepted = true; f.Read = true; }
            return J("OK");
        }));
        g.MapDelete("User/Friends/{userId:int}", (HttpContext c, int userId) => Auth(c, u =>
        {
            S.Friends.RemoveAll(f => f.From == u.Id && f.To == userId || f.From == userId && f.To == u.Id);
            return Ok;
        }));
        g.MapGet("User/Notifications/Friends", (HttpContext c) => Auth(c, u => J(S.Friends.Where(f => f.To == u.Id && !f.Accepted)
            .OrderByDescending(f => f.Date).Select(f => S.User(f.From) is { } x
                ? new { Id = x.Id, Name = x.DisplayName, x.Picture, Description = (string?)null, f.Date, Type = 0, IsRead = f.Read } : null)
            .OfType<object>().ToList())));
        g.MapGet("User/Notifications/Friends/New", (HttpContext c) => Auth(c, u => J(S.Friends.Count(f => f.To == u.Id && !f.Accepted && !f.Read))));
        g.MapPost("User/Notifications/Friends", async (HttpContext c) =>
        {
            var text = (await Text(c)).Trim();
            int.TryParse(text[(text.LastIndexOf('=') + 1)..], out var from); // a bare id ("42"); "=42" and "id=42" also do
            return Auth(c, u =>
            {
                foreach (var f in S.Friends.Where(f => f.From == from && f.To == u.Id)) f.Read = true;
                return Ok;
            });
        });

        // ---- private messages
        g.MapPost("User/PrivateMessages", (HttpContext c) => Auth(c, u => J(S.Messages.Where(m => m.Receiver == u.Id && !m.DeletedByReceiver)
            .OrderByDescending(m => m.Date).ThenByDescending(m => m.Id).Select(MessageJ).ToList())));
        g.MapPost("User/PrivateMessages/New", async (HttpContext c) =>
        {
            var o = Obj(await Text(c));
            return Auth(c, u =>
            {
                var to = (int)Num(o, "Receiver"); var content = Str(o, "Content") ?? "";
                if (S.User(to) == null) return Results.NotFound();
                if (content.Trim() == "") return Results.BadRequest();
                var m = new Message { Id = Store.Next(S.Messages.Select(x => x.Id)), Sender = u.Id, Receiver = to, Content = content, Date = Store.Now() };
                S.Messages.Add(m);
                return J(MessageJ(m));
            });
        });
        g.MapPost("User/PrivateMessages/Readed/{id:int}", (HttpContext c, int id) => Auth(c, u =>
        {
            if (S.Messages.FirstOrDefault(m => m.Id == id && (m.Receiver == u.Id || m.Sender == u.Id)) is not { } m) return Results.NotFound();
            if (m.Receiver == u.Id) m.IsRead = true;
            return Ok;
        }));
        g.MapDelete("User/PrivateMessages/{id:int}", (HttpContext c, int id) => Auth(c, u =>
        {
            foreach (var m in S.Messages.Where(m => m.Id == id))
            {
                if (m.Receiver == u.Id) m.DeletedByReceiver = true;
                if (m.Sender == u.Id) m.DeletedBySender = true;
            }
            S.Messages.RemoveAll(m => m.DeletedByReceiver && m.DeletedBySender);
            return Ok;
        }));
        g.MapGet("User/PrivateMessages/Check", (HttpContext c) => Auth(c, u => J(S.Messages.Count(m => m.Receiver == u.Id && !m.IsRead && !m.DeletedByReceiver))));

        // ---- RaceService and CalendarService
        g.MapGet("Races/Near/{lat}/{lon}/{page:int}", (string lat, string lon, int page) =>
        {
            if (!double.TryParse(lat, NumberStyles.Float, Inv, out var latitude) || !double.TryParse(lon, NumberStyles.Float, Inv, out var longitude)) return Results.BadRequest();
            return Page(S.Races.Where(r => Upcoming(r) && !r.Canceled && r.Lat != null && r.Lon != null)
                .OrderBy(r => Km(latitude, longitude, r.Lat!.Value, r.Lon!.Value)).ThenBy(r => r.Date).ThenBy(r => r.Id), page, RaceJ);
        });
        g.MapGet("Races", (HttpContext c) => Page(Asc(S.Races), int.TryParse(c.Request.Query["page"], out var p) ? p : 0, RaceJ));
        g.MapGet("Races/{id:int}", (int id) => S.Race(id) is { } r ? J(RaceJ(r)) : Results.NotFound());
        g.MapGet("races/search", (HttpContext c) => Search(c, null));
        g.MapGet("races/search/{seg}", (HttpContext c, string seg) => Search(c, seg));
        g.MapGet("races/calendar/{page:int}", (int page) => Page(Asc(S.Races.Where(Upcoming)), page, RaceJ));
        g.MapGet("Races/Comment/{raceId:int}/{page:int}", (int raceId, int page) =>
            Page(S.Comments.Where(m => m.RaceId == raceId).OrderByDescending(m => m.Date).ThenByDescending(m => m.Id), page, CommentJ));
        g.MapPost("Races/Comment", async (HttpContext c) =>
        {
            var o = Obj(await Text(c));
            return Auth(c, u =>
            {
                var raceId = (int)Num(o, "RaceId"); var content = Str(o, "Content") ?? "";
                if (S.Race(raceId) == null) return Results.NotFound();
                if (content.Trim() == "") return Results.BadRequest();
                var m = new Comment { Id = Store.Next(S.Comments.Select(x => x.Id)), RaceId = raceId, UserId = u.Id, Content = content, Date = Store.Now() };
                S.Comments.Add(m);
                return J(CommentJ(m));
            });
        });
        g.MapGet("Races/Valoration/{raceId:int}", (int raceId) =>
        {
            var vs = S.Valorations.Where(v => v.RaceId == raceId).ToList();
            double Avg(Func<Valoration, double> f) => vs.Count == 0 ? 0 : Math.Round(vs.Average(f), 1);
            double[] all = [Avg(v => v.Organization), Avg(v => v.Ambient), Avg(v => v.Price), Avg(v => v.Services), Avg(v => v.Tour), Avg(v => v.Difficulty)];
            return J(new
            {
                idCursa = raceId, Organization = all[0], Ambient = all[1], Price = all[2], Services = all[3], Tour = all[4], Difficulty = all[5],
                AvgValorations = vs.Count == 0 ? 0 : Math.Round(all.Average(), 1), Persons = vs.Count,
            });
        });
        g.MapPost("Races/Valoration", async (HttpContext c) =>
        {
            var o = Obj(await Text(c));
            return Auth(c, u =>
            {
                var raceId = (int)Num(o, "idCursa");
                if (S.Race(raceId) == null) return Results.NotFound();
                S.Valorations.RemoveAll(v => v.UserId == u.Id && v.RaceId == raceId);
                S.Valorations.Add(new Valoration
                {
                    UserId = u.Id, RaceId = raceId, Organization = Num(o, "Organization"), Ambient = Num(o, "Ambient"), Price = Num(o, "Price"),
                    Services = Num(o, "Services"), Tour = Num(o, "Tour"), Difficulty = Num(o, "Difficulty"),
                });
                return Ok;
            });
        });

        // ---- ResultService (SearchResultByText and GetRaceResultsFiltredByText are the race search above)
        g.MapGet("results/races/{page:int}", (int page) => Page(Desc(S.Races.Where(S.HasResults)), page, RaceJ));
        g.MapGet("results/races/{raceId:int}/{page:int}", (int raceId, int page) =>
            Page(S.Results.Where(x => x.RaceId == raceId).OrderBy(x => x.Position), page, ResultJ));
        g.MapGet("races/editions/{raceId:int}", (int raceId) => S.Race(raceId) is { } r
            ? J(Desc(S.Races.Where(x => x == r || x.Series != "" && x.Series == r.Series)).Select(RaceJ).ToList()) : Results.NotFound());
        g.MapGet("Results/Runner/{runnerId:int}/{page:int}", (HttpContext c, int runnerId, int page) =>
        {
            if (S.User(runnerId) is not { } x) return Results.NotFound();
            var me = Me(c);
            return Page(Hidden(x, me) ? [] : ByRaceDateDesc(S.Results.Where(r => x.Results.Contains(r.Id))), page, ResultJ);
        });
        g.MapGet("results/{page:int}", (int page) => Page(ByRaceDateDesc(S.Results), page, ResultJ));
        g.MapGet("Results/search/{name}/{page:int}", (string name, int page) =>
            Page(ByRaceDateDesc(S.Results.Where(x => N(x.Runner).Contains(N(Seg(name).Trim())))), page, ResultJ));
        g.MapGet("Results/Statistics/{raceId:int}/{maxDetails:int}", (int raceId, int maxDetails) => Statistics(raceId, maxDetails));

        // ---- RunnerService: registered users, the caller left out
        IEnumerable<User> Runners(HttpContext c, string text) => S.Users
            .Where(x => x.Id != Me(c)?.Id && (text == "" || N(x.DisplayName).Contains(text) || N(x.FullName).Contains(text)))
            .OrderBy(x => N(x.FullName)).ThenBy(x => x.Id);
        g.MapGet("Runners/{page:int}", (HttpContext c, int page) => Page(Runners(c, ""), page, x => RunnerJ(x, Me(c))));
        g.MapGet("Runners/{name}/{page:int}", (HttpContext c, string name, int page) => Page(Runners(c, N(Seg(name).Trim())), page, x => RunnerJ(x, Me(c))));
    }
}
