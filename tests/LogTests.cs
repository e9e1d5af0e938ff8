/*
 * xUnit tests of log loading: the header values and section trees of a full log, a log that ends
 * inside an open section, reading an unfinished clip, and a file without an Application line. The
 * logs are written through TestStore.
 */
using System;
using System.IO;
using System.Linq;
using Ralbevio.AppLife.Update.MakeUpdate.UI.UpdateLogViewer.Properties;
using Xunit;

namespace Ralbevio.AppLife.Update.MakeUpdate.UI.UpdateLogViewer {
	public class LogTests {
		[Fact]
		public void LogIsReadIntoItsHeaderAndSectionTrees() {
			TestStore.NewStore();
			LoggedUpdate update = LoggedUpdate.Load(TestStore.WriteLog(TestStore.AppA, TestStore.SessionA1, "2026-12-01", "Cancellation", 18));

			Assert.Equal(TestStore.AppA, update.ApplicationId);
			Assert.Equal("Sample Editor", update.ApplicationName);
			Assert.Equal(TestStore.SessionA1, update.SessionId);
			Assert.Equal(ApplyUpdateOptions.NoRestart | ApplyUpdateOptions.AutoClose, update.Options);
			Assert.Equal(UpdateElevationType.Uac, update.Elevation);
			Assert.Equal(UpdateResult.Cancellation, update.Result);
			Assert.Equal(new TimeSpan(0, 0, 2, 5), update.EndTime - update.StartTime);
			// Action 2 keeps its digit name because no Name line renamed it.
			Assert.Equal(new[] { "Structure: Initial shared properties, Action error", "Actions: 1: Copy files, 2", "Errors: Action error, Final error" },
				update.Sections.Select(s => s.Name + ": " + String.Join(", ", s.Sections.Select(c => c.Name))));
			// The action was made as "1" and renamed by its Name line; the lookup follows.
			Assert.Null(update.Sections[1].GetSection("1", false));
			Assert.Equal("Loaded", update.Sections[1].GetSection("1: Copy files", false).Sections.Single().Name);

			// The two Structure sections' clips are not adjacent, so the elided line joins them.
			Assert.Equal(
				"2026-12-01 10:00:00.040 Begin InitialSharedProperties\n2026-12-01 10:00:00.050 Version = 2.0\n2026-12-01 10:00:00.060 End InitialSharedProperties\n" +
				"[...]\n" +
				"2026-12-01 10:00:01.000 Begin Action 2 Error\n2026-12-01 10:00:01.100 Access denied\n   at Setup.Copy()\n2026-12-01 10:00:01.200 End Action 2 Error\n",
				update.Sections[0].GetText(update.LogText, update.LineIndexes, true));
			// With timestamps hidden, the continuation line stays whole.
			Assert.Equal("Begin Action 2 Error\nAccess denied\n   at Setup.Copy()\nEnd Action 2 Error\nBegin FinalError\nUpdate failed\nEnd FinalError\n",
				update.Sections[2].GetText(update.LogText, update.LineIndexes, false));
		}

		[Fact]
		public void LogCutShortIsAFailureWhoseOpenSectionRunsToTheLastLine() {
			TestStore.NewStore();
			LoggedUpdate update = LoggedUpdate.Load(TestStore.WriteLog(TestStore.AppA, TestStore.SessionA1, "2026-12-01", "Success", 13));

			// With no Result line read, the result stays Failure.
			Assert.Equal(UpdateResult.Failure, update.Result);
			// The Error block never ended, so its clip runs to the last line.
			Assert.Equal("Begin Action 2 Error\nAccess denied\n   at Setup.Copy()\n", update.Sections[2].GetText(update.LogText, update.LineIndexes, false));
		}

		[Fact]
		public void UnfinishedClipCannotBeRead() {
			// A clip given only its first line is unfinished.
			InvalidOperationException e = Assert.Throws<InvalidOperationException>(() => new LogClip(0).Clip("text", new[] { 0 }, true));
			Assert.Equal(Resources.InvalidOperationException_UnfinishedClip, e.Message);
		}

		[Fact]
		public void FileThatIsNoUpdateLogFails() {
			String path = Path.GetTempFileName();
			File.WriteAllText(path, "2026-12-01 10:00:00.000 Just a line\nand another\n");
			// The line has a timestamp but is not an Application line, so loading throws.
			Assert.ThrowsAny<Exception>(() => LoggedUpdate.Load(path));
		}
	}
}
