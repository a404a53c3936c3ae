// A stand-in replacement for the school platform's HTTP API, for running the classroom assistant
// (RJ_Academic_Situation) here, where the platform can't be reached. It answers exactly the calls
// that the program makes to the platform, the QR-code login's page and two WeChat OAuth calls, and
// the downloads of pictures and uploaded files, computing every answer from data kept in memory
// that starts from data.json beside it. Replies have HttpRequest's shape {"code","data","msg"}
// with code 1 for success, -1 for failure and 2001 for a token it did not issue.
//
// Start: dotnet run --project stubs/SchoolApi   (listens on http://127.0.0.1:5080, the ApiUri
// in App.config; pass --urls http://127.0.0.1:<port> for another address)

using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.StaticFiles;
using SchoolApi;

SchoolApiServer.Build(args).Run();

namespace SchoolApi
{
    public static class SchoolApiServer
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        public static readonly JsonSerializerOptions Json = new()
        {
            PropertyNameCaseInsensitive = true,
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        // Marks the calls that come before login, and downloads, which need no acctToken header.
        sealed class OpenCall
        {
        }

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory,
            });
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls(DefaultUrl);
            }
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var app = builder.Build();
            var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")), Json)!;
            var school = new School(seed, Path.Combine(Path.GetTempPath(), "SchoolApi", "uploads"));

            // One call at a time, since the state is plain lists; file downloads stream outside.
            var gate = new SemaphoreSlim(1);
            app.UseRouting();
            app.Use(async (context, next) =>
            {
                // Only the calls mapped below are answered: no endpoint, or the wrong method, is 404.
                if (context.GetEndpoint() is not RouteEndpoint endpoint)
                {
                    context.Response.StatusCode = StatusCodes.Status404NotFound;
                    return;
                }
                if (context.Request.Path.StartsWithSegments("/uploads"))
                {
                    await next();
                    return;
                }
                await gate.WaitAsync();
                try
                {
                    if (endpoint.Metadata.GetMetadata<OpenCall>() == null && !school.Knows(context.Request.Headers["acctToken"]))
                    {
                        await Answer(School.Expired()).ExecuteAsync(context);
                        return;
                    }
                    await next();
                }
                finally
                {
                    gate.Release();
                }
            });
            Map(app, school);
            return app;
        }

        static IResult Answer(object reply) => Results.Json(reply, Json);

        static Args Query(HttpContext context) => Args.Parse(context.Request.QueryString.Value);

        static async Task<T?> Body<T>(HttpRequest request)
        {
            try
            {
                return await JsonSerializer.DeserializeAsync<T>(request.Body, Json);
            }
            catch (JsonException)
            {
                return default;
            }
        }

        static void Get(IEndpointRouteBuilder routes, string path, Func<Args, object> answer) =>
            routes.MapGet(path, (HttpContext context) => Answer(answer(Query(context))));

        // A POST that sends its parameters in the query (its body is {} or null).
        static void Post(IEndpointRouteBuilder routes, string path, Func<Args, object> answer) =>
            routes.MapPost(path, (HttpContext context) => Answer(answer(Query(context))));

        // A POST that sends a JSON body. (An async handler takes the HttpRequest, not the
        // HttpContext, which would make it a RequestDelegate whose result is dropped.)
        static void Send<T>(IEndpointRouteBuilder routes, string path, Func<T?, object> answer) =>
            routes.MapPost(path, async (HttpRequest request) => Answer(answer(await Body<T>(request))));

        static void Map(WebApplication app, School s)
        {
            var open = app.MapGroup("").WithMetadata(new OpenCall());
            const string pub = "/schoolApp/v1/api-public/", pc = "/schoolApp/v1/hdkt_pc/", cms = "/schoolApp/cms/";

            // 1. Log in, and the QR-code login
            Get(open, pub + "checkUpdate", s.CheckUpdate);
            Get(open, "/schoolApp/v1/api-user/login", s.Login);
            Post(open, "/schoolApp/v1/api-pc/checkExistsWeChatUser", s.CheckWeChatUser);
            Post(open, "/schoolApp/v1/api-pc/bindWeChatUserByPC", s.BindWeChatUser);
            Post(open, "/schoolApp/v1/api-user/getUserRole", s.UserRole);
            Get(open, "/sns/oauth2/access_token", s.AccessToken);
            Get(open, "/sns/userinfo", s.OAuthUser);
            open.MapGet("/connect/qrconnect", (HttpContext context) =>
                Results.Content(s.QrPage(Query(context), context.Request.Scheme + "://" + context.Request.Host), "text/html; charset=utf-8"));
            app.MapGet(pc + "getClassTeacherList",
                (HttpContext context) => Answer(s.ClassTeachers(Query(context), context.Request.Headers["acctToken"])));
            Send<List<LoginRecord>>(app, pc + "addLoginRecord", s.AddLoginRecords);
            Get(app, pc + "getAssessment", s.Assessments);
            Get(app, pc + "getGift", s.Gifts);

            // 2. Classes and points
            Get(app, "/schoolApp/v1/api-infoGather/term/termToStudentsByClassId", s.Students);
            Get(app, pc + "getStuCount", s.StudentCount);
            Send<List<PersonalScore>>(app, pc + "addPersonalScore", s.AddPersonalScores);
            Send<GroupScore>(app, pc + "addGroupScore", s.AddGroupScore);
            Send<List<string>>(app, pc + "delPersonalScore", s.DeletePersonalScores);
            Send<List<string>>(app, pc + "delGroupScore", s.DeleteGroupScores);
            Get(app, pc + "getSumByIdentityId", s.SumByStudent);
            Get(app, pc + "getSumByClassId", s.SumByClass);
            Get(app, pc + "getTotalSoreByIdentityId", s.TotalByStudent);
            Get(app, pc + "getSumGroupScore", s.SumByGroup);
            Send<Student>(app, "/schoolApp/school/student/updateAvatar", s.UpdateAvatar);

            // 3. Groups
            Get(app, pc + "getGroup", s.Groups);
            Get(app, pc + "getGroupDetail", s.GroupDetails);
            Send<GroupBean>(app, pc + "addGroup", s.AddGroup);
            Send<GroupBean>(app, pc + "addGroupDetail", s.AddGroupDetails);

            // 4. Gifts
            Send<List<Gift>>(app, pc + "addGift", s.AddGifts);
            Get(app, pc + "getGiftRecord", s.GiftRecords);
            Get(app, pc + "getSumGiftRecord", s.SumGiftRecords);
            Get(app, pc + "getSchoolTerm", s.SchoolTerm);

            // 5. The resource library
            Send<Category>(app, cms + "category/list", s.Categories);
            Send<JsonObject>(app, cms + "xTags/list", s.Tags);
            Send<JsonObject>(app, cms + "xTags/add", s.AddTag);
            Send<JsonObject>(app, cms + "xTags/edit", s.EditTag);
            Post(app, cms + "xTags/batchDelTags", s.DeleteTags);
            Send<JsonObject>(app, cms + "resource/list", s.Resources);
            Send<JsonObject>(app, cms + "resource/add", s.AddResource);
            Send<List<JsonObject>>(app, cms + "resource/batchAdd", s.AddResources);
            Send<JsonObject>(app, cms + "resource/edit", s.EditResource);
            Post(app, cms + "resource/remove", s.RemoveResources);
            app.MapPost(pub + "upload", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                var baseUrl = request.Scheme + "://" + request.Host;
                return Answer(s.Upload(form.Files.GetFile("file"), form["fileType"].ToString(), baseUrl));
            });
            app.MapDelete("/schoolApp/files", (HttpContext context) => Answer(s.DeleteFile(Query(context))));
            Post(app, pub + "delAttachment", a => s.DeleteAttachments(a.List("id")));
            Post(app, pub + "batchDelAttachment", a => s.DeleteAttachments(a.List("ids")));
            open.MapGet("/uploads/{name}", (string name) =>
            {
                var file = s.UploadedFile(name);
                new FileExtensionContentTypeProvider().TryGetContentType(name, out var type);
                return file == null ? Results.NotFound() : Results.File(file, type ?? "application/octet-stream", enableRangeProcessing: true);
            });

            // 6. Pictures the data names, and the QR page's image, as blank placeholders
            var blank = Path.Combine(AppContext.BaseDirectory, "blank.png");
            open.MapGet("/connect/qrcode/{code}", () => Results.File(blank, "image/png"));
            open.MapGet("/{**path}", (string? path) =>
                path != null && s.IsPicture(path) ? Results.File(blank, "image/png") : Results.NotFound());
        }
    }
}
