// The in-memory store of the JalnoTo server stand-in, loaded from data.json. Dates in data.json are
// "Days" relative to the day the server starts (negative = past), so the calendar never runs dry.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JalnoTo.Server;

public class User
{
    public int Id { get; set; }
    public string DisplayName { get; set; } = "";
    public string Email { get; set; } = "";
    public string Pass { get; set; } = "";
    public string? TempPass { get; set; }
    public string? FacebookId { get; set; }
    public string? Name { get; set; }
    public string? SecondName { get; set; }
    public string? Club { get; set; }
    public string? Picture { get; set; }
    public string? Gender { get; set; }
    public string? Nif { get; set; }
    public string? Country { get; set; }
    public string? Address { get; set; }
    public string? City { get; set; }
    public string? Region { get; set; }
    public string? Cp { get; set; }
    public string? Xip { get; set; }
    public int Privacy { get; set; } = 1;
    public bool AppRated { get; set; }
    public int Days { get; set; }
    public DateTime Date { get; set; }
    public List<int> Agenda { get; set; } = new();
    public List<int> Results { get; set; } = new();
    /// <summary>"Name SecondName", or the login name when both are empty.</summary>
    [JsonIgnore] public string FullName => $"{Name} {SecondName}".Trim() is { Length: > 0 } n ? n : DisplayName;
}

public class Race
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public int Days { get; set; }
    public string Time { get; set; } = "09:00";
    public DateTime Date { get; set; }
    public int Country { get; set; }
    public string Region { get; set; } = "";
    public string Province { get; set; } = "";
    public string Place { get; set; } = "";
    public string Type { get; set; } = "";
    public int Distance { get; set; }
    public bool Canceled { get; set; }
    public string? Editions { get; set; }
    public string? Price { get; set; }
    public string? Organizer { get; set; }
    public string? Web { get; set; }
    public double? Lat { get; set; }
    public double? Lon { get; set; }
    /// <summary>Groups the editions of one race over the years.</summary>
    public string Series { get; set; } = "";
}

public class Result
{
    public int Id { get; set; }
    public int RaceId { get; set; }
    public string Runner { get; set; } = "";
    public string Time { get; set; } = "";
    [JsonIgnore] public int Position { get; set; }
    [JsonIgnore] public double? Seconds => TimeSpan.TryParse(Time, CultureInfo.InvariantCulture, out var t) ? t.TotalSeconds : null;
}

public class Friendship
{
    public int From { get; set; }
    public int To { get; set; }
    public bool Accepted { get; set; }
    public bool Read { get; set; }
    public int Days { get; set; }
    public DateTime Date { get; set; }
}

public class Message
{
    public int Id { get; set; }
    public int Sender { get; set; }
    public int Receiver { get; set; }
    public string Content { get; set; } = "";
    public bool IsRead { get; set; }
    public bool DeletedBySender { get; set; }
    public bool DeletedByReceiver { get; set; }
    public int Days { get; set; }
    public DateTime Date { get; set; }
}

public class Comment
{
    public int Id { get; set; }
    public int RaceId { get; set; }
    public int UserId { get; set; }
    public string Content { get; set; } = "";
    public int Days { get; set; }
    public DateTime Date { get; set; }
}

public class Valoration
{
    public int UserId { get; set; }
    public int RaceId { get; set; }
    public double Organization { get; set; }
    public double Ambient { get; set; }
    public double Price { get; set; }
    public double Services { get; set; }
    public double Tour { get; set; }
    public double Difficulty { get; set; }
}

public class Country
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

public class Store
{
    public List<Country> Countries { get; set; } = new();
    public List<User> Users { get; set; } = new();
    public List<Race> Races { get; set; } = new();
    public List<Result> Results { get; set; } = new();
    public List<Friendship> Friends { get; set; } = new();
    public List<Message> Messages { get; set; } = new();
    public List<Comment> Comments { get; set; } = new();
    public List<Valoration> Valorations { get; set; } = new();
    /// <summary>Access token → user id; one token per successful login.</summary>
    [JsonIgnore] public Dictionary<string, int> Tokens { get; } = new();

    /// <summary>Local date and time without an offset (so it is written as yyyy-MM-ddTHH:mm:ss).</summary>
    public static DateTime Now()
    {
        var n = DateTime.Now;
        return new DateTime(n.Year, n.Month, n.Day, n.Hour, n.Minute, n.Second, DateTimeKind.Unspecified);
    }

    public static DateTime Today => Now().Date;

    public static Store Load(string path)
    {
        var s = JsonSerializer.Deserialize<Store>(File.ReadAllText(path),
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true, AllowTrailingCommas = true })!;
        var today = Today;
        foreach (var r in s.Races)
            r.Date = today.AddDays(r.Days) + (TimeSpan.TryParse(r.Time, CultureInfo.InvariantCulture, out var t) ? t : TimeSpan.Zero);
        foreach (var u in s.Users) u.Date = today.AddDays(u.Days);
        foreach (var f in s.Friends) f.Date = today.AddDays(f.Days).AddHours(12);
        foreach (var m in s.Messages) m.Date = today.AddDays(m.Days).AddHours(12);
        foreach (var c in s.Comments) c.Date = today.AddDays(c.Days).AddHours(12);
        foreach (var g in s.Results.GroupBy(x => x.RaceId))
        {
            var i = 0;
            foreach (var x in g.OrderBy(x => x.Seconds ?? double.MaxValue).ThenBy(x => x.Id)) x.Position = ++i;
        }
        return s;
    }

    public User? User(int id) => Users.FirstOrDefault(u => u.Id == id);
    public Race? Race(int id) => Races.FirstOrDefault(r => r.Id == id);
    public string CountryName(int id) => Countries.FirstOrDefault(c => c.Id == id)?.Name ?? "";
    public bool HasResults(Race r) => Results.Any(x => x.RaceId == r.Id);
    public bool AreFriends(int a, int b) =>
        Friends.Any(f => f.Accepted && (f.From == a && f.To == b || f.From == b && f.To == a));
    public static int Next(IEnumerable<int> ids) => ids.DefaultIfEmpty(0).Max() + 1;
}
