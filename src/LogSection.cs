using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using Ralbevio.AppLife.Update.MakeUpdate.UI.UpdateLogViewer.Properties;

namespace Ralbevio.AppLife.Update.MakeUpdate.UI.UpdateLogViewer {
	/// <summary>
	/// A named node of a log's section tree: its own clips and its child sections in order.
	/// </summary>
	internal class LogSection {
		private String mName;
		private List<LogClip> mClips = new List<LogClip>();
		private List<LogSection> mSections = new List<LogSection>();
		private Dictionary<String, LogSection> mSectionsByName = new Dictionary<String, LogSection>();

		internal event SectionRenamedEventHandler Renamed;

		internal LogSection(String name) {
			mName = name;
		}

		internal String Name {
			get { return mName; }
			set {
				String oldName = mName;
				mName = value;
				SectionRenamedEventHandler h = Renamed;
				if (h != null) {
					h(this, new SectionRenamedEventArgs(this, oldName, value));
				}
			}
		}

		internal ReadOnlyCollection<LogSection> Sections {
			get { return mSections.AsReadOnly(); }
		}

		/// <summary>
		/// The child of that name, made and appended on first use when create is true; else null.
		/// </summary>
		internal LogSection GetSection(String name, Boolean create) {
			LogSection section;
			if (!mSectionsByName.TryGetValue(name, out section) && create) {
				section = new LogSection(name);
				section.Renamed += section_Renamed;
				mSections.Add(section);
				mSectionsByName.Add(name, section);
			}
			return section;
		}

		private void section_Renamed(Object sender, SectionRenamedEventArgs e) {
			mSectionsByName.Remove(e.OldName);
			mSectionsByName[e.NewName] = e.Section;
		}

		internal void AddClip(LogClip clip) {
			mClips.Add(clip);
		}

		/// <summary>
		/// Finishes the last unfinished clip at lastLine, the line of its End marker.
		/// </summary>
		internal void FinishClip(Int32 lastLine) {
			Int32 i = mClips.FindLastIndex(c => !c.IsFinished);
			if (i >= 0) {
				mClips[i] = new LogClip(mClips[i].FirstLine, lastLine - mClips[i].FirstLine + 1);
			}
		}

		/// <summary>
		/// The text of this section's and its descendants' clips in line order, with a LogElided
		/// line wherever two clips are not adjacent.
		/// </summary>
		internal String GetText(String logText, Int32[] lineIndexes, Boolean includeDateTimes) {
			List<LogClip> clips = new List<LogClip>();
			addClipsTo(clips);
			clips.Sort((a, b) => a.FirstLine.CompareTo(b.FirstLine));

			StringBuilder text = new StringBuilder();
			Int32 nextLine = -1;
			foreach (LogClip clip in clips) {
				Int32 endLine = clip.FirstLine + clip.LineCount;
				if (endLine <= nextLine) {
					continue;
				}
				Int32 firstLine = Math.Max(clip.FirstLine, nextLine);
				if (nextLine >= 0 && firstLine > nextLine) {
					text.AppendLine(Resources.LogElided);
				}
				text.Append(new LogClip(firstLine, endLine - firstLine).Clip(logText, lineIndexes, includeDateTimes));
				nextLine = endLine;
			}
			return text.ToString();
		}

		private void addClipsTo(List<LogClip> clips) {
			clips.AddRange(mClips);
			foreach (LogSection section in mSections) {
				section.addClipsTo(clips);
			}
		}
	}
}
