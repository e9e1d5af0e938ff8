using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests share the preferences, the log store's environment variable and the IPC channel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ralbevio.AppLife.Update.MakeUpdate.UI.UpdateLogViewer {
	/// <summary>
	/// A temporary log store of two applications, and the window opened on it as Program opens it.
	/// </summary>
	internal static class TestStore {
		internal static readonly Guid AppA = new Guid("3f2504e0-4f89-11d3-9a0c-0305e82c3301");
		internal static readonly Guid AppB = new Guid("7c9e6679-7425-40de-944b-e07fc1f90ae7");
		internal static readonly Guid SessionA1 = new Guid("a1a1a1a1-0000-0000-0000-000000000000");
		internal static readonly Guid SessionA2 = new Guid("a2a2a2a2-0000-0000-0000-000000000000");
		internal static readonly Guid SessionB1 = new Guid("b1b1b1b1-0000-0000-0000-000000000000");

		private const String SampleLog =
			"{0} 10:00:00.000 Application: {1} Sample Editor\n" +
			"{0} 10:00:00.010 Session: {2}\n" +
			"{0} 10:00:00.020 Options: NoRestart, AutoClose\n" +
			"{0} 10:00:00.030 Elevation: Uac\n" +
			"{0} 10:00:00.040 Begin InitialSharedProperties\n" +
			"{0} 10:00:00.050 Version = 2.0\n" +
			"{0} 10:00:00.060 End InitialSharedProperties\n" +
			"{0} 10:00:00.070 Begin Action 1 Loaded\n" +
			"{0} 10:00:00.080 Name: Copy files\n" +
			"{0} 10:00:00.090 End Action 1 Loaded\n" +
			"{0} 10:00:01.000 Begin Action 2 Error\n" +
			"{0} 10:00:01.100 Access denied\n" +
			"   at Setup.Copy()\n" +
			"{0} 10:00:01.200 End Action 2 Error\n" +
			"{0} 10:00:01.300 Begin FinalError\n" +
			"{0} 10:00:01.400 Update failed\n" +
			"{0} 10:00:01.500 End FinalError\n" +
			"{0} 10:02:05.000 Result: {3}\n";

		/// <summary>
		/// Points the program at a new empty store and preferences file.
		/// </summary>
		internal static void NewStore() {
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "UpdateLogViewer.Tests." + Guid.NewGuid().ToString("N")));
			ReadPreferencesAgain();
		}

		/// <summary>
		/// A: a failed update on 12-01 and a successful one on 12-02; B: a cancelled one.
		/// </summary>
		internal static void NewStoreWithLogs() {
			NewStore();
			WriteLog(AppA, SessionA1, "2026-12-01", "Failure", 18);
			WriteLog(AppA, SessionA2, "2026-12-02", "Success", 18);
			WriteLog(AppB, SessionB1, "2026-11-20", "Cancellation", 18);
		}

		internal static void ReadPreferencesAgain() {
			typeof(UserPreferences).GetField("mInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}

		internal static String PreferencesPath {
			get { return Path.Combine(Path.GetDirectoryName(MainForm.LogsPath), "LogViewerPreferences.xml"); }
		}

		/// <summary>
		/// Writes the first lineCount lines of the sample log into the application's folder.
		/// </summary>
		internal static String WriteLog(Guid applicationId, Guid sessionId, String day, String result, Int32 lineCount) {
			String folder = Path.Combine(MainForm.LogsPath, applicationId.ToString());
			Directory.CreateDirectory(folder);
			String path = Path.Combine(folder, sessionId + ".log");
			String[] lines = String.Format(SampleLog, day, applicationId, sessionId, result).Split('\n');
			File.WriteAllText(path, String.Join("\n", lines, 0, lineCount) + "\n");
			return path;
		}

		internal static MainForm Open(Guid? updateSessionId) {
			MainForm form = new MainForm(updateSessionId);
			form.Show();
			Pump(() => form.mLoader == null);
			return form;
		}

		/// <summary>
		/// Opens the window, runs the test on it and closes it, which saves the preferences.
		/// </summary>
		internal static void Run(Guid? updateSessionId, Action<MainForm> test) {
			MainForm form = Open(updateSessionId);
			try {
				test(form);
			} finally {
				form.Close();
			}
		}

		internal static void SelectApplication(MainForm form, Guid applicationId) {
			foreach (ListViewItem item in form.mAppList.Items) {
				item.Selected = (Guid)item.Tag == applicationId;
			}
			Pump(() => form.mLoader == null);
		}

		internal static LoggedUpdate SelectedUpdate(MainForm form) {
			return (LoggedUpdate)form.mUpdateList.SelectedItems[0].Tag;
		}

		/// <summary>
		/// Handles window messages until done, for at most half a minute.
		/// </summary>
		internal static void Pump(Func<Boolean> done) {
			DateTime until = DateTime.Now.AddSeconds(30);
			while (!done()) {
				Assert.True(DateTime.Now < until, "timed out");
				Application.DoEvents();
				Thread.Sleep(10);
			}
			Application.DoEvents();
		}
	}
}
