/*
 * Holds the platform's state in memory, from the Seed lists plus its own sessions, OAuth tokens,
 * scores, groups, group details and attachments, and turns each mapped call's Args or JSON body
 * into a Reply. Login, CheckWeChatUser and BindWeChatUser open sessions through SignIn, and Knows
 * checks those tokens before the other calls. Scores, groups, details, gifts, gift records, tags,
 * resources and attachments without an id all draw their ids from one shared counter. The sums
 * group stored rows by class, subject and the Args.Within period and add up their scores. Nothing
 * is written back to data.json, so every change ends with the process, while uploaded files stay
 * on disk under UploadFolder.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SchoolApi;

// What the platform holds, starting from data.json, and the answer to each call it serves.
// Calls run one at a time (see SchoolApiServer), so nothing here locks.
public class School
{
    public const int SessionExpired = 2001;

    readonly Seed data;
    readonly Dictionary<string, string> sessions = new();     // acctToken -> teacher userId
    readonly Dictionary<string, string> oauthTokens = new();  // access_token -> openid
    readonly List<LoginRecord> loginRecords = new();
    readonly List<PersonalScore> scores = new();
    readonly List<GroupScore> groupScores = new();
    readonly List<ClassGroup> groups = new();
    readonly List<GroupDetail> details = new();
    readonly List<Attachment> attachments = new();
    long lastId = 100000;

    public School(Seed data, string uploadFolder)
    {
        this.data = data;
        UploadFolder = uploadFolder;
        Directory.CreateDirectory(uploadFolder);
    }

    public string UploadFolder { get; }

    public bool Knows(string? token) => token != null && sessions.ContainsKey(token);

    static Reply Ok(object? data) => new(1, data, "成功");

    static Reply Fail(string msg) => new(-1, null, msg);

    public static Reply Expired() => new(SessionExpired, null, "登录已过期,请重新登录");

    public static string Md5(string text) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text)));

    long NextId() => ++lastId;

    // 1. Log in

    public Reply CheckUpdate(Args a)
    {
        var upgrade = data.upgrades.Find(u => string.Equals(u.systemType, a["systemType"], StringComparison.OrdinalIgnoreCase));
        return upgrade == null ? Fail("没有该系统的版本") : Ok(upgrade);
    }

    public Reply Login(Args a)
    {
        var teacher = FindTeacher(a["username"], a["password"]);
        return teacher == null ? Fail("账号或密码错误") : Ok(SignIn(teacher));
    }

    Teacher? FindTeacher(string? telephone, string? md5Password) =>
        data.teachers.Find(t => t.telephone == telephone && Md5(t.password) == md5Password);

    UserBean SignIn(Teacher teacher)
    {
        var token = Guid.NewGuid().ToString("N");
        sessions[token] = teacher.userId;
        return User(teacher, token);
    }

    static UserBean User(Teacher t, string token) => new()
    {
        id = t.userId, userId = t.userId, userName = t.userName, telephone = t.telephone, schoolId = t.schoolId,
        openId = t.openId, roleId = t.roleId, roleName = t.roleName, acctToken = token,
    };

    public Reply ClassTeachers(Args a, string? token)
    {
        var teacher = data.teachers.Find(t => t.userId == a["userId"]);
        var cards = data.classes.Where(c => teacher != null && c.teacherUserId == teacher.userId)
            .Select(c => c with { teacherName = teacher!.userName, token = token }).ToList();
        return cards.Count == 0 ? Fail("该账号未绑定老师") : Ok(cards);
    }

    public Reply AddLoginRecords(List<LoginRecord>? records)
    {
        if (records == null) return Fail("没有登录记录");
        records.ForEach(r => r.createTime = DateTime.Now);
        loginRecords.AddRange(records);
        return Ok(records);
    }

    public Reply Assessments(Args a) => Ok(data.assessments.Where(x => x.createBy == a["createBy"]).ToList());

    public Reply Gifts(Args a) => Ok(data.gifts.Where(g => g.createBy == a["createBy"]).ToList());

    // The QR-code login: the platform's WeChat binding, and a stand-in for the WeChat sign-in
    // service (plain JSON there, not wrapped in code/data).

    public Reply CheckWeChatUser(Args a)
    {
        var openId = a["pcOpenId"];
        var teacher = data.teachers.Find(t => !string.IsNullOrEmpty(openId) && t.openId == openId);
        return teacher == null ? Fail("该微信未绑定账号") : Ok(SignIn(teacher));
    }

    public Reply BindWeChatUser(Args a)
    {
        if (string.IsNullOrEmpty(a["pcOpenId"])) return Fail("没有微信用户");
        var teacher = FindTeacher(a["telephone"], a["password"]);
        if (teacher == null) return Fail("账号或密码错误");
        teacher.openId = a["pcOpenId"];
        return Ok(SignIn(teacher).acctToken);
    }

    public Reply UserRole(Args a)
    {
        var token = a["acctToken"];
        if (!Knows(token)) return Expired();
        return Ok(new List<UserBean> { User(data.teachers.Find(t => t.userId == sessions[token!])!, token!) });
    }

    // The QR page (/connect/qrconnect): a QR image, and after three seconds, standing for the scan
    // by the WeChat account of data.json's wechatOpenId, on to redirect_uri with a fresh code.
    public string QrPage(Args a, string baseUrl)
    {
        var code = Guid.NewGuid().ToString("N");
        var target = JsonSerializer.Serialize(a["redirect_uri"] + "?code=" + code + "&state=" + a["state"]);
        return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>微信登录</title></head><body>" +
            $"<img class=\"qrcode lightBorder\" src=\"{WebUtility.HtmlEncode(baseUrl)}/connect/qrcode/{code}\">" +
            "<p>SchoolApi stand-in: the scan follows by itself.</p>" +
            $"<script>setTimeout(function () {{ location.href = {target}; }}, 3000);</script></body></html>";
    }

    /// <summary>
    /// Any non-empty code gets a new access_token for data.json's wechatOpenId, unlike WeChat,
    /// which accepts only codes it issued and answers with the openid of the account that scanned.
    /// </summary>
    public object AccessToken(Args a)
    {
        var code = a["code"];
        if (string.IsNullOrEmpty(code)) return new { errcode = 40029, errmsg = "invalid code" };
        var openId = data.wechatOpenId;
        var accessToken = Guid.NewGuid().ToString("N");
        oauthTokens[accessToken] = openId;
        // Tokens in oauthTokens are never removed, so here they do not expire after expires_in
        // seconds, unlike WeChat's.
        return new { access_token = accessToken, expires_in = 7200, openid = openId, scope = "snsapi_login" };
    }

    public object OAuthUser(Args a)
    {
        if (!oauthTokens.TryGetValue(a["access_token"] ?? "", out var openId) || openId != a["openid"])
            return new { errcode = 40001, errmsg = "invalid credential" };
        var teacher = data.teachers.Find(t => t.openId == openId);
        return new { openid = openId, nickname = teacher?.userName ?? "微信用户" };
    }

    // 2. Classes and points

    public Reply Students(Args a) => Ok(data.students.Where(s => s.classId == a.Long("classId"))
        .Select(s => s with { totalScore = scores.Where(p => p.identityId == s.studentId).Sum(p => p.score ?? 0) }).ToList());

    public Reply StudentCount(Args a)
    {
        var classIds = a.List("classIds");
        return Ok(data.students.Count(s => classIds.Contains($"{s.classId}")).ToString());
    }

    public Reply AddPersonalScores(List<PersonalScore>? sent)
    {
        if (sent == null || sent.Count == 0) return Fail("没有分数");
        foreach (var score in sent)
        {
            score.id = NextId();
            score.createTime = DateTime.Now;
        }
        scores.AddRange(sent);
        return Ok(sent);
    }

    public Reply AddGroupScore(GroupScore? sent)
    {
        if (sent == null) return Fail("没有分数");
        sent.id = NextId();
        sent.createTime = DateTime.Now;
        groupScores.Add(sent);
        return Ok(sent);
    }

    public Reply DeletePersonalScores(List<string>? ids) =>
        Ok(scores.RemoveAll(s => ids != null && ids.Contains(s.id.ToString()!)));

    public Reply DeleteGroupScores(List<string>? ids) =>
        Ok(groupScores.RemoveAll(s => ids != null && ids.Contains(s.id.ToString()!)));

    IEnumerable<PersonalScore> ClassScores(Args a) => scores.Where(s =>
        s.classId == a.Long("classId") && s.subjectId == a.Long("subjectId") && a.Within(s.createTime));

    public Reply SumByStudent(Args a) => Ok(ClassScores(a).GroupBy(s => (s.identityId, s.assessmentType))
        .Select(g => Sum(g, g.Key.identityId, g.Key.assessmentType)).ToList());

    public Reply SumByClass(Args a) => Ok(ClassScores(a).GroupBy(s => s.assessmentType)
        .Select(g => Sum(g, null, g.Key)).ToList());

    public Reply TotalByStudent(Args a) => Ok(ClassScores(a).GroupBy(s => s.identityId)
        .Select(g => Sum(g, g.Key, null)).ToList());

    static PersonalScore Sum(IEnumerable<PersonalScore> rows, long? identityId, int? assessmentType) => new()
    {
        classId = rows.First().classId, subjectId = rows.First().subjectId, identityId = identityId,
        assessmentType = assessmentType, score = rows.Sum(s => s.score ?? 0),
    };

    public Reply SumByGroup(Args a) => Ok(groupScores
        .Where(s => s.groupId == a.Long("groupId") && a.Within(s.createTime))
        .GroupBy(s => (s.groupDetailId, s.assessmentType))
        .Select(g => new GroupScore
        {
            groupId = g.First().groupId, groupDetailId = g.Key.groupDetailId, classId = g.First().classId,
            subjectId = g.First().subjectId, assessmentType = g.Key.assessmentType, score = g.Sum(s => s.score ?? 0),
        }).ToList());

    public Reply UpdateAvatar(Student? sent)
    {
        var student = data.students.Find(s => sent != null && s.id == sent.id);
        if (student == null || string.IsNullOrEmpty(sent!.avatar)) return Fail("没有该学生");
        student.avatar = sent.avatar;
        return Ok(new List<Student> { student });
    }

    // 3. Groups: a ClassGroup per class and subject, holding numbered, named details with members.

    public Reply Groups(Args a) => Ok(groups.Where(g =>
        (a["createBy"] == null || g.createBy == a.Long("createBy")) &&
        g.classId == a.Long("classId") && g.subjectId == a.Long("subjectId")).ToList());

    public Reply GroupDetails(Args a) => Ok(DetailRows(a.Long("groupId")));

    List<GroupDetail> DetailRows(long? groupId)
    {
        var rows = new List<GroupDetail>();
        foreach (var detail in details.Where(d => d.groupId == groupId).OrderBy(d => d.groupNumber))
        {
            var members = detail.groupDetailTos ?? new();
            if (members.Count == 0) rows.Add(detail with { groupDetailTos = null });
            foreach (var member in members)
            {
                var student = data.students.Find(s => s.studentId == member.identityId);
                rows.Add(detail with
                {
                    studentId = member.identityId, userName = student?.userName, stuNo = student?.stuNo, groupDetailTos = null,
                });
            }
        }
        return rows;
    }

    // New grouping (Group_Change.AddGroup): the group by id, or a new one for class, subject and
    // teacher; its details are replaced by the ones sent.
    public Reply AddGroup(GroupBean? bean)
    {
        if (bean?.group == null) return Fail("没有小组");
        var group = groups.Find(g => g.id == bean.group.id);
        if (group == null)
        {
            if (bean.group.id != 0 || bean.group.classId == null) return Fail("没有该小组");
            group = bean.group;
            group.id = NextId();
            groups.Add(group);
        }
        details.RemoveAll(d => d.groupId == group.id);
        foreach (var sent in bean.groupDetailBeans ?? new())
        {
            details.Add(NewDetail(group, sent));
        }
        return Ok(DetailRows(group.id));
    }

    // Edited grouping (Group_Change.AddGroup2): a detail sent by id is kept, renumbered when a
    // groupNumber is sent and renamed when a name is sent; a detail sent without id is new, with
    // its members; the group's details not sent are removed.
    public Reply AddGroupDetails(GroupBean? bean)
    {
        var group = groups.Find(g => bean?.group != null && g.id == bean.group.id);
        if (group == null) return Fail("没有该小组");
        var kept = new List<GroupDetail>();
        foreach (var sent in bean!.groupDetailBeans ?? new())
        {
            var detail = sent.id == null ? null : details.Find(d => d.id == sent.id && d.groupId == group.id);
            if (detail == null)
            {
                detail = NewDetail(group, sent);
                details.Add(detail);
            }
            else
            {
                if (sent.groupNumber != 0) detail.groupNumber = sent.groupNumber;
                if (sent.groupDetailName != null) detail.groupDetailName = sent.groupDetailName;
            }
            kept.Add(detail);
        }
        details.RemoveAll(d => d.groupId == group.id && !kept.Contains(d));
        return Ok(DetailRows(group.id));
    }

    GroupDetail NewDetail(ClassGroup group, GroupDetail sent) => new()
    {
        id = NextId(), groupId = group.id, classId = group.classId, groupNumber = sent.groupNumber,
        groupDetailName = sent.groupDetailName, groupDetailTos = sent.groupDetailTos ?? new(),
    };

    // 4. Gifts

    // A gift that names a student is given to that student: it becomes a gift record of its class
    // and subject, and the answer is the records. The others are new gifts of the catalogue.
    public Reply AddGifts(List<Gift>? sent)
    {
        if (sent == null || sent.Count == 0) return Fail("没有礼品");
        var given = sent.Where(g => g.studentId != null).Select(g => new GiftRecord
        {
            id = NextId(), studentId = g.studentId, classId = g.classId, subjectId = g.subjectId,
            giftName = g.giftName, giftScore = g.giftScore, createBy = g.createBy, createTime = DateTime.Now,
        }).ToList();
        if (given.Count > 0)
        {
            data.giftRecords.AddRange(given);
            return Ok(given);
        }
        sent.ForEach(g => g.id = NextId());
        data.gifts.AddRange(sent);
        return Ok(sent);
    }

    IEnumerable<GiftRecord> ClassGiftRecords(Args a) => data.giftRecords.Where(r =>
        r.classId == a.Long("classId") && r.subjectId == a.Long("subjectId") && a.Within(r.createTime) &&
        (a["createBy"] == null || r.createBy == a["createBy"]));

    public Reply GiftRecords(Args a) => Ok(ClassGiftRecords(a).OrderByDescending(r => r.createTime).ToList());

    public Reply SumGiftRecords(Args a) => Ok(ClassGiftRecords(a).GroupBy(r => r.studentId)
        .Select(g => new GiftRecord
        {
            studentId = g.Key, classId = g.First().classId, subjectId = g.First().subjectId, giftScore = g.Sum(r => r.giftScore ?? 0),
        }).ToList());

    public Reply SchoolTerm(Args a)
    {
        var date = a.Time("dateTime");
        var term = data.terms.Find(t => date != null && t.startTime <= date && date <= t.endTime);
        return term == null ? Fail("该日期不在任何学期内") : Ok(term);
    }

    // 5. The resource library. Tags and resources are kept as the JSON the program sends, less
    // the two properties it computes itself (Size and Type). A listed resource carries its byte
    // count (size2) as Size, which the program turns into "N.NN M".

    public Reply Categories(Category? filter) =>
        Ok(data.categories.Where(c => filter?.status == null || c.status == filter.status).OrderBy(c => c.sort).ToList());

    public Reply Tags(JsonObject? filter) => Ok(data.tags.Where(t => Matches(t, filter, "status", "categoryId", "parentId")).ToList());

    public Reply AddTag(JsonObject? tag)
    {
        if (tag == null) return Fail("没有文件夹");
        tag["tagId"] = NextId();
        tag["status"] ??= 0;
        tag["createTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        data.tags.Add(tag);
        return Ok(tag);
    }

    public Reply EditTag(JsonObject? sent) => Edit(data.tags, sent, "tagId");

    public Reply DeleteTags(Args a) => Ok(data.tags.RemoveAll(t => a.List("ids").Contains(Text(t["tagId"]))));

    public Reply Resources(JsonObject? filter) =>
        Ok(data.resources.Where(r => Matches(r, filter, "status", "tagId", "categoryId")).Select(WithSize).ToList());

    static JsonObject WithSize(JsonObject resource)
    {
        var listed = (JsonObject)resource.DeepClone();
        listed["Size"] = resource["size2"]?.DeepClone();
        return listed;
    }

    public Reply AddResource(JsonObject? resource)
    {
        if (resource == null) return Fail("没有资源");
        Store(resource);
        return Ok(resource);
    }

    public Reply AddResources(List<JsonObject>? sent)
    {
        if (sent == null) return Fail("没有资源");
        sent.ForEach(Store);
        return Ok(sent.Count);
    }

    void Store(JsonObject resource)
    {
        resource.Remove("Size");
        resource.Remove("Type");
        if (string.IsNullOrEmpty(Text(resource["id"]))) resource["id"] = NextId().ToString();
        resource["createTime"] ??= DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        data.resources.RemoveAll(r => Text(r["id"]) == Text(resource["id"]));
        data.resources.Add(resource);
    }

    public Reply EditResource(JsonObject? sent) => Edit(data.resources, sent, "id");

    public Reply RemoveResources(Args a) => Ok(data.resources.RemoveAll(r => a.List("ids").Contains(Text(r["id"]))));

    static Reply Edit(List<JsonObject> items, JsonObject? sent, string key)
    {
        var item = items.Find(i => sent != null && Text(i[key]) == Text(sent[key]));
        if (item == null) return Fail("没有该记录");
        foreach (var (name, value) in sent!.ToList())
        {
            if (value != null && name != "Size" && name != "Type") item[name] = value.DeepClone();
        }
        return Ok(item);
    }

    static string Text(JsonNode? node) => node?.ToString() ?? "";

    // A filter property counts only when it is sent with a value.
    static bool Matches(JsonObject item, JsonObject? filter, params string[] keys) =>
        keys.All(k => filter?[k] == null || Text(item[k]) == Text(filter[k]));

    // Attachments: uploaded files on disk under UploadFolder, served at /uploads/<name>.

    public Reply Upload(IFormFile? file, string? fileType, string baseUrl)
    {
        if (file == null) return Fail("没有文件");
        var fileName = Path.GetFileName(file.FileName.Replace('\\', '/'));
        var fileId = Guid.NewGuid().ToString("N");
        var extension = Path.GetExtension(fileName);
        var stored = fileId + (extension == "" ? fileType : extension);
        using (var target = File.Create(Path.Combine(UploadFolder, stored)))
        {
            file.CopyTo(target);
        }
        var attachment = new Attachment
        {
            id = NextId(), fileName = fileName, filePath = "/uploads/" + stored, fileUrl = baseUrl + "/uploads/" + stored,
            fileId = fileId, fileType = fileType, size = file.Length,
        };
        attachments.Add(attachment);
        return Ok(attachment);
    }

    // The file on disk for an uploads path or name, or null when it is not there.
    public string? UploadedFile(string? path)
    {
        var name = Path.GetFileName((path ?? "").Replace('\\', '/'));
        var file = Path.Combine(UploadFolder, name);
        return name != "" && File.Exists(file) ? file : null;
    }

    public Reply DeleteFile(Args a)
    {
        var file = UploadedFile(a["filePath"]);
        if (file == null) return Fail("没有该文件");
        File.Delete(file);
        return Ok(a["filePath"]);
    }

    public Reply DeleteAttachments(IEnumerable<string> ids)
    {
        var gone = attachments.FindAll(x => ids.Contains(x.id.ToString()));
        foreach (var attachment in gone)
        {
            var file = UploadedFile(attachment.filePath);
            if (file != null) File.Delete(file);
            attachments.Remove(attachment);
        }
        return Ok(gone.Count);
    }

    // 6. Pictures named by the data (assessment and gift icons, avatars), served as blank PNGs.

    public bool IsPicture(string path)
    {
        var names = data.assessments.Select(x => x.assessmentImg)
            .Concat(data.gifts.Select(g => g.giftImg))
            .Concat(data.students.Select(s => s.avatar));
        return names.Any(n => n != null && string.Equals(PicturePath(n), PicturePath(path), StringComparison.OrdinalIgnoreCase));
    }

    static string PicturePath(string path)
    {
        var parts = path.Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries);
        return string.Join('/', parts);
    }
}
