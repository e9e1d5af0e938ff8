/*
 * Keeps the log viewer's window layout, filter switches, last selections and application names,
 * stored as XML in the user's local application data folder. Instance loads the file once per
 * process and caches the object, so later changes stay in memory until Save is called. load falls
 * back to a fresh instance flagged IsDefault when the file is missing, unreadable or malformed,
 * and otherwise clamps out-of-range values with normalize. Save writes the current state back,
 * creating the folder if needed, and swallows I/O and XML errors.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace Ralbevio.AppLife.Update.MakeUpdate.UI.UpdateLogViewer {
	public class UserPreferences {
		private static UserPreferences mInstance = null;

		private Point mUIWindowLocation;
		private Size mUIWindowSize;
		private FormWindowState mUIWindowState;
		private Int32 mSelectionPaneWidth;
		private Int32 mAppSelectorHeight;
		private Int32 mLogFilterWidth;
		private Guid mLastSelectedAppId;
		private DateTime mLastSelectedTime;
		private Collection<String> mLastSelectedLogFileList;
		private String mLastSelectedSection;
		private String mLastSelectedSectionData;
		private Boolean mHideSuccess;
		private Boolean mHideFailure;
		private Boolean mHideCancelled;
		private Boolean mHideTimes;
		private Collection<ApplicationNameInfo> mApplicationNames;
		private Boolean mIsDefault;

		internal static UserPreferences Instance {
			get {
				if (mInstance == null) {
					mInstance = load();
				}
				return mInstance;
			}
		}

		private static String PreferencesPath {
			// Combines the local application data folder with a vendor and product subfolder and
			// the file name LogViewerPreferences.xml.
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Contoso Labs\AppLife Update\LogViewerPreferences.xml"); }
		}

		/// <summary>
		/// The collections are created here because their properties are get-only and XmlSerializer
		/// adds deserialized items into the existing instances.
		/// </summary>
		private UserPreferences() {
			mLastSelectedLogFileList = new Collection<String>();
			mApplicationNames = new Collection<ApplicationNameInfo>();
		}

		public Point UIWindowLocation {
			get { return mUIWindowLocation; }
			set { mUIWindowLocation = value; }
		}

		public Size UIWindowSize {
			get { return mUIWindowSize; }
			set { mUIWindowSize = value; }
		}

		/// <summary>
		/// Only Normal or Maximized are accepted, and Minimized throws; a file holding another
		/// value therefore fails deserialization, and load falls back to defaults.
		/// </summary>
		[XmlAttribute()]
		public FormWindowState UIWindowState {
			get { return mUIWindowState; }
			set {
				switch (value) {
					case FormWindowState.Normal:
					case FormWindowState.Maximized:
						mUIWindowState = value;
						break;
					default:
						throw new InvalidEnumArgumentException("value", (Int32)value, typeof(FormWindowState));
				}
			}
		}

		[XmlAttribute()]
		public Int32 SelectionPaneWidth {
			get { return mSelectionPaneWidth; }
			set { mSelectionPaneWidth = value; }
		}

		[XmlAttribute()]
		public Int32 AppSelectorHeight {
			get { return mAppSelectorHeight; }
			set { mAppSelectorHeight = value; }
		}

		[XmlAttribute()]
		public Int32 LogFilterWidth {
			get { return mLogFilterWidth; }
			set { mLogFilterWidth = value; }
		}

		[XmlAttribute()]
		public Guid LastSelectedAppId {
			get { return mLastSelectedAppId; }
			set { mLastSelectedAppId = value; }
		}

		[XmlAttribute()]
		public DateTime LastSelectedTime {
			get { return mLastSelectedTime; }
			set { mLastSelectedTime = value; }
		}

		[XmlAttribute()]
		public String LastSelectedSection {
			get { return mLastSelectedSection; }
			set { mLastSelectedSection = value; }
		}

		[XmlAttribute()]
		public String LastSelectedSectionData {
			get { return mLastSelectedSectionData; }
			set { mLastSelectedSectionData = value; }
		}

		[XmlAttribute()]
		public Boolean HideSuccess {
			get { return mHideSuccess; }
			set { mHideSuccess = value; }
		}

		[XmlAttribute()]
		public Boolean HideFailure {
			get { return mHideFailure; }
			set { mHideFailure = value; }
		}

		[XmlAttribute()]
		public Boolean HideCancelled {
			get { return mHideCancelled; }
			set { mHideCancelled = value; }
		}

		[XmlAttribute()]
		public Boolean HideTimes {
			get { return mHideTimes; }
			set { mHideTimes = value; }
		}

		/// <summary>
		/// Get-only, so callers and the serializer change the contents rather than replace the
		/// collection.
		/// </summary>
		public Collection<ApplicationNameInfo> ApplicationNames {
			get { return mApplicationNames; }
		}

		public Collection<String> LastSelectedLogFileList {
			get { return mLastSelectedLogFileList; }
		}

		/// <summary>
		/// Set only by load when no stored preferences could be read, letting callers tell
		/// first-run defaults from saved values.
		/// </summary>
		internal Boolean IsDefault {
			get { return mIsDefault; }
		}

		/// <summary>
		/// A size with any negative side becomes Size.Empty, so a width of -5 resets both sides to
		/// 0; negative pane widths and heights become 0.
		/// </summary>
		private void normalize() {
			if (mUIWindowSize.Width < 0 || mUIWindowSize.Height < 0) {
				mUIWindowSize = Size.Empty;
			}
			if (mUIWindowState != FormWindowState.Normal && mUIWindowState != FormWindowState.Maximized) {
				mUIWindowState = FormWindowState.Normal;
			}
			if (mSelectionPaneWidth < 0) {
				mSelectionPaneWidth = 0;
			}
			if (mAppSelectorHeight < 0) {
				mAppSelectorHeight = 0;
			}
		}

		private static UserPreferences load() {
			UserPreferences pref = null;

			try {
				// FileMode.Open throws FileNotFoundException, an IOException, when no file has
				// been saved yet, which leads to the default path below.
				using (FileStream s = File.Open(PreferencesPath, FileMode.Open)) {
					XmlSerializer xser = new XmlSerializer(typeof(UserPreferences));
					// Deserialize reports malformed XML or rejected property values as
					// InvalidOperationException; catching it leaves pref null.
					try {
						pref = (UserPreferences)xser.Deserialize(s);
					} catch (InvalidOperationException) {
					}
				}
			} catch (IOException) {
			} catch (ArgumentException) {
			} catch (UnauthorizedAccessException) {
			} catch (NotSupportedException) {
			} catch (XmlException) {
			}

			if (pref == null) {
				pref = new UserPreferences();
				pref.mIsDefault = true;
			} else {
				pref.normalize();
			}

			return pref;
		}

		internal void Save() {
			try {
				// The folder may not exist before the first save, and File.Open does not create
				// it.
				if (!Directory.Exists(Path.GetDirectoryName(PreferencesPath))) {
					Directory.CreateDirectory(Path.GetDirectoryName(PreferencesPath));
				}
				// FileMode.Create truncates an existing file, so the old contents are fully
				// replaced.
				using (FileStream s = File.Open(PreferencesPath, FileMode.Create)) {
					XmlSerializer xser = new XmlSerializer(typeof(UserPreferences));
					XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
					// Mapping the empty prefix to the empty namespace keeps the serializer from
					// adding xsi and xsd namespace declarations to the root element.
					ns.Add(String.Empty, String.Empty);
					xser.Serialize(s, this, ns);
				}
			} catch (IOException) {
			} catch (ArgumentException) {
			} catch (UnauthorizedAccessException) {
			} catch (NotSupportedException) {
			} catch (XmlException) {
			}
		}
	}
}
