/*
 * Checks model and helper rules that need no server: Resource's setters turning a byte count into
 * megabytes and a type into an icon path, XmlHelper and DownloadHelper reading back version files,
 * the equality that PersonalScore and Student use, MyTool's week and month bounds, ProcessCount's
 * countdown and PingYinHelper's initials. Each test builds its inputs directly, and the one that
 * writes a file uses a temp path and deletes it in finally.
 */
using RJ_Academic_Situation;
using RJ_Academic_Situation.model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace RJ_Academic_Situation.Tests
{
    public class RulesTests
    {
        [Fact]
        public void ResourceSizeReadsBackInMegabytesAndTypeGivesTheIcon()
        {
            // 1572864 bytes divided by 1048576 is 1.5, which reads back with two decimals and "
            // M"; the next line strips those two characters to parse the number.
            var resource = new Resource { Size = "1572864", Type = "pdf" };
            Assert.Equal("1.50 M", resource.Size);
            Assert.Equal(1.5, double.Parse(resource.Size.Substring(0, resource.Size.Length - 2)));
            Assert.Equal("/image/pdf.png", resource.Type);

            // Zero bytes reads back as an empty string, not as "0.00 M".
            resource.Size = "0";
            resource.Type = "unknown";
            Assert.Equal("", resource.Size);
            Assert.Equal("/image/pdf.png", resource.Type);
        }

        /// <summary>
        /// Gives an UpdateInfo with every listed field set, varying only the version, so a
        /// read-back can be checked beyond Version.
        /// </summary>
        private static UpdateInfo Info(string version)
        {
            return new UpdateInfo { Version = version, SoftName = "assistant", DownLoadUrl = "u", Size = "1", Time = "t", UpdateContent = "c", DownloadFileUnit = "M", AutoUpdateToolUrl = "a", ToolVersion = "0.3", VersionXml = "x" };
        }

        [Fact]
        public void XmlHelperReadsBackWhatItSaved()
        {
            string path = Path.GetTempFileName();
            try
            {
                // SaveToXml takes either a name-to-value dictionary or a list of UpdateInfo; each
                // call overwrites the same path.
                XmlHelper.Instance.SaveToXml(path, new Dictionary<string, string> { { "Version", "2.1" }, { "Size", "12" } });
                var saved = XmlHelper.Instance.ReadConfigOfManuscript(path);
                Assert.Equal("2.1", saved["Version"]);
                Assert.Equal("12", saved["Size"]);

                // The file keeps one Version element per entry, in list order, directly under the
                // root; GetConfigInfo gives the 2.2 entry, with the SoftName set by Info.
                XmlHelper.Instance.SaveToXml(path, new List<UpdateInfo> { new UpdateInfo { Version = "1.0" }, Info("2.2") });
                var found = DownloadHelper.GetConfigInfo(path);
                Assert.True(found.Item1);
                Assert.Equal("2.2", found.Item2.Version);
                Assert.Equal("assistant", found.Item2.SoftName);
                Assert.Equal(new[] { "1.0", "2.2" }, XDocument.Load(path).Root.Elements("Version").Select(x => x.Value));

                // A version file that lacks some elements still reads, those fields left null.
                File.WriteAllText(path, "<AutoConfig><Version>2.3</Version><Size>4</Size></AutoConfig>");
                var partial = DownloadHelper.GetConfigInfo(path);
                Assert.True(partial.Item1);
                Assert.Equal("2.3", partial.Item2.Version);
                Assert.Null(partial.Item2.ToolVersion);

                // A missing file gives null from ReadConfigOfManuscript and false in Item1 from
                // GetConfigInfo, not an exception.
                Assert.Null(XmlHelper.Instance.ReadConfigOfManuscript(path + ".missing"));
                Assert.False(DownloadHelper.GetConfigInfo(path + ".missing").Item1);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ScoresAndStudentsAreEqualByWhatTheMainWindowCompares()
        {
            var score = new PersonalScore { id = 1, identityId = 10, score = 2, assessmentType = 1 };
            // id is left out of equality and of the hash code: the same identityId, score and
            // assessmentType make two scores equal, and a different assessmentType makes them
            // differ.
            Assert.Equal(score, new PersonalScore { id = 2, identityId = 10, score = 2, assessmentType = 1 });
            Assert.NotEqual(score, new PersonalScore { identityId = 10, score = 2, assessmentType = 0 });
            Assert.Equal(score.GetHashCode(), new PersonalScore { id = 3, identityId = 10, score = 2, assessmentType = 1 }.GetHashCode());

            var student = new Student { id = 5, userName = "张三" };
            // A Student with the same id and no userName equals one that has a name, but a
            // different userName or a different id does not.
            Assert.Equal(student, new Student { id = 5 });
            Assert.NotEqual(student, new Student { id = 5, userName = "李四" });
            Assert.NotEqual(student, new Student { id = 6 });
        }

        [Fact]
        public void WeeksStartOnMondayAndMonthsOnTheFirst()
        {
            // 13 Dec 2026 is a Sunday. Its week starts on Monday 7 Dec at midnight and ends at
            // midnight on the Sunday itself, dropping the 15:30; a Monday is its own week start,
            // and leap-year February ends on the 29th.
            var sunday = new DateTime(2026, 12, 13, 15, 30, 0);
            Assert.Equal(new DateTime(2026, 12, 7), MyTool.GetTimeStartByType(sunday, "Week"));
            Assert.Equal(new DateTime(2026, 12, 13), MyTool.GetTimeEndByType(sunday, "Week"));
            var monday = new DateTime(2026, 12, 14);
            Assert.Equal(monday, MyTool.GetTimeStartByType(monday, "Week"));
            Assert.Equal(new DateTime(2024, 2, 1), MyTool.GetTimeStartByType(new DateTime(2024, 2, 10), "Month"));
            Assert.Equal(new DateTime(2024, 2, 29), MyTool.GetTimeEndByType(new DateTime(2024, 2, 10), "Month"));
        }

        [Fact]
        public void CountdownCountsOffToZeroAndThenStops()
        {
            // 61 seconds shows as 01:01; each ProcessCountDown takes off one second and returns
            // true, so two calls give 01:00 and then 00:59.
            var count = new ProcessCount(61);
            Assert.Equal("01", count.GetMinute());
            Assert.Equal("01", count.GetSecond());
            Assert.True(count.ProcessCountDown());
            Assert.Equal("01", count.GetMinute());
            Assert.Equal("00", count.GetSecond());
            Assert.True(count.ProcessCountDown());
            Assert.Equal("00", count.GetMinute());
            Assert.Equal("59", count.GetSecond());

            // From one second, the first call reaches zero and still returns true; the next
            // returns false, and the seconds stay at 00.
            var last = new ProcessCount(1);
            Assert.True(last.ProcessCountDown());
            Assert.False(last.ProcessCountDown());
            Assert.Equal("00", last.GetSecond());
        }

        [Fact]
        public void FirstSpellGivesPinyinInitialsAndKeepsOtherCharacters()
        {
            // Chinese characters give upper-case initials, including A for 阿; Latin letters keep
            // their case, and digits pass through unchanged.
            Assert.Equal("ZSF", PingYinHelper.GetFirstSpell("张三丰"));
            Assert.Equal("AWZ", PingYinHelper.GetFirstSpell("阿王座"));
            Assert.Equal("LiM", PingYinHelper.GetFirstSpell("Li明"));
            Assert.Equal("a1", PingYinHelper.GetFirstSpell("a1"));
        }
    }
}
