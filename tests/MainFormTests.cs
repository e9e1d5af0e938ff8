/*
 * Tests the log viewer window end to end against a temporary log store built by TestStore. Each
 * test points the program at a fresh store, opens the window through TestStore.Run or Open, drives
 * its controls and checks the lists, tree, text and selection. Persistence is checked in three
 * steps: closing a window saves the preferences, ReadPreferencesAgain clears the cached instance,
 * and a second window opens on the same store. The last test reaches an open window from outside
 * through an IPC client channel.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Windows.Forms;
using Ralbevio.AppLife.Update.MakeUpdate.UI.UpdateLogViewer.Properties;
using Xunit;

namespace Ralbevio.AppLife.Update.MakeUpdate.UI.UpdateLogViewer {
	public class MainFormTests {
		[Fact]
		public void WindowOpensWithItsResourcesAndComesBackAsItWasLeft() {
			// Reads every non-public static property of Resources except Culture. A resource that
			// is missing or cannot be loaded fails the test with its property name as the message.
			foreach (PropertyInfo resource in typeof(Resources).GetProperties(BindingFlags.NonPublic | BindingFlags.Static).Where(p => p.Name != "Culture")) {
				Assert.True(resource.GetValue(null) != null, resource.Name);
			}
			TestStore.NewStoreWithLogs();
			TestStore.Run(null, form => {
				Assert.Equal("Update Log Viewer", form.Text);
				Assert.Equal(new[] { TestStore.AppA.ToString(), TestStore.AppB.ToString() }, form.mAppList.Items.Cast<ListViewItem>().Select(i => i.Text));
				// These values differ from the defaults, so the second window can only show them
				// if closing this one saved them.
				form.Bounds = new Rectangle(40, 30, 820, 540);
				form.mSelectionSplit.SplitterDistance = 310;
				form.mLogSplit.SplitterDistance = 180;
			});
			// Clearing the cached preferences makes the next window read the file written on
			// close, instead of reusing the values held in memory.
			TestStore.ReadPreferencesAgain();
			TestStore.Run(null, form => {
				Assert.Equal(new Rectangle(40, 30, 820, 540), form.Bounds);
				Assert.Equal(310, form.mSelectionSplit.SplitterDistance);
				Assert.Equal(180, form.mLogSplit.SplitterDistance);
			});
		}

		/// <summary>
		/// The first text is cut off inside an element, so it cannot be read and the defaults stay,
		/// with IsDefault true. The second is well formed and is read, so IsDefault is false, yet a
		/// width of -5 by 300 still leaves UIWindowSize as Size.Empty.
		/// </summary>
		[Theory]
		[InlineData("<UserPreferences><UIWindowSize><Width>", true)]
		[InlineData("<UserPreferences><UIWindowSize><Width>-5</Width><Height>300</Height></UIWindowSize></UserPreferences>", false)]
		public void BadPreferencesDoNotStopTheWindow(String preferences, Boolean isDefault) {
			TestStore.NewStore();
			Directory.CreateDirectory(Path.GetDirectoryName(TestStore.PreferencesPath));
			File.WriteAllText(TestStore.PreferencesPath, preferences);
			TestStore.Run(null, form => {
				Assert.Equal(isDefault, UserPreferences.Instance.IsDefault);
				Assert.Equal(Size.Empty, UserPreferences.Instance.UIWindowSize);
				Assert.True(form.Visible && form.Width > 0);
			});
		}

		[Fact]
		public void SessionIdSelectsItsUpdateAndTree() {
			TestStore.NewStoreWithLogs();
			// Passing SessionB1 alone is enough to select application B and that update, with no
			// click needed.
			TestStore.Run(TestStore.SessionB1, form => {
				Assert.Equal(TestStore.AppB, (Guid)form.mAppList.SelectedItems[0].Tag);
				Assert.Equal("Sample Editor", form.mAppList.SelectedItems[0].Text);
				Assert.Equal(TestStore.SessionB1, TestStore.SelectedUpdate(form).SessionId);
				Assert.Equal(new[] { "Structure", "Actions", "Errors" }, form.mLogTree.Nodes.Cast<TreeNode>().Select(n => n.Text));
			});
		}

		[Fact]
		public void UpdatesAreListedNewestFirstAndHiddenByResult() {
			TestStore.NewStoreWithLogs();
			TestStore.Run(null, form => {
				TestStore.SelectApplication(form, TestStore.AppA);
				// Each sample log begins at 10:00:00.000 and writes its Result line at
				// 10:02:05.000, which gives the 2:05 min shown. A's newer update comes first.
				Assert.Equal(new[] { "2026-12-02 10:00:00 (2:05 min)", "2026-12-01 10:00:00 (2:05 min)" }, form.mUpdateList.Items.Cast<ListViewItem>().Select(i => i.Text));
				form.mHideFailureButton.PerformClick();
				Assert.Equal(UpdateResult.Success, ((LoggedUpdate)form.mUpdateList.Items.Cast<ListViewItem>().Single().Tag).Result);
			});
		}

		[Fact]
		public void SectionTextIsShownWithoutTimes() {
			TestStore.NewStoreWithLogs();
			TestStore.Run(TestStore.SessionA1, form => {
				// Nodes[2] is the Errors node. The expected text shows that its second child is
				// the FinalError section.
				form.mLogTree.SelectedNode = form.mLogTree.Nodes[2].Nodes[1];
				form.mHideTimesButton.PerformClick();
				// With times hidden, each line keeps only what followed its timestamp, and the
				// Begin and End lines of the section stay.
				Assert.Equal("Begin FinalError\nUpdate failed\nEnd FinalError\n", form.mLogText.Text);
			});
		}

		[Fact]
		public void SearchSelectsTheFirstNextAndPreviousMatch() {
			TestStore.NewStoreWithLogs();
			TestStore.Run(TestStore.SessionA1, form => {
				// The lower-case term still finds "Action", so the search ignores case. The
				// assertions locate the capitalised word with ordinal IndexOf, and its 6 letters
				// give the selection length.
				form.mSearchBox.Text = "action";
				form.mSearchButton.PerformClick();
				Int32 first = form.mLogText.SelectionStart;
				form.mNextButton.PerformClick();
				Int32 next = form.mLogText.SelectionStart;
				form.mPreviousButton.PerformClick();
				Assert.Equal(form.mLogText.Text.IndexOf("Action", StringComparison.Ordinal), first);
				Assert.Equal(form.mLogText.Text.IndexOf("Action", first + 1, StringComparison.Ordinal), next);
				Assert.Equal(first, form.mLogText.SelectionStart);
				Assert.Equal(6, form.mLogText.SelectionLength);
			});
		}

		[Fact]
		public void OpenedFilesReplaceTheUpdatesAndABadFileIsReported() {
			TestStore.NewStoreWithLogs();
			String good = TestStore.WriteLog(TestStore.AppA, TestStore.SessionA1, "2026-12-01", "Failure", 18);
			// GetTempFileName creates an empty file, which cannot be opened as an update log.
			String bad = Path.GetTempFileName();
			String message = null;
			TestStore.Run(null, form => {
				// openFiles waits on a modal message box for the bad file. The timer ticks while
				// that box is open, records its title and text, and closes it so that openFiles
				// can return.
				Timer closer = new Timer { Interval = 100 };
				closer.Tick += delegate {
					Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
					if (box != null) {
						// Mono's message box keeps its text in this field.
						message = box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
						box.Close();
					}
				};
				closer.Start();
				form.openFiles(new[] { bad, good });
				closer.Stop();
				Assert.Equal(TestStore.SessionA1, TestStore.SelectedUpdate(form).SessionId);
				// The opened files replace all three updates from the store, leaving only the good
				// file's update.
				Assert.Equal(1, form.mUpdateList.Items.Count);
			});
			Assert.Equal("Update Log Viewer: The file " + bad + " could not be opened as an update log.", message);
			TestStore.ReadPreferencesAgain();
			// The preferences saved on close point the reopened window back at the opened file's
			// path.
			TestStore.Run(null, form => Assert.Equal(good, TestStore.SelectedUpdate(form).FilePath));
		}

		[Fact]
		public void LastSelectionComesBackInANewWindow() {
			TestStore.NewStoreWithLogs();
			// Nodes[1] is the Actions node. Its first child is the "1: Copy files" action, and
			// that action's first child is "Loaded".
			TestStore.Run(TestStore.SessionA1, form => form.mLogTree.SelectedNode = form.mLogTree.Nodes[1].Nodes[0].Nodes[0]);
			TestStore.ReadPreferencesAgain();
			TestStore.Run(null, form => {
				Assert.Equal(TestStore.SessionA1, TestStore.SelectedUpdate(form).SessionId);
				Assert.Equal("Loaded", form.mLogTree.SelectedNode.Text);
				Assert.Equal("1: Copy files", form.mLogTree.SelectedNode.Parent.Text);
			});
		}

		[Fact]
		public void AnotherProgramShowsAnApplicationAndClosesTheWindow() {
			TestStore.NewStoreWithLogs();
			MainForm form = TestStore.Open(null);
			// Named, since Mono's server channel takes the default name.
			IpcClientChannel channel = new IpcClientChannel("test client", new BinaryClientFormatterSinkProvider());
			ChannelServices.RegisterChannel(channel, false);
			try {
				// The port name and object URI must match what the window registered as its
				// server.
				Communicator communicator = (Communicator)Activator.GetObject(typeof(Communicator), "ipc://UpdateLogViewer/Communicator");
				Guid appC = Guid.NewGuid();
				// Application C is written only after the window has loaded the store, so
				// selecting it needs the store to be read again.
				TestStore.WriteLog(appC, Guid.NewGuid(), "2026-12-05", "Success", 18);
				communicator.Show(appC);
				// Messages are pumped until an application is selected and mLoader is null again,
				// since the window acts on the call through its own message handling.
				TestStore.Pump(() => form.mAppList.SelectedItems.Count > 0 && form.mLoader == null);
				Assert.Equal(appC, (Guid)form.mAppList.SelectedItems[0].Tag);
				Assert.Equal(appC, TestStore.SelectedUpdate(form).ApplicationId);
				communicator.Close();
				TestStore.Pump(() => form.IsDisposed);
			} finally {
				// Closes the window only if Close through the communicator did not, and
				// unregisters the client channel so that it does not stay registered for later
				// tests.
				if (!form.IsDisposed) {
					form.Close();
				}
				ChannelServices.UnregisterChannel(channel);
			}
		}
	}
}
