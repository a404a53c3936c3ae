namespace SchoolApi.Tests;

public class LoginTests : ServerTest
{
    [Fact]
    public async Task CheckUpdateAnswersFromTheDataFileWithoutLogin()
    {
        var reply = await Get("schoolApp/v1/api-public/checkUpdate", "systemType", "pc");

        Assert.Equal(1, Code(reply));
        Assert.Equal("2.1", Data(reply).GetProperty("currentVersion").GetString());
    }

    [Fact]
    public async Task LoginChecksTheMd5PasswordAndItsTokenOpensTheTeachersClasses()
    {
        var wrong = await Get("schoolApp/v1/api-user/login", "username", "13800000000", "password", School.Md5("654321"));
        var user = Data(await Login());
        var classes = Rows(await Get(Pc + "getClassTeacherList", "userId", user.GetProperty("userId").GetString()!));

        Assert.Equal(-1, Code(wrong));
        Assert.Equal(3, classes.Count);
        Assert.Equal("李老师", classes[0].GetProperty("teacherName").GetString());
        Assert.Equal(106, classes[0].GetProperty("roleId").GetInt32());
        Assert.Equal(1, Code(await Post(Pc + "addLoginRecord", new[] { new { version = "2.1", telephone = "13800000000", userName = "李老师" } })));
        Assert.Contains(Rows(await Get(Pc + "getAssessment", "createBy", "10001")), a => a.GetProperty("assessmentType").GetInt32() == 0);
        Assert.Equal(3, Rows(await Get(Pc + "getGift", "createBy", "10001")).Count);
    }

    [Fact]
    public async Task ACallWithATokenItDidNotIssueGets2001AsTheClientMatchesIt()
    {
        Token = "not-issued";
        var response = await Http.SendAsync(new HttpRequestMessage(HttpMethod.Get, Pc + "getGift?createBy=10001") { Headers = { { "acctToken", Token } } });

        Assert.StartsWith("{\"code\":2001,\"data\":null,", await response.Content.ReadAsStringAsync());
        Assert.Equal(2001, Code(await Post("schoolApp/v1/api-user/getUserRole?acctToken=not-issued", new { })));
    }

    [Fact]
    public async Task QrLoginBindsTheOpenIdAndThenFindsTheTeacherByIt()
    {
        var token = await Get("sns/oauth2/access_token", "code", "abc", "grant_type", "authorization_code");
        var openId = token.GetProperty("openid").GetString()!;
        var user = await Get("sns/userinfo", "access_token", token.GetProperty("access_token").GetString()!, "openid", openId);
        var unbound = await Post("schoolApp/v1/api-pc/checkExistsWeChatUser?pcOpenId=" + openId, new { });
        var bind = await Post($"schoolApp/v1/api-pc/bindWeChatUserByPC?telephone=13800000000&password={School.Md5("123456")}&pcOpenId={openId}", new { });
        var bound = await Post("schoolApp/v1/api-pc/checkExistsWeChatUser?pcOpenId=" + openId, new { });
        var role = await Post("schoolApp/v1/api-user/getUserRole?acctToken=" + Data(bind).GetString(), new { });

        Assert.Equal(openId, (await Get("sns/oauth2/access_token", "code", "abc")).GetProperty("openid").GetString());
        Assert.Equal(openId, user.GetProperty("openid").GetString());
        Assert.True((await Get("sns/oauth2/access_token", "code", "")).TryGetProperty("errcode", out _));
        Assert.Equal(-1, Code(unbound));
        Assert.Equal(1, Code(bind));
        Assert.Equal(openId, Data(bound).GetProperty("openId").GetString());
        Assert.Equal("10001", Rows(role)[0].GetProperty("userId").GetString());
    }

    [Fact]
    public async Task PicturesTheDataNamesAreBlankPngsAndOtherPathsAre404()
    {
        await Login();
        await Post("schoolApp/school/student/updateAvatar", new { id = 3, avatar = "/image\\avatar\\new3.png" });

        foreach (var path in new[] { "/image/performance/speak.png", "image/gift/card.png", "/image/avatar/new3.png" })
        {
            var response = await Http.GetAsync(path);
            Assert.Equal("image/png", response.Content.Headers.ContentType?.MediaType);
        }
        Assert.Equal(System.Net.HttpStatusCode.NotFound, (await Http.GetAsync("/image/avatar/none.png")).StatusCode);
        Assert.Equal(System.Net.HttpStatusCode.NotFound, (await Http.GetAsync("/schoolApp/v1/hdkt_pc/unknown")).StatusCode);
    }
}
