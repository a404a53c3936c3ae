/*
 * Plain data shapes that System.Text.Json reads from request bodies and writes into replies, and
 * that School keeps in memory; Seed is the root of data.json, and School adds to, edits and
 * removes from its lists in place. ClassTeacher, Student and GroupDetail are records, so School
 * can answer with altered copies made by with expressions (teacher names, score totals, one row
 * per group member) while the stored item stays as it was.
 */
using System.Text.Json.Nodes;

namespace SchoolApi;

// The shapes the classroom assistant sends and reads, named as its models spell them.

public record Reply(int code, object? data, string msg);

public class Teacher
{
    public string userId { get; set; } = "";
    public string userName { get; set; } = "";
    public string telephone { get; set; } = "";
    public string password { get; set; } = "";
    public string? schoolId { get; set; }
    public int? roleId { get; set; }
    public string? roleName { get; set; }
    public string? openId { get; set; }
}

public class UserBean
{
    public string? id { get; set; }
    public string? userId { get; set; }
    public string? userName { get; set; }
    public string? telephone { get; set; }
    public string? schoolId { get; set; }
    public string? openId { get; set; }
    public int? roleId { get; set; }
    public string? roleName { get; set; }
    public string? acctToken { get; set; }
}

public record ClassTeacher
{
    public string? teacherUserId { get; set; }
    public string? teacherName { get; set; }
    public long? classId { get; set; }
    public long? subjectClassId { get; set; }
    public long? schoolId { get; set; }
    public int? gradeNum { get; set; }
    public string? gradeName { get; set; }
    public string? className { get; set; }
    public string? subjectName { get; set; }
    public int? roleId { get; set; }
    public string? token { get; set; }
}

public record Student
{
    public int id { get; set; }
    public long? studentId { get; set; }
    public long? classId { get; set; }
    public string? userName { get; set; }
    public int? stuNo { get; set; }
    public string? avatar { get; set; }
    public int? totalScore { get; set; }
}

public class Assessment
{
    public int id { get; set; }
    public int? assessmentType { get; set; }
    public string? assessmentName { get; set; }
    public int? assessmentScore { get; set; }
    public string? assessmentImg { get; set; }
    public string? createBy { get; set; }
}

public class Gift
{
    public long? id { get; set; }
    public string? giftName { get; set; }
    public int? giftScore { get; set; }
    public string? giftImg { get; set; }
    public string? createBy { get; set; }
    public string? studentId { get; set; }
    public long? classId { get; set; }
    public long? subjectId { get; set; }
}

public class GiftRecord
{
    public long? id { get; set; }
    public string? studentId { get; set; }
    public long? classId { get; set; }
    public long? subjectId { get; set; }
    public string? giftName { get; set; }
    public int? giftScore { get; set; }
    public string? createBy { get; set; }
    public DateTime? createTime { get; set; }
}

public class Term
{
    public string? termName { get; set; }
    public DateTime? startTime { get; set; }
    public DateTime? endTime { get; set; }
}

public class Upgrade
{
    public string? id { get; set; }
    public string? systemType { get; set; }
    public string? currentVersion { get; set; }
    public string? forceVersion { get; set; }
    public string? toolUrl { get; set; }
    public string? appPackageUrl { get; set; }
    public string? remark { get; set; }
    public string? size { get; set; }
}

public class Category
{
    public long categoryId { get; set; }
    public long? parentId { get; set; }
    public string? categoryName { get; set; }
    public int? sort { get; set; }
    public int? status { get; set; }
}

public class LoginRecord
{
    public string? version { get; set; }
    public string? telephone { get; set; }
    public string? userName { get; set; }
    public DateTime? createTime { get; set; }
}

public class PersonalScore
{
    public long? id { get; set; }
    public long? classId { get; set; }
    public int? subjectId { get; set; }
    public long? identityId { get; set; }
    public int? assessmentId { get; set; }
    public int? assessmentType { get; set; }
    public int? score { get; set; }
    public string? userId { get; set; }
    public DateTime? createTime { get; set; }
}

public class GroupScore
{
    public long? id { get; set; }
    public long? classId { get; set; }
    public int? subjectId { get; set; }
    public long? groupId { get; set; }
    public long? groupDetailId { get; set; }
    public int? assessmentId { get; set; }
    public int? assessmentType { get; set; }
    public int? score { get; set; }
    public string? userId { get; set; }
    public DateTime? createTime { get; set; }
}

public class ClassGroup
{
    public long id { get; set; }
    public long? classId { get; set; }
    public int? subjectId { get; set; }
    public long? createBy { get; set; }
}

public class GroupDetailTo
{
    public long? identityId { get; set; }
}

// Stored as sent by Group_Change (groupDetailTos are the members); answered one row per member.
public record GroupDetail
{
    public long? id { get; set; }
    public long? groupId { get; set; }
    public long? classId { get; set; }
    public int groupNumber { get; set; }
    public string? groupDetailName { get; set; }
    public long? studentId { get; set; }
    public string? userName { get; set; }
    public int? stuNo { get; set; }
    public int totalScore { get; set; }
    public List<GroupDetailTo>? groupDetailTos { get; set; }
}

public class GroupBean
{
    public ClassGroup? group { get; set; }
    public List<GroupDetail>? groupDetailBeans { get; set; }
}

public class Attachment
{
    public long id { get; set; }
    public string? fileName { get; set; }
    public string? filePath { get; set; }
    public string? fileUrl { get; set; }
    public string? fileId { get; set; }
    public string? fileType { get; set; }
    public long size { get; set; }
}

// data.json: what the server starts from.
public class Seed
{
    public List<Upgrade> upgrades { get; set; } = new();
    public List<Teacher> teachers { get; set; } = new();
    public List<ClassTeacher> classes { get; set; } = new();
    public List<Student> students { get; set; } = new();
    public List<Assessment> assessments { get; set; } = new();
    public List<Gift> gifts { get; set; } = new();
    public List<GiftRecord> giftRecords { get; set; } = new();
    public List<Term> terms { get; set; } = new();
    public List<Category> categories { get; set; } = new();
    public List<JsonObject> tags { get; set; } = new();
    public List<JsonObject> resources { get; set; } = new();
    public string wechatOpenId { get; set; } = "";
}
