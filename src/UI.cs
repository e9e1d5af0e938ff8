/*
 * Declares the shared option and result enums and two event delegate types.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Ralbevio.AppLife.Update.MakeUpdate.UI.UpdateLogViewer {
	/// <summary>
	/// Bit flags, each a distinct power of two so options combine with |; AutoClose (4) is declared
	/// after NoShutdown (8).
	/// </summary>
	[Flags()]
	internal enum ApplyUpdateOptions {
		None = 0,
		NoRestart = 1,
		NoUpdateWindow = 2,
		NoShutdown = 8,
		AutoClose = 4,
		WaitForCompletion = 16,
		KeepUpdateFile = 32,
	}
	internal enum UpdateElevationType {
		None = 0,
		AppLifeUpdateService = 1,
		Uac = 2,
	}
	internal enum UpdateResult {
		Success = 0,
		Failure = 1,
		Cancellation = 2,
	}
	internal delegate void ShowMessageEventHandler(object sender, ShowMessageEventArgs e);
	internal delegate void SectionRenamedEventHandler(object sender, SectionRenamedEventArgs e);
}
