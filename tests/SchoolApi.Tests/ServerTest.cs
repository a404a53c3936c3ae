using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;

namespace SchoolApi.Tests;

// Starts a fresh stand-in on a free 127.0.0.1 port for each test and calls it the way the
// program's HttpRequest does: GET queries joined by "&&" and not encoded, JSON bodies, and the
// acctToken header once logged in.
public abstract class ServerTest : IAsyncLifetime
{
    WebApplication app = null!;
    protected HttpClient Http = null!;
    protected string Token = "";

    public async Task InitializeAsync()
    {
        app = SchoolApiServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
        await app.StartAsync();
        Http = new HttpClient { BaseAddress = new Uri(app.Urls.First()) };
    }

    public async Task DisposeAsync()
    {
        Http.Dispose();
        await app.DisposeAsync();
    }

    protected const string Pc = "schoolApp/v1/hdkt_pc/";

    protected async Task<JsonElement> Login()
    {
        var reply = await Get("schoolApp/v1/api-user/login", "username", "13800000000", "password", School.Md5("123456"), "type", "PC");
        Token = Data(reply).GetProperty("acctToken").GetString()!;
        return reply;
    }

    protected Task<JsonElement> Get(string action, params string[] pairs)
    {
        var query = Enumerable.Range(0, pairs.Length / 2).Select(i => pairs[2 * i] + "=" + pairs[2 * i + 1]);
        return Send(HttpMethod.Get, pairs.Length == 0 ? action : action + "?" + string.Join("&&", query), null);
    }

    protected Task<JsonElement> Post(string action, object? body) => Send(HttpMethod.Post, action, JsonContent.Create(body));

    protected async Task<JsonElement> Send(HttpMethod method, string action, HttpContent? content)
    {
        var request = new HttpRequestMessage(method, action) { Content = content };
        if (Token != "") request.Headers.Add("acctToken", Token);
        var response = await Http.SendAsync(request);
        Assert.Equal("application/json", response.Content.Headers.ContentType?.MediaType);
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    protected static int Code(JsonElement reply) => reply.GetProperty("code").GetInt32();

    protected static JsonElement Data(JsonElement reply) => reply.GetProperty("data");

    protected static List<JsonElement> Rows(JsonElement reply) => Data(reply).EnumerateArray().ToList();

    protected static long Long(JsonElement row, string name) => row.GetProperty(name).GetInt64();
}
