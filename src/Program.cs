/*
 * Starts the log viewer's main window after hooking assembly resolution, so the update library
 * assemblies load from a PublicAssemblies folder beside the executable's parent directory. An
 * optional single command-line argument is parsed as a session Guid and handed to MainForm, and
 * unparsable input leaves it null. All resolve handlers load through loadAssemblyByName, which
 * uses a per-thread guard to stop a resolve for an assembly from recursing into itself.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Ralbevio.AppLife.Update.MakeUpdate.UI.UpdateLogViewer {
	internal static class Program {
		/// <summary>
		/// Per-thread because AssemblyResolve can be raised on any thread; holds the name currently
		/// being loaded so a nested resolve for the same assembly returns null instead of looping.
		/// </summary>
		[ThreadStatic()]
		private static AssemblyName mCurrentlyLoadingName = null;

		[STAThread()]
		private static void Main(String[] args) {
			// Registered before anything else runs, so the handler is already in place when
			// MainForm or later code first needs those assemblies.
			AppDomain.CurrentDomain.AssemblyResolve += AppDomain_AssemblyResolve;

			Guid? updateSessionId = null;
			// Only exactly one argument is considered; an argument such as "abc" throws
			// FormatException, which is swallowed and leaves the id null.
			if (args != null && args.Length == 1) {
				try {
					updateSessionId = new Guid(args[0]);
				} catch (ArgumentException) {
				} catch (FormatException) {
				} catch (OverflowException) {
				}
			}

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm(updateSessionId));
		}

		/// <summary>
		///   Loads the update library assemblies from the PublicAssemblies folder.
		/// </summary>
		/// <param name="sender">Unused.</param>
		/// <param name="e">Assembly full name.</param>
		internal static Assembly AppDomain_AssemblyResolve(Object sender, ResolveEventArgs e) {
			// Engine.Core.Design must be tested before Engine.Core, because the shorter name is a
			// prefix of the longer; in the other order a Design request would load the Core dll.
			if (e.Name.StartsWith("Ralbevio.AppLife.Update.Controller", StringComparison.Ordinal)) {
				// GetFullPath collapses the "..": an executable in C:\App\bin gives
				// C:\App\PublicAssemblies\ plus the dll name.
				return loadAssemblyByName(
					new AssemblyName(e.Name) {
						CodeBase =
							Path.GetFullPath(
								String.Format(CultureInfo.InvariantCulture, @"{0}\..\PublicAssemblies\Ralbevio.AppLife.Update.Controller.dll",
									Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)))
					});
			}
			if (e.Name.StartsWith("Ralbevio.AppLife.Update.Engine.Core.Design", StringComparison.Ordinal)) {
				return loadAssemblyByName(
					new AssemblyName(e.Name) {
						CodeBase =
							Path.GetFullPath(
								String.Format(CultureInfo.InvariantCulture, @"{0}\..\PublicAssemblies\Ralbevio.AppLife.Update.Engine.Core.Design.dll",
									Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)))
					});
			}
			if (e.Name.StartsWith("Ralbevio.AppLife.Update.Engine.Core", StringComparison.Ordinal)) {
				return loadAssemblyByName(
					new AssemblyName(e.Name) {
						CodeBase =
							Path.GetFullPath(
								String.Format(CultureInfo.InvariantCulture, @"{0}\..\PublicAssemblies\Ralbevio.AppLife.Update.Engine.Core.dll",
									Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)))
					});
			}
			// Null tells the runtime this handler cannot supply the assembly.
			return null;
		}

		/// <summary>
		/// Tries the update library rules first, then a CustomActions subfolder of the executable's
		/// own directory, looking for a .dll before an .exe named after the requested assembly.
		/// </summary>
		internal static Assembly AppDomain_AssemblyResolveWithCustomActions(Object sender, ResolveEventArgs e) {
			Assembly loaded = AppDomain_AssemblyResolve(sender, e);
			if (loaded != null) {
				return loaded;
			}

			AssemblyName name = new AssemblyName(e.Name);
			name.CodeBase =
				Path.GetFullPath(
					String.Format(CultureInfo.InvariantCulture, @"{0}\CustomActions\{1}.dll", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), name.Name));
			// The existence check keeps a missing file from reaching Assembly.Load; when neither
			// file exists the method returns null.
			if (File.Exists(name.CodeBase)) {
				return loadAssemblyByName(name);
			}
			name.CodeBase =
				Path.GetFullPath(
					String.Format(CultureInfo.InvariantCulture, @"{0}\CustomActions\{1}.exe", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), name.Name));
			if (File.Exists(name.CodeBase)) {
				return loadAssemblyByName(name);
			}
			return null;
		}

		private static Assembly loadAssemblyByName(AssemblyName name) {
			Assembly loaded;
			// Loading goes ahead when nothing is being loaded on this thread, or when both the
			// full name and the code base differ from the one in progress; a match on either
			// returns null, which ends recursion if Assembly.Load raises AssemblyResolve for the
			// same assembly.
			if (mCurrentlyLoadingName == null ||
			    (mCurrentlyLoadingName.FullName != name.FullName && mCurrentlyLoadingName.CodeBase != name.CodeBase)) {
				try {
					mCurrentlyLoadingName = name;
					loaded = Assembly.Load(name);
				} finally {
					// Cleared in finally so the guard is reset even when Load throws, letting
					// later resolves on this thread proceed.
					mCurrentlyLoadingName = null;
				}
			}
			else {
				return null;
			}
			return loaded;
		}
	}
}
