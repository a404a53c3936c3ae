namespace SchoolApi.Tests;

public class ClassTests : ServerTest
{
    const long Ming = 2025030101, Li = 2025030102;

    static object Score(long student, int type, int score) =>
        new { assessmentId = type == 1 ? 1 : 5, classId = 301, identityId = student, subjectId = 11, assessmentType = type, score, userId = "10001" };

    [Fact]
    public async Task StudentsAndTheirCountComeFromTheClass()
    {
        await Login();
        var students = Rows(await Get("schoolApp/v1/api-infoGather/term/termToStudentsByClassId", "classId", "301"));

        Assert.Equal(5, students.Count);
        Assert.Equal(Ming, Long(students[0], "studentId"));
        Assert.Equal("/image\\avatar\\1.png", students[0].GetProperty("avatar").GetString());
        Assert.Equal("9", Data(await Get(Pc + "getStuCount", "classIds", "301,302", "schoolId", "1000010")).GetString());
    }

    [Fact]
    public async Task ScoresAreSummedByStudentAndTypeWithinTheTimeWindow()
    {
        await Login();
        var stored = Rows(await Post(Pc + "addPersonalScore?type=InteractiveClass_All", new[] { Score(Ming, 1, 2), Score(Ming, 1, 3), Score(Ming, 0, -1), Score(Li, 1, 1) }));
        var today = DateTime.Now.ToString("yyyy-MM-dd 00:00:00");
        var byStudent = Rows(await Get(Pc + "getSumByIdentityId", "classId", "301", "subjectId", "11", "startTime", today, "endTime", today));
        var byClass = Rows(await Get(Pc + "getSumByClassId", "subjectId", "11", "classId", "301"));
        var total = Rows(await Get(Pc + "getTotalSoreByIdentityId", "classId", "301", "subjectId", "11"));
        var later = DateTime.Now.AddDays(1).ToString("G", System.Globalization.CultureInfo.GetCultureInfo("en-US"));

        Assert.Equal(4, stored.Select(s => Long(s, "id")).Distinct().Count());
        Assert.Equal(5, byStudent.Single(r => Long(r, "identityId") == Ming && Long(r, "assessmentType") == 1).GetProperty("score").GetInt32());
        Assert.Equal(-1, byStudent.Single(r => Long(r, "identityId") == Ming && Long(r, "assessmentType") == 0).GetProperty("score").GetInt32());
        Assert.Equal(6, byClass.Single(r => Long(r, "assessmentType") == 1).GetProperty("score").GetInt32());
        Assert.Equal(4, total.Single(r => Long(r, "identityId") == Ming).GetProperty("score").GetInt32());
        Assert.Empty(Rows(await Get(Pc + "getSumByClassId", "subjectId", "11", "classId", "301", "startTime", later, "endTime", later)));
        Assert.Empty(Rows(await Get(Pc + "getSumByClassId", "subjectId", "12", "classId", "801")));
    }

    [Fact]
    public async Task UndoRemovesTheStoredScores()
    {
        await Login();
        var stored = Rows(await Post(Pc + "addPersonalScore?type=", new[] { Score(Ming, 1, 2), Score(Li, 1, 2) }));
        var group = Data(await Post(Pc + "addGroupScore?type=InteractiveClass_GroupScore", new { assessmentId = 1, assessmentType = 1, classId = 301, groupDetailId = 7, groupId = 5, userId = "10001", subjectId = 11, score = 2 }));

        await Post(Pc + "delPersonalScore", new[] { Long(stored[0], "id").ToString() });
        await Post(Pc + "delGroupScore", new[] { Long(group, "id").ToString() });

        Assert.Equal(Li, Long(Rows(await Get(Pc + "getTotalSoreByIdentityId", "classId", "301", "subjectId", "11")).Single(), "identityId"));
        Assert.Empty(Rows(await Get(Pc + "getSumGroupScore", "groupId", "5")));
    }

    [Fact]
    public async Task GroupsAreCreatedAndFilledAsGroupChangeSendsThem()
    {
        await Login();
        await Post(Pc + "addGroup", new
        {
            group = new { id = 0, classId = 301, subjectId = 11, createBy = 10001 },
            groupDetailBeans = new object[]
            {
                new { groupId = 0, groupNumber = 1, groupDetailName = "第1组", groupDetailTos = new[] { new { identityId = Ming }, new { identityId = Li } } },
                new { groupId = 0, groupNumber = 2, groupDetailName = "第2组", groupDetailTos = (object?)null },
            },
        });
        var groupId = Long(Rows(await Get(Pc + "getGroup", "createBy", "10001", "classId", "301", "subjectId", "11")).Single(), "id");
        var rows = Rows(await Get(Pc + "getGroupDetail", "groupId", groupId.ToString()));
        var first = Long(rows[0], "id");

        Assert.Equal(3, rows.Count);
        Assert.Equal(first, Long(rows[1], "id"));
        Assert.Equal("王小明", rows[0].GetProperty("userName").GetString());
        Assert.Equal(System.Text.Json.JsonValueKind.Null, rows[2].GetProperty("studentId").ValueKind);

        // Unchanged first group renumbered and renamed; the empty group dropped; a new one filled.
        await Post(Pc + "addGroupDetail", new
        {
            group = new { id = groupId },
            groupDetailBeans = new object[]
            {
                new { id = first, groupNumber = 2, groupDetailName = "红队" },
                new { groupId, groupNumber = 1, groupDetailName = "蓝队", groupDetailTos = new[] { new { identityId = 2025030103L } } },
            },
        });
        rows = Rows(await Get(Pc + "getGroupDetail", "groupId", groupId.ToString()));

        Assert.Equal(new[] { "蓝队", "红队", "红队" }, rows.Select(r => r.GetProperty("groupDetailName").GetString()));
        Assert.Equal(2025030103L, Long(rows[0], "studentId"));
        Assert.Equal(first, Long(rows[2], "id"));
    }

    [Fact]
    public async Task GiftsAndTheirRecordsAreKeptByClassSubjectAndTime()
    {
        await Login();
        await Post(Pc + "addGift", new[] { new { createBy = "10001", giftImg = "/image/gift/gift.png", giftName = "贴纸", giftScore = 3 } });
        var all = Rows(await Get(Pc + "getGiftRecord", "classId", "301", "subjectId", "11", "createBy", "10001"));
        var autumn = Rows(await Get(Pc + "getGiftRecord", "classId", "301", "subjectId", "11", "startTime", "2025/9/1 0:00:00", "endTime", "2026-01-31 00:00:00", "createBy", "10001"));
        var sums = Rows(await Get(Pc + "getSumGiftRecord", "classId", "301", "subjectId", "11"));
        var term = Data(await Get(Pc + "getSchoolTerm", "dateTime", "2026-03-05"));

        Assert.Contains(Rows(await Get(Pc + "getGift", "createBy", "10001")), g => g.GetProperty("giftName").GetString() == "贴纸");
        Assert.Equal(3, all.Count);
        Assert.Equal(2, autumn.Count);
        Assert.Equal(10, sums.Single(s => s.GetProperty("studentId").GetString() == Ming.ToString()).GetProperty("giftScore").GetInt32());
        Assert.Equal(new DateTime(2026, 2, 1), term.GetProperty("startTime").GetDateTime());
    }
}
