using System.Globalization;

namespace SchoolApi;

// The query of a call as HttpRequest sends it: pairs joined by "&&", values not URL-encoded, so
// the raw query is split on '&', empty pieces are skipped and values are decoded leniently.
public class Args
{
    static readonly string[] TimeFormats =
    {
        "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd H:mm:ss", "yyyy-MM-dd", "yyyy/M/d H:mm:ss", "yyyy/M/d",
        "M/d/yyyy h:mm:ss tt", "M/d/yyyy H:mm:ss", "M/d/yyyy", "yyyy-MM-ddTHH:mm:ss",
    };

    readonly Dictionary<string, string> values = new(StringComparer.OrdinalIgnoreCase);

    public static Args Parse(string? rawQuery)
    {
        var args = new Args();
        foreach (var piece in (rawQuery ?? "").TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var equals = piece.IndexOf('=');
            var key = equals < 0 ? piece : piece[..equals];
            args.values[Decode(key)] = equals < 0 ? "" : Decode(piece[(equals + 1)..]);
        }
        return args;
    }

    static string Decode(string text)
    {
        try
        {
            return Uri.UnescapeDataString(text);
        }
        catch (UriFormatException)
        {
            return text;
        }
    }

    public string? this[string key] => values.TryGetValue(key, out var value) && value != "" ? value : null;

    public long? Long(string key) => long.TryParse(this[key], out var number) ? number : null;

    public List<string> List(string key) =>
        (this[key] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

    // "yyyy-MM-dd HH:mm:ss" or the client culture's "G" text, e.g. "2026/12/13 8:00:00" or
    // "12/13/2026 8:00:00 AM".
    public DateTime? Time(string key)
    {
        var text = this[key]?.Trim();
        if (text == null) return null;
        if (DateTime.TryParseExact(text, TimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var time)
            || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out time))
        {
            return time;
        }
        return null;
    }

    // Whether a moment lies within startTime and endTime, each when sent; the program ends a
    // period at "yyyy-MM-dd 23:59:59" of its last day.
    public bool Within(DateTime? moment)
    {
        var start = Time("startTime");
        var end = Time("endTime");
        return moment != null && (start == null || moment >= start) && (end == null || moment <= end);
    }
}
