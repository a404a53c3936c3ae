using System.Net;
using System.Text;

namespace SchoolApi.Tests;

public class LibraryTests : ServerTest
{
    const string Cms = "schoolApp/cms/";

    [Fact]
    public async Task FoldersAreAddedListedRenamedAndDeleted()
    {
        await Login();
        var categories = Rows(await Post(Cms + "category/list", new { categoryId = 0, status = 0 }));
        var added = Data(await Post(Cms + "xTags/add", new { tagId = 9731, tagName = "复习", parentId = 9730, tagType = "other", categoryId = 1000, userId = 10001, sort = 2 }));
        var tagId = Long(added, "tagId");
        await Post(Cms + "xTags/edit", new { tagId, tagName = "期末复习", parentId = 9730, categoryId = 1000, status = 0 });
        var tags = Rows(await Post(Cms + "xTags/list", new { tagId = 0, status = 0 }));

        Assert.Equal(4, categories.Count);
        Assert.NotEqual(9731, tagId);
        Assert.Equal("期末复习", tags.Single(t => Long(t, "tagId") == tagId).GetProperty("tagName").GetString());
        Assert.Equal(2, Data(await Post(Cms + "xTags/batchDelTags?ids=" + tagId + ",9731", null)).GetInt32());
        Assert.Equal(3, Rows(await Post(Cms + "xTags/list", new { tagId = 0, status = 0 })).Count);
    }

    [Fact]
    public async Task ResourcesAreAddedListedByFolderEditedAndRemoved()
    {
        await Login();
        await Post(Cms + "resource/add", new { id = "r1", title = "a.pdf", tagId = 9731, categoryId = 1000, size2 = "2048", Size = "2 KB", status = 0 });
        await Post(Cms + "resource/batchAdd", new[] { new { id = "r2", title = "b.pdf", tagId = 9740, categoryId = 2001, size2 = "10", status = 0 } });
        await Post(Cms + "resource/edit", new { title = "c.pdf", id = "r1" });
        var inFolder = Rows(await Post(Cms + "resource/list", new { tagId = 9731 }));

        Assert.Equal("c.pdf", inFolder.Single().GetProperty("title").GetString());
        Assert.Equal("2048", inFolder[0].GetProperty("Size").GetString());
        Assert.Equal(2, Rows(await Post(Cms + "resource/list", new { status = 0 })).Count);
        await Post(Cms + "resource/remove?ids=r1,r2", null);
        Assert.Empty(Rows(await Post(Cms + "resource/list", new { status = 0 })));
    }

    [Fact]
    public async Task AnUploadedFileIsServedAtItsUrlUntilDeleted()
    {
        await Login();
        var file = new ByteArrayContent(Encoding.UTF8.GetBytes("第一课"));
        file.Headers.Add("Content-Type", "multipart/form-data");
        var form = new MultipartFormDataContent { { file, "file", "课件.txt" }, { new StringContent(".txt", Encoding.UTF8, "application/json"), "fileType" } };
        var attachment = Data(await Send(HttpMethod.Post, "schoolApp/v1/api-public/upload", form));
        var url = attachment.GetProperty("fileUrl").GetString()!;
        var path = attachment.GetProperty("filePath").GetString()!;

        Assert.Equal("课件.txt", attachment.GetProperty("fileName").GetString());
        Assert.Equal("第一课", await Http.GetStringAsync(url));
        Assert.Equal(1, Code(await Send(HttpMethod.Delete, "schoolApp/files?filePath=" + path, null)));
        Assert.Equal(HttpStatusCode.NotFound, (await Http.GetAsync(url)).StatusCode);
        Assert.Equal(1, Data(await Post("schoolApp/v1/api-public/delAttachment?id=" + Long(attachment, "id"), null)).GetInt32());
        Assert.Equal(0, Data(await Post("schoolApp/v1/api-public/batchDelAttachment?ids=" + Long(attachment, "id"), null)).GetInt32());
    }
}
