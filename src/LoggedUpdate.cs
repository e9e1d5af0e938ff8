/*
 * Reads one update log into memory, records where each line starts, then walks the lines once.
 * Each line that opens with a timestamp is an entry: its first word either sets a header value or
 * is a Begin or End marker that opens or closes clips in sections of the Structure, Actions and
 * Errors trees. getSections maps a marker's key to the sections it feeds and creates them on first
 * use. It also tracks which action's Loaded block is open, so a later Name line can rename that
 * action. Lines without a timestamp never change state; they only show up by lying inside a clip.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Ralbevio.AppLife.Update.MakeUpdate.UI.UpdateLogViewer.Properties;

namespace Ralbevio.AppLife.Update.MakeUpdate.UI.UpdateLogViewer {
	/// <summary>
	/// One update log file, parsed into its header values and its Structure, Actions and Errors
	/// section trees.
	/// </summary>
	internal class LoggedUpdate {
		/// <summary>
		/// This format is 23 characters long, so EntryTimeLength counts one more for the space
		/// after it.
		/// </summary>
		private const String EntryTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
		/// <summary>
		/// The timestamp and the one space after it.
		/// </summary>
		private const Int32 EntryTimeLength = 24;

		private String mFilePath;
		private String mLogText;
		/// <summary>
		/// Offset of each line's first character; a line ends where the next offset starts, or at
		/// the end of the text.
		/// </summary>
		private Int32[] mLineIndexes;
		private Guid mApplicationId;
		private String mApplicationName;
		private Guid mSessionId;
		private ApplyUpdateOptions mOptions;
		private UpdateElevationType mElevation;
		/// <summary>
		/// Starts as Failure and changes only when a Result line is read.
		/// </summary>
		private UpdateResult mResult = UpdateResult.Failure;
		private DateTime mStartTime;
		private DateTime mEndTime;
		private LogSection mStructure = new LogSection(Resources.LogTree_Structure_Root);
		private LogSection mActions = new LogSection(Resources.LogTree_Actions_Root);
		private LogSection mErrors = new LogSection(Resources.LogTree_Errors_Root);
		/// <summary>
		/// Finds an action's section by its number even after a Name line has renamed it away from
		/// the digits it was created under.
		/// </summary>
		private Dictionary<Int32, LogSection> mActionsByNumber = new Dictionary<Int32, LogSection>();

		/// <summary>
		/// Reads and parses a log file; a file that is no update log throws.
		/// </summary>
		internal static LoggedUpdate Load(String filePath) {
			// Read errors and parse errors from the constructor both pass to the caller.
			return new LoggedUpdate(filePath, File.ReadAllText(filePath, Encoding.UTF8));
		}

		private LoggedUpdate(String filePath, String logText) {
			mFilePath = filePath;
			mLogText = logText;

			// Example: "a\nbc\n" gives offsets 0 and 2; a trailing newline adds no empty line,
			// "a\nbc" gives the same two, and empty text gives none.
			List<Int32> lineIndexes = new List<Int32>();
			for (Int32 start = 0; start < logText.Length; ) {
				lineIndexes.Add(start);
				Int32 next = logText.IndexOf('\n', start);
				start = next < 0 ? logText.Length : next + 1;
			}
			mLineIndexes = lineIndexes.ToArray();

			Boolean isUpdateLog = false;
			Boolean hasEntry = false;
			// -1 while no action's Loaded block is open.
			Int32 loadingAction = -1;
			// Maps a Begin key to the sections it opened, so the End with the same key finishes
			// exactly those; a repeated Begin replaces the entry.
			Dictionary<String, LogSection[]> openSections = new Dictionary<String, LogSection[]>();
			for (Int32 line = 0; line < mLineIndexes.Length; line++) {
				String text = new LogClip(line, 1).Clip(logText, mLineIndexes, true).TrimEnd('\r', '\n');
				DateTime time;
				if (!tryParseEntryTime(text, out time)) {
					continue;
				}
				// Start and end times come from the first and last timestamped lines; continuation
				// lines do not move them.
				if (!hasEntry) {
					mStartTime = time;
					hasEntry = true;
				}
				mEndTime = time;

				String message = text.Substring(EntryTimeLength);
				// Example: "Begin Action 2 Error" gives space 5, key "Begin" and value "Action 2
				// Error"; with no space, both key and value are the whole message.
				Int32 space = message.IndexOf(' ');
				String value = message.Substring(space + 1);
				LogSection[] sections;
				switch (space < 0 ? message : message.Substring(0, space)) {
					case "Application:":
						space = value.IndexOf(' ');
						// The id runs to the first space and the rest is the name, which is empty
						// when there is no space; malformed id text makes the Guid constructor
						// throw and the load fail.
						mApplicationId = new Guid(space < 0 ? value : value.Substring(0, space));
						mApplicationName = space < 0 ? String.Empty : value.Substring(space + 1);
						isUpdateLog = true;
						break;
					case "Session:":
						mSessionId = new Guid(value);
						break;
					case "Options:":
						// Enum.Parse takes comma-separated flag names and combines them; an
						// unknown name throws.
						mOptions = (ApplyUpdateOptions)Enum.Parse(typeof(ApplyUpdateOptions), value);
						break;
					case "Elevation:":
						mElevation = (UpdateElevationType)Enum.Parse(typeof(UpdateElevationType), value);
						break;
					case "Result:":
						mResult = (UpdateResult)Enum.Parse(typeof(UpdateResult), value);
						break;
					case "Name:":
						// A Name line counts only inside a Loaded block. It renames the action to,
						// for example, "1: Copy files", and the Renamed event moves the parent's
						// lookup to the new name.
						if (loadingAction >= 0) {
							mActionsByNumber[loadingAction].Name = String.Format(CultureInfo.InvariantCulture, "{0}: {1}", loadingAction, value);
						}
						break;
					case "Begin":
						sections = getSections(value, ref loadingAction);
						foreach (LogSection section in sections) {
							// The clip starts on the Begin line and has no length until the
							// matching End finishes it.
							section.AddClip(new LogClip(line));
						}
						openSections[value] = sections;
						break;
					case "End":
						// An End with no open Begin finishes nothing, but a key ending in "
						// Loaded" still closes the Loaded block.
						if (openSections.TryGetValue(value, out sections)) {
							foreach (LogSection section in sections) {
								section.FinishClip(line);
							}
							openSections.Remove(value);
						}
						if (value.EndsWith(" Loaded", StringComparison.Ordinal)) {
							loadingAction = -1;
						}
						break;
				}
			}
			if (!isUpdateLog) {
				// Only a file with an Application line counts as an update log; an empty file
				// fails here too.
				throw new InvalidDataException(filePath);
			}

			// Sections still open when the file ends (cut short) run to its last line.
			foreach (LogSection[] sections in openSections.Values) {
				foreach (LogSection section in sections) {
					// With n lines the last index is n - 1, so the clip covers the lines from its
					// Begin to the end of the file.
					section.FinishClip(mLineIndexes.Length - 1);
				}
			}
		}

		/// <summary>
		/// The sections a Begin or End key names, made on first use; none for an unknown key.
		/// </summary>
		private LogSection[] getSections(String key, ref Int32 loadingAction) {
			// Each fixed key feeds one section; FinalError goes to the Errors tree and the others
			// to Structure.
			switch (key) {
				case "InitialSharedProperties":
					return new LogSection[] { mStructure.GetSection(Resources.LogTree_Structure_InitialSharedProperties, true) };
				case "LoadedActionLists":
					return new LogSection[] { mStructure.GetSection(Resources.LogTree_Structure_LoadedActionLists, true) };
				case "LoadedActions":
					return new LogSection[] { mStructure.GetSection(Resources.LogTree_Structure_LoadedActions, true) };
				case "GlobalError":
					return new LogSection[] { mStructure.GetSection(Resources.LogTree_Structure_GlobalError, true) };
				case "FinalError":
					return new LogSection[] { mErrors.GetSection(Resources.LogTree_Errors_FinalError, true) };
			}

			// Action <n> <stage>
			String[] parts = key.Split(' ');
			Int32 number;
			// Example: "Action 2 Error" splits into three parts with number 2. NumberStyles.None
			// accepts digits only, so signs and spaces fail.
			if (parts.Length != 3 || parts[0] != "Action" ||
			    !Int32.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out number)) {
				return new LogSection[0];
			}
			String stage;
			switch (parts[2]) {
				case "Loaded":
					stage = Resources.LogTree_Actions_Loaded;
					// Stored so that Name lines up to this block's End rename action number.
					loadingAction = number;
					break;
				case "Prepare":
					stage = Resources.LogTree_Actions_Prepare;
					break;
				case "Execute":
					stage = Resources.LogTree_Actions_Execute;
					break;
				case "RollbackPrepare":
					stage = Resources.LogTree_Actions_RollbackPrepare;
					break;
				case "RollbackExecute":
					stage = Resources.LogTree_Actions_RollbackExecute;
					break;
				case "Cleanup":
					stage = Resources.LogTree_Actions_Cleanup;
					break;
				case "Error":
					stage = Resources.LogTree_Actions_ActionError;
					break;
				default:
					return new LogSection[0];
			}
			LogSection action;
			if (!mActionsByNumber.TryGetValue(number, out action)) {
				// The first marker for a number names the child by its digits as written; later
				// markers find it by number, whatever it has been renamed to.
				action = mActions.GetSection(parts[1], true);
				mActionsByNumber.Add(number, action);
			}
			// An Error block feeds three sections, so the same lines show under Structure, under
			// the action and under Errors.
			if (parts[2] == "Error") {
				return new LogSection[] {
					mStructure.GetSection(Resources.LogTree_Structure_ActionError, true),
					action.GetSection(stage, true),
					mErrors.GetSection(Resources.LogTree_Errors_ActionError, true)
				};
			}
			return new LogSection[] { action.GetSection(stage, true) };
		}

		private static Boolean tryParseEntryTime(String line, out DateTime time) {
			time = DateTime.MinValue;
			// The space must come right after the 23-character timestamp; on any failure time is
			// MinValue and the result is false.
			return line.Length >= EntryTimeLength && line[EntryTimeLength - 1] == ' ' &&
			       DateTime.TryParseExact(line.Substring(0, EntryTimeLength - 1), EntryTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out time);
		}

		/// <summary>
		/// That part of the log text with the timestamp and its space cut from each entry line;
		/// continuation lines stay whole.
		/// </summary>
		internal static String GetLinesWithoutDates(String logText, Int32 start, Int32 length) {
			StringBuilder text = new StringBuilder(length);
			Int32 end = start + length;
			while (start < end) {
				// The search is limited to the span; adding 1 turns "not found" (-1) into 0, which
				// means the last piece runs to the span's end.
				Int32 next = logText.IndexOf('\n', start, end - start) + 1;
				if (next == 0) {
					next = end;
				}
				DateTime time;
				// The piece still includes its newline; entry lines skip 24 characters, the
				// timestamp and its space.
				Int32 from = tryParseEntryTime(logText.Substring(start, next - start), out time) ? start + EntryTimeLength : start;
				text.Append(logText, from, next - from);
				start = next;
			}
			return text.ToString();
		}

		internal String FilePath {
			get { return mFilePath; }
		}

		internal String LogText {
			get { return mLogText; }
		}

		internal Int32[] LineIndexes {
			get { return mLineIndexes; }
		}

		internal Guid ApplicationId {
			get { return mApplicationId; }
		}

		internal String ApplicationName {
			get { return mApplicationName; }
		}

		internal Guid SessionId {
			get { return mSessionId; }
		}

		internal ApplyUpdateOptions Options {
			get { return mOptions; }
		}

		internal UpdateElevationType Elevation {
			get { return mElevation; }
		}

		/// <summary>
		/// Failure when the log has no Result line, as when it was cut short.
		/// </summary>
		internal UpdateResult Result {
			get { return mResult; }
		}

		internal DateTime StartTime {
			get { return mStartTime; }
		}

		internal DateTime EndTime {
			get { return mEndTime; }
		}

		/// <summary>
		/// The Structure, Actions and Errors roots, always present.
		/// </summary>
		internal LogSection[] Sections {
			// A new array on each call, always in the order Structure, Actions, Errors.
			get { return new LogSection[] { mStructure, mActions, mErrors }; }
		}
	}
}
