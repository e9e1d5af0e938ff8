/*
 * Checks that the program's assembly resolve handler loads the update controller library from a
 * PublicAssemblies folder one level above the program's own folder. It also checks that the
 * handler returns null for any other name. An empty library with that name and version is first
 * written to disk in a separate application domain, which is then unloaded.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Xunit;

namespace Ralbevio.AppLife.Update.MakeUpdate.UI.UpdateLogViewer {
	public class ProgramTests {
		[Fact]
		public void UpdateLibrariesResolveFromPublicAssembliesBesideTheProgram() {
			String folder = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "..", "PublicAssemblies"));
			// Built in another domain, so that this one has not loaded it already.
			AppDomain builder = AppDomain.CreateDomain("builder", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
			builder.SetData("folder", folder);
			builder.DoCallBack(saveControllerLibrary);
			AppDomain.Unload(builder);

			// The handler is called directly with a full display name and a null sender.
			Assembly loaded = Program.AppDomain_AssemblyResolve(null, new ResolveEventArgs("Ralbevio.AppLife.Update.Controller, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"));
			Assert.Equal(Path.Combine(folder, "Ralbevio.AppLife.Update.Controller.dll"), loaded.Location);
			Assert.Null(Program.AppDomain_AssemblyResolve(null, new ResolveEventArgs("Other.Library, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null")));
		}

		private static void saveControllerLibrary() {
			String folder = (String)AppDomain.CurrentDomain.GetData("folder");
			Directory.CreateDirectory(folder);
			AssemblyName name = new AssemblyName("Ralbevio.AppLife.Update.Controller") { Version = new Version(1, 0, 0, 0) };
			// With Save access and the folder as the directory, Save writes the file into
			// PublicAssemblies. The single module takes the assembly's own file name.
			AssemblyBuilder library = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, folder);
			library.DefineDynamicModule(name.Name, name.Name + ".dll");
			library.Save(name.Name + ".dll");
		}
	}
}
