/*
 * Unit tests for plug-in parts that run without Decal: SON.Setting's key§value files, MyTimer's
 * timed callbacks driven by Update with elapsed seconds, and Skills' lists by skill state.
 */
using System.IO;
using SON;
using Xunit;

namespace Charstats.Tests
{
    public class SettingTests
    {
        [Fact]
        public void WrittenValuesReadBackAndMissingKeysAreEmpty()
        {
            string file = Path.GetTempFileName();
            Setting setting = new Setting('§');
            setting.AddValue("Hidden", "false");
            // Adding the same key twice keeps only the last value, so "true" is read back.
            setting.AddValue("Hidden", "true");
            setting.Write(file);
            // A line with several values after the key reads back as a collection, here 6 and 7.
            File.AppendAllText(file, "Lum§6§7\n");

            Setting read = new Setting('§');
            Assert.True(read.Read(file));
            Assert.Equal("true", read.GetValue("Hidden"));
            Assert.Equal(new[] { "6", "7" }, read.GetCollection("Lum"));
            Assert.Null(read.GetValue("Missing"));
            Assert.Empty(read.GetCollection("Missing"));
        }

        [Fact]
        public void AnUnreadableFileIsReportedAndKeepsTheContents()
        {
            // Debug.m_File is pointed at a temp file so the failed read's report can be read back.
            SON.Debug.m_File = Path.GetTempFileName();
            Setting setting = new Setting('§');
            setting.AddValue("Debug", "true");
            Assert.False(setting.Read("/nonexistent/Set.dis"));
            // A failed Read returns false and leaves the values already set in place.
            Assert.Equal("true", setting.GetValue("Debug"));
            Assert.Contains("/nonexistent/Set.dis", File.ReadAllText(SON.Debug.m_File));
        }
    }

    public class MyTimerTests
    {
        [Fact]
        public void AOnceTimerRunsOnceAndARepeatableOneEveryPeriod()
        {
            MyTimer timers = new MyTimer();
            int once = 0, repeated = 0;
            timers.At(1, () => once++);
            timers.At(1, () => repeated++).Repetable = true;
            // Six updates of 0.5 s make 3 s. The once timer fires only at 1 s, while the
            // repeatable one fires at 1, 2 and 3 s, giving 3.
            for (int i = 0; i < 6; i++)
                timers.Update(.5);
            Assert.Equal(1, once);
            Assert.Equal(3, repeated);
        }

        [Fact]
        public void ATimerAddedFromACallbackRunsAtItsOwnTime()
        {
            MyTimer timers = new MyTimer();
            int inner = 0;
            // The inner timer is added during the first Update at 0.5 s. It does not fire in that
            // same pass but after its own 0.5 s, at the second Update.
            timers.At(.5, () => timers.At(.5, () => inner++));
            timers.Update(.5);
            Assert.Equal(0, inner);
            timers.Update(.5);
            Assert.Equal(1, inner);
        }
    }

    public class SkillsTests
    {
        [Fact]
        public void AnUpdateChangesTheSkillInPlaceAndAMoveChangesItsState()
        {
            Skills skills = new Skills();
            SkillData kept = new SkillData(35, 10, 100, 1);
            skills.UpdateSkill(eSkillState.Trained, kept);
            // An update for skill 35 changes the SkillData object already stored, so kept sees
            // Raised 20. The -1 is written as 4294967295, which is 2^32 − 1, the same bits read as
            // unsigned 32-bit.
            skills.UpdateSkill(eSkillState.Trained, new SkillData(35, 20, -1, 2));
            Assert.Equal(20, kept.Raised);
            Assert.Equal("35:20:4294967295:2", skills.GetSkills(eSkillState.Trained));
            // MoveSkill takes skill 35 out of trained and puts it, unchanged, into specialized.
            skills.MoveSkill(35, eSkillState.Specialized);
            Assert.Equal("", skills.GetSkills(eSkillState.Trained));
            Assert.Equal("35:20:4294967295:2", skills.GetSkills(eSkillState.Specialized));
        }
    }
}
