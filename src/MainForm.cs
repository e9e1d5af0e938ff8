/*
 * Lists applications found in the log store and each one's logged updates, and shows the chosen
 * update's section tree and text. Selecting an application starts a BackgroundWorker that loads
 * its .log files; on completion, stored application names are refreshed and showUpdates sorts the
 * list and refills it through fillUpdates. Selecting an update rebuilds the tree, and selecting a
 * node or toggling Hide times redraws the text. The pending fields carry a selection, set from the
 * start-up session id or from saved preferences, through to the next fill. An IPC channel lets
 * another process show or close the window, and closing saves layout and selection to preferences.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Windows.Forms;
using Ralbevio.AppLife.Update.MakeUpdate.UI.UpdateLogViewer.Properties;

namespace Ralbevio.AppLife.Update.MakeUpdate.UI.UpdateLogViewer {
	/// <summary>
	/// The viewer window: applications and their updates on the left, the selected update's
	/// section tree and text on the right.
	/// </summary>
	internal class MainForm : Form {
		internal ToolStripButton mOpenButton = new ToolStripButton(Resources.OpenFile);
		internal ToolStripButton mHideSuccessButton = new ToolStripButton(Resources.LoggedSuccess);
		internal ToolStripButton mHideFailureButton = new ToolStripButton(Resources.LoggedFailure);
		internal ToolStripButton mHideCancelledButton = new ToolStripButton(Resources.LoggedCancelled);
		/// <summary>
		/// Shown as text only, set below, since it is given no image.
		/// </summary>
		internal ToolStripButton mHideTimesButton = new ToolStripButton("Hide times");
		internal ToolStripTextBox mSearchBox = new ToolStripTextBox();
		internal ToolStripButton mSearchButton = new ToolStripButton(Resources.Search);
		internal ToolStripButton mPreviousButton = new ToolStripButton(Resources.ArrowUp);
		internal ToolStripButton mNextButton = new ToolStripButton(Resources.ArrowDown);
		internal ToolStripLabel mStatusLabel = new ToolStripLabel(Resources.WorkingStill);
		internal SplitContainer mSelectionSplit = new SplitContainer();
		internal SplitContainer mAppSplit = new SplitContainer();
		internal SplitContainer mLogSplit = new SplitContainer();
		internal ListView mAppList = new ListView();
		internal ListView mUpdateList = new ListView();
		internal TreeView mLogTree = new TreeView();
		internal TextBox mLogText = new TextBox();

		/// <summary>
		/// Session to select at start-up; OnLoad looks for it once.
		/// </summary>
		private Guid? mUpdateSessionId;
		/// <summary>
		/// Kept so OnFormClosed can unregister it.
		/// </summary>
		private IpcServerChannel mChannel;
		/// <summary>
		/// The load of the selected application's logs; null when none is running.
		/// </summary>
		internal BackgroundWorker mLoader;
		/// <summary>
		/// The selected application's updates or the opened files', newest first.
		/// </summary>
		private List<LoggedUpdate> mUpdates = new List<LoggedUpdate>();
		/// <summary>
		/// What the next filled update list and section tree select, when set.
		/// </summary>
		private Guid? mPendingSessionId;
		/// <summary>
		/// Start time to match when no session id is pending.
		/// </summary>
		private DateTime? mPendingTime;
		/// <summary>
		/// Text of the node to select in the next tree built, with mPendingSectionData holding its
		/// parent's text (null for a root).
		/// </summary>
		private String mPendingSection;
		private String mPendingSectionData;

		internal MainForm(Guid? updateSessionId) {
			mUpdateSessionId = updateSessionId;
			Text = Resources.DialogTitle;
			Size = new Size(900, 600);

			mHideTimesButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
			// All four buttons toggle and share one handler, which tells Hide times apart from the
			// result filters by sender.
			foreach (ToolStripButton button in new ToolStripButton[] { mHideSuccessButton, mHideFailureButton, mHideCancelledButton, mHideTimesButton }) {
				button.CheckOnClick = true;
				button.CheckedChanged += hideButton_CheckedChanged;
			}
			// Mono gives a tool strip text box no width of its own.
			mSearchBox.TextBox.MinimumSize = new Size(150, 0);
			mStatusLabel.Alignment = ToolStripItemAlignment.Right;
			mOpenButton.Click += openButton_Click;
			mSearchButton.Click += delegate { find(0, true); };
			// Searching from one past the selection start skips the current match; Previous
			// searches from one before it, so the selected match is not found again.
			mNextButton.Click += delegate { find(mLogText.SelectionStart + 1, true); };
			mPreviousButton.Click += delegate { find(mLogText.SelectionStart - 1, false); };
			ToolStrip toolStrip = new ToolStrip();
			toolStrip.Items.AddRange(new ToolStripItem[] { mOpenButton, new ToolStripSeparator(), mHideSuccessButton, mHideFailureButton, mHideCancelledButton, mHideTimesButton,
				new ToolStripSeparator(), mSearchBox, mSearchButton, mPreviousButton, mNextButton, mStatusLabel });
			toolStrip.GripStyle = ToolStripGripStyle.Hidden;

			mAppSplit.Orientation = Orientation.Horizontal;
			mSelectionSplit.Panel1.Controls.Add(mAppSplit);
			mSelectionSplit.Panel2.Controls.Add(mLogSplit);
			mAppSplit.Panel1.Controls.Add(mAppList);
			mAppSplit.Panel2.Controls.Add(mUpdateList);
			mLogSplit.Panel1.Controls.Add(mLogTree);
			mLogSplit.Panel2.Controls.Add(mLogText);
			foreach (ListView list in new ListView[] { mAppList, mUpdateList }) {
				list.View = View.Details;
				list.HeaderStyle = ColumnHeaderStyle.None;
				list.Columns.Add(String.Empty, 400);
				list.FullRowSelect = true;
				list.MultiSelect = false;
				list.HideSelection = false;
			}
			mAppList.Sorting = SortOrder.Ascending;
			// An update item's image is chosen by index into this list.
			mUpdateList.SmallImageList = new ImageList();
			// In the order of UpdateResult, so an update's result is its image index.
			mUpdateList.SmallImageList.Images.AddRange(new Image[] { Resources.LoggedSuccess, Resources.LoggedFailure, Resources.LoggedCancelled });
			mLogTree.HideSelection = false;
			mLogText.Multiline = true;
			mLogText.ReadOnly = true;
			mLogText.WordWrap = false;
			mLogText.ScrollBars = ScrollBars.Both;
			mLogText.HideSelection = false;
			// Every pane fills its container.
			foreach (Control control in new Control[] { mSelectionSplit, mAppSplit, mLogSplit, mAppList, mUpdateList, mLogTree, mLogText }) {
				control.Dock = DockStyle.Fill;
			}
			Controls.Add(mSelectionSplit);
			// WinForms docks the last added control first, so the tool strip takes the top and the
			// split, added earlier, fills the rest.
			Controls.Add(toolStrip);

			mAppList.SelectedIndexChanged += appList_SelectedIndexChanged;
			mUpdateList.SelectedIndexChanged += updateList_SelectedIndexChanged;
			// Choosing a node only redraws the text.
			mLogTree.AfterSelect += delegate { showText(); };

			UserPreferences preferences = UserPreferences.Instance;
			if (!preferences.IsDefault) {
				StartPosition = FormStartPosition.Manual;
				Location = preferences.UIWindowLocation;
				// An empty saved size keeps the size set above.
				if (preferences.UIWindowSize != Size.Empty) {
					Size = preferences.UIWindowSize;
				}
				WindowState = preferences.UIWindowState;
			}

			// Other processes reach the Communicator service through this channel name.
			mChannel = new IpcServerChannel("UpdateLogViewer");
			ChannelServices.RegisterChannel(mChannel, false);
			// The service stays registered for the process; only the channel goes with the window.
			if (RemotingConfiguration.GetRegisteredWellKnownServiceTypes().Length == 0) {
				RemotingConfiguration.RegisterWellKnownServiceType(typeof(Communicator), "Communicator", WellKnownObjectMode.SingleCall);
			}
			// Communicator's events are static, so the form subscribes here and must unsubscribe
			// when it closes.
			Communicator.ShowMessageReceived += communicator_ShowMessageReceived;
			Communicator.CloseMessageReceived += communicator_CloseMessageReceived;
		}

		/// <summary>
		/// The log store beside the preferences file: one folder per application id, one .log
		/// file per applied update.
		/// </summary>
		internal static String LogsPath {
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Contoso Labs\AppLife Update\Logs"); }
		}

		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			UserPreferences preferences = UserPreferences.Instance;
			// A saved distance of zero or less falls back to the default.
			mSelectionSplit.SplitterDistance = preferences.SelectionPaneWidth > 0 ? preferences.SelectionPaneWidth : 250;
			mAppSplit.SplitterDistance = preferences.AppSelectorHeight > 0 ? preferences.AppSelectorHeight : 150;
			mLogSplit.SplitterDistance = preferences.LogFilterWidth > 0 ? preferences.LogFilterWidth : 200;
			// Setting Checked to true raises hideButton_CheckedChanged, which swaps the images and
			// fills the still empty update list.
			mHideSuccessButton.Checked = preferences.HideSuccess;
			mHideFailureButton.Checked = preferences.HideFailure;
			mHideCancelledButton.Checked = preferences.HideCancelled;
			mHideTimesButton.Checked = preferences.HideTimes;

			fillApplications();
			if (mUpdateSessionId.HasValue) {
				foreach (ListViewItem item in mAppList.Items) {
					// Loads each listed application's logs on the UI thread until one holds the
					// session. Making the session pending before selecting means the fill after
					// the worker's load selects it, and the return skips the saved selection.
					if (loadApplication((Guid)item.Tag).Exists(u => u.SessionId == mUpdateSessionId.Value)) {
						mPendingSessionId = mUpdateSessionId;
						selectApplication((Guid)item.Tag);
						return;
					}
				}
			}
			if (!preferences.IsDefault) {
				mPendingTime = preferences.LastSelectedTime;
				mPendingSection = preferences.LastSelectedSection;
				mPendingSectionData = preferences.LastSelectedSectionData;
				// A saved file list wins over the saved application. An empty application id
				// matches no item, so nothing is selected.
				if (preferences.LastSelectedLogFileList.Count > 0) {
					openFiles(new List<String>(preferences.LastSelectedLogFileList));
				} else {
					selectApplication(preferences.LastSelectedAppId);
				}
			}
		}

		protected override void OnFormClosed(FormClosedEventArgs e) {
			// Unsubscribe and drop the channel first, so later messages do not reach a closed
			// form.
			Communicator.ShowMessageReceived -= communicator_ShowMessageReceived;
			Communicator.CloseMessageReceived -= communicator_CloseMessageReceived;
			ChannelServices.UnregisterChannel(mChannel);

			UserPreferences preferences = UserPreferences.Instance;
			// A minimized or maximized window keeps its normal bounds; minimized comes back as
			// Normal, since UIWindowState refuses it.
			Rectangle bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
			preferences.UIWindowLocation = bounds.Location;
			preferences.UIWindowSize = bounds.Size;
			preferences.UIWindowState = WindowState == FormWindowState.Maximized ? FormWindowState.Maximized : FormWindowState.Normal;
			preferences.SelectionPaneWidth = mSelectionSplit.SplitterDistance;
			preferences.AppSelectorHeight = mAppSplit.SplitterDistance;
			preferences.LogFilterWidth = mLogSplit.SplitterDistance;
			preferences.HideSuccess = mHideSuccessButton.Checked;
			preferences.HideFailure = mHideFailureButton.Checked;
			preferences.HideCancelled = mHideCancelledButton.Checked;
			preferences.HideTimes = mHideTimesButton.Checked;

			// The file list is saved only when no application is selected, which after openFiles
			// is the case. With a selected application, its id and an empty list are saved, so the
			// next start selects the application again.
			preferences.LastSelectedAppId = mAppList.SelectedItems.Count > 0 ? (Guid)mAppList.SelectedItems[0].Tag : Guid.Empty;
			preferences.LastSelectedLogFileList.Clear();
			if (mAppList.SelectedItems.Count == 0) {
				foreach (LoggedUpdate update in mUpdates) {
					preferences.LastSelectedLogFileList.Add(update.FilePath);
				}
			}
			LoggedUpdate selected = getSelectedUpdate();
			// MinValue when nothing is selected. The next OnLoad then makes it pending, no update
			// matches it, and fillUpdates falls back to the newest.
			preferences.LastSelectedTime = selected == null ? DateTime.MinValue : selected.StartTime;
			TreeNode node = mLogTree.SelectedNode;
			preferences.LastSelectedSection = node == null ? null : node.Text;
			// The node is saved by its text and its parent's text, the pair findNode matches on;
			// roots save a null parent.
			preferences.LastSelectedSectionData = node == null || node.Parent == null ? null : node.Parent.Text;
			preferences.Save();
			base.OnFormClosed(e);
		}

		private void communicator_ShowMessageReceived(Object sender, ShowMessageEventArgs e) {
			// The message arrives on a remoting thread, so the work is posted to the UI thread.
			BeginInvoke((MethodInvoker)delegate {
				if (WindowState == FormWindowState.Minimized) {
					WindowState = FormWindowState.Normal;
				}
				Show();
				Activate();
				if (e.ApplicationId.HasValue) {
					// Refilled first so an application whose folder appeared since start-up can be
					// selected.
					fillApplications();
					selectApplication(e.ApplicationId.Value);
				}
			});
		}

		private void communicator_CloseMessageReceived(Object sender, EventArgs e) {
			// Close is queued on the UI thread for the same reason.
			BeginInvoke((MethodInvoker)Close);
		}

		/// <summary>
		/// One item per store folder named by a Guid, shown by the application's recorded name.
		/// </summary>
		private void fillApplications() {
			mAppList.Items.Clear();
			if (Directory.Exists(LogsPath)) {
				foreach (String folder in Directory.GetDirectories(LogsPath)) {
					Guid id;
					// Folders whose names do not parse as Guids are skipped.
					if (Guid.TryParse(Path.GetFileName(folder), out id)) {
						// The item's Tag holds the id, which the handlers and preferences use; the
						// list is sorted by the shown name.
						mAppList.Items.Add(getApplicationName(id)).Tag = id;
					}
				}
			}
		}

		/// <summary>
		/// Linear search of the saved names; null when the application has none recorded yet.
		/// </summary>
		private static ApplicationNameInfo findApplicationName(Guid applicationId) {
			foreach (ApplicationNameInfo info in UserPreferences.Instance.ApplicationNames) {
				if (info.ApplicationId == applicationId) {
					return info;
				}
			}
			return null;
		}

		private static String getApplicationName(Guid applicationId) {
			ApplicationNameInfo info = findApplicationName(applicationId);
			return info == null ? applicationId.ToString() : info.Name;
		}

		private void selectApplication(Guid applicationId) {
			foreach (ListViewItem item in mAppList.Items) {
				if ((Guid)item.Tag == applicationId) {
					// Selecting raises SelectedIndexChanged, which starts the load; an id not in
					// the list selects nothing.
					item.Selected = true;
				}
			}
		}

		private static List<LoggedUpdate> loadApplication(Guid applicationId) {
			List<LoggedUpdate> updates = new List<LoggedUpdate>();
			// Runs on the worker thread when an application is selected, and on the UI thread from
			// OnLoad.
			foreach (String file in Directory.GetFiles(Path.Combine(LogsPath, applicationId.ToString()), "*.log")) {
				try {
					updates.Add(LoggedUpdate.Load(file));
				} catch (Exception) {
					// A file that is no update log is left out of the list.
				}
			}
			return updates;
		}

		private void appList_SelectedIndexChanged(Object sender, EventArgs e) {
			// Clearing the selection, as openFiles does, starts no load and leaves the update list
			// as it is.
			if (mAppList.SelectedItems.Count == 0) {
				return;
			}
			// Each selection gets its own worker and replaces mLoader, so an earlier load's
			// completion is dropped below.
			mLoader = new BackgroundWorker();
			mLoader.DoWork += (s, a) => a.Result = loadApplication((Guid)a.Argument);
			mLoader.RunWorkerCompleted += loader_RunWorkerCompleted;
			mStatusLabel.Image = Resources.WorkingAnimated;
			// The id is passed as the argument so the worker never touches the list view.
			mLoader.RunWorkerAsync(mAppList.SelectedItems[0].Tag);
		}

		private void loader_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e) {
			// A load that another selection or opened files have replaced is dropped.
			if (sender != mLoader) {
				return;
			}
			mLoader = null;
			mStatusLabel.Image = Resources.WorkingStill;
			List<LoggedUpdate> updates = (List<LoggedUpdate>)e.Result;
			foreach (LoggedUpdate update in updates) {
				// Every loaded update records its application name in preferences, the last one
				// loaded winning, then every item is relabelled.
				ApplicationNameInfo info = findApplicationName(update.ApplicationId);
				if (info == null) {
					UserPreferences.Instance.ApplicationNames.Add(new ApplicationNameInfo(update.ApplicationId, update.ApplicationName));
				} else {
					info.Name = update.ApplicationName;
				}
			}
			foreach (ListViewItem item in mAppList.Items) {
				item.Text = getApplicationName((Guid)item.Tag);
			}
			showUpdates(updates);
		}

		private void openButton_Click(Object sender, EventArgs e) {
			using (OpenFileDialog dialog = new OpenFileDialog()) {
				dialog.Multiselect = true;
				dialog.Filter = "*.log|*.log";
				if (dialog.ShowDialog(this) == DialogResult.OK) {
					openFiles(dialog.FileNames);
				}
			}
		}

		/// <summary>
		/// Shows the updates of these files in place of an application's; a file that fails is
		/// named in a message box and the others still open.
		/// </summary>
		internal void openFiles(IEnumerable<String> fileNames) {
			List<LoggedUpdate> updates = new List<LoggedUpdate>();
			foreach (String fileName in fileNames) {
				try {
					updates.Add(LoggedUpdate.Load(fileName));
				} catch (Exception) {
					MessageBox.Show(this, String.Format(CultureInfo.CurrentCulture, Resources.OpenFile_Error, fileName), Resources.DialogTitle,
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			// Clearing mLoader makes a pending application load drop its result. Clearing the
			// application selection starts no new load, and the empty selection marks the list as
			// opened files for OnFormClosed.
			mLoader = null;
			mStatusLabel.Image = Resources.WorkingStill;
			mAppList.SelectedItems.Clear();
			showUpdates(updates);
		}

		private void showUpdates(List<LoggedUpdate> updates) {
			// Newest first by start time.
			updates.Sort((a, b) => b.StartTime.CompareTo(a.StartTime));
			mUpdates = updates;
			fillUpdates();
		}

		/// <summary>
		/// Lists the updates that the hide buttons let through, then selects the pending one,
		/// else the one selected before, else the newest.
		/// </summary>
		private void fillUpdates() {
			// Taken before clearing so a refilter keeps the same update selected.
			LoggedUpdate selected = getSelectedUpdate();
			mUpdateList.Items.Clear();
			foreach (LoggedUpdate update in mUpdates) {
				// A result that is neither Success nor Failure is filtered by the Cancelled
				// button; logs without a Result line count as Failure.
				if (update.Result == UpdateResult.Success ? mHideSuccessButton.Checked :
				    update.Result == UpdateResult.Failure ? mHideFailureButton.Checked : mHideCancelledButton.Checked) {
					continue;
				}
				TimeSpan duration = update.EndTime - update.StartTime;
				// Example: 1 h 5 min 3 s has TotalHours 1.08, so it uses the hours format with 1,
				// 5, 3; 2 min 5 s uses the minutes format with 0, 2, 5. Casting TotalHours keeps
				// 25 h as 25, where Hours would give 1.
				String durationFormat = duration.TotalHours >= 1 ? Resources.UpdateDurationFormatHours :
				                        duration.TotalMinutes >= 1 ? Resources.UpdateDurationFormatMinutes : Resources.UpdateDurationFormatSeconds;
				String name = String.Format(CultureInfo.CurrentCulture, Resources.UpdateLogNameFormat,
					update.StartTime.ToString(Resources.UpdateTimeFormat, CultureInfo.CurrentCulture),
					String.Format(CultureInfo.CurrentCulture, durationFormat, (Int32)duration.TotalHours, duration.Minutes, duration.Seconds));
				// The result's numeric value is the image index, matching the image order set in
				// the constructor.
				mUpdateList.Items.Add(name, (Int32)update.Result).Tag = update;
			}

			ListViewItem select = mUpdateList.Items.Count > 0 ? mUpdateList.Items[0] : null;
			foreach (ListViewItem item in mUpdateList.Items) {
				LoggedUpdate update = (LoggedUpdate)item.Tag;
				// A pending session id beats a pending time, which beats the earlier selection;
				// when nothing matches, the first item, the newest, stays chosen.
				if (mPendingSessionId.HasValue ? update.SessionId == mPendingSessionId.Value :
				    mPendingTime.HasValue ? update.StartTime == mPendingTime.Value : update == selected) {
					select = item;
					break;
				}
			}
			// Cleared even without a match, so they apply to one fill only; mPendingSection is
			// cleared where the tree uses it.
			mPendingSessionId = null;
			mPendingTime = null;
			if (select != null) {
				// Selecting raises updateList_SelectedIndexChanged, which builds the tree and
				// text.
				select.Selected = true;
				select.EnsureVisible();
			}
		}

		private LoggedUpdate getSelectedUpdate() {
			return mUpdateList.SelectedItems.Count > 0 ? (LoggedUpdate)mUpdateList.SelectedItems[0].Tag : null;
		}

		private void updateList_SelectedIndexChanged(Object sender, EventArgs e) {
			// The tree is rebuilt from scratch for each selection, with only the roots expanded.
			mLogTree.Nodes.Clear();
			LoggedUpdate update = getSelectedUpdate();
			if (update != null) {
				foreach (LogSection section in update.Sections) {
					TreeNode node = createNode(section);
					mLogTree.Nodes.Add(node);
					node.Expand();
				}
				if (mPendingSection != null) {
					// Null when no node matches, which leaves the whole log shown.
					mLogTree.SelectedNode = findNode(mLogTree.Nodes, mPendingSectionData, mPendingSection);
					mPendingSection = null;
				}
			}
			showText();
		}

		private static TreeNode createNode(LogSection section) {
			TreeNode node = new TreeNode(section.Name);
			// The Tag keeps the section for showText and findNode.
			node.Tag = section;
			foreach (LogSection child in section.Sections) {
				node.Nodes.Add(createNode(child));
			}
			return node;
		}

		/// <summary>
		/// The node of the section named name under a section named parentName (a root when
		/// parentName is null), found through the parent's lookup, which follows renames.
		/// </summary>
		private static TreeNode findNode(TreeNodeCollection nodes, String parentName, String name) {
			foreach (TreeNode node in nodes) {
				LogSection parent = node.Parent == null ? null : (LogSection)node.Parent.Tag;
				// A root matches by text when no parent name was saved. A deeper node matches when
				// its parent section has the saved name and that parent's lookup by name gives
				// this node's section. Example: "Loaded" under "1: Copy files" finds action 1's
				// Loaded node. The search is depth-first and the first match wins.
				if (parent == null ? parentName == null && node.Text == name :
				    parent.Name == parentName && parent.GetSection(name, false) == node.Tag) {
					return node;
				}
				TreeNode found = findNode(node.Nodes, parentName, name);
				if (found != null) {
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// The selected section's text, else the whole log, with or without the timestamps.
		/// </summary>
		private void showText() {
			LoggedUpdate update = getSelectedUpdate();
			if (update == null) {
				mLogText.Text = String.Empty;
			} else if (mLogTree.SelectedNode != null) {
				// Timestamps are included unless Hide times is checked.
				mLogText.Text = ((LogSection)mLogTree.SelectedNode.Tag).GetText(update.LogText, update.LineIndexes, !mHideTimesButton.Checked);
			} else {
				// With no node selected, the whole log is read as one clip spanning every line.
				mLogText.Text = new LogClip(0, update.LineIndexes.Length).Clip(update.LogText, update.LineIndexes, !mHideTimesButton.Checked);
			}
		}

		private void hideButton_CheckedChanged(Object sender, EventArgs e) {
			// Hide times only changes the text, not which updates are listed.
			if (sender == mHideTimesButton) {
				showText();
				return;
			}
			// A checked filter button shows the Off variant of its image.
			mHideSuccessButton.Image = mHideSuccessButton.Checked ? Resources.LoggedSuccessOff : Resources.LoggedSuccess;
			mHideFailureButton.Image = mHideFailureButton.Checked ? Resources.LoggedFailureOff : Resources.LoggedFailure;
			mHideCancelledButton.Image = mHideCancelledButton.Checked ? Resources.LoggedCancelledOff : Resources.LoggedCancelled;
			fillUpdates();
		}

		/// <summary>
		/// Selects the next match of the search text from start on, or the previous one ending
		/// at start, in the log text.
		/// </summary>
		private void find(Int32 start, Boolean forward) {
			String text = mLogText.Text;
			String term = mSearchBox.Text;
			// An empty term, a start before the text (Previous at position 0) or past its end
			// (Next at the end) changes nothing.
			if (term.Length == 0 || start < 0 || start > text.Length) {
				return;
			}
			// Matching ignores case using the current culture.
			Int32 index = forward ? text.IndexOf(term, start, StringComparison.CurrentCultureIgnoreCase) :
			                        text.LastIndexOf(term, start, StringComparison.CurrentCultureIgnoreCase);
			if (index >= 0) {
				mLogText.Select(index, term.Length);
				mLogText.ScrollToCaret();
			}
		}
	}
}
