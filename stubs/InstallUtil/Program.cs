// Stand-in for the framework's InstallUtil.exe, the host that runs an assembly's installers:
// InstallUtil.exe [/u | /uninstall] [/Name=Value ...] Assembly.dll ...
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Reflection;

namespace InstallUtil {
	static class Program {
		static int Main(string[] args) {
			bool uninstall = false;
			List<string> options = new List<string>();
			List<string> assemblies = new List<string>();
			foreach(string arg in args) {
				// On Linux an assembly's full path starts with / as an option does.
				if(File.Exists(arg) || !arg.StartsWith("/") && !arg.StartsWith("-")) assemblies.Add(arg);
				else if(arg.Substring(1) == "u" || arg.Substring(1) == "uninstall") uninstall = true;
				else options.Add(arg.Substring(1));
			}
			// An install is one transaction: when an installer throws, every installer installed
			// so far, the failing one included, is rolled back with its saved state.
			List<KeyValuePair<Installer, Hashtable>> installed = new List<KeyValuePair<Installer, Hashtable>>();
			try {
				foreach(Installer installer in CreateInstallers(assemblies)) {
					installer.Context = new InstallContext(null, options.ToArray());
					if(uninstall) {
						installer.Uninstall(null);
						continue;
					}
					Hashtable state = new Hashtable();
					installed.Add(new KeyValuePair<Installer, Hashtable>(installer, state));
					installer.Install(state);
				}
				return 0;
			}
			catch(Exception e) {
				foreach(KeyValuePair<Installer, Hashtable> pair in installed) pair.Key.Rollback(pair.Value);
				Console.Error.WriteLine(e);
				return 1;
			}
		}

		// Every public Installer type whose RunInstaller attribute is true, in each assembly.
		static IEnumerable<Installer> CreateInstallers(List<string> assemblies) {
			foreach(string path in assemblies) {
				foreach(Type type in Assembly.LoadFrom(Path.GetFullPath(path)).GetExportedTypes()) {
					RunInstallerAttribute run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
					if(run != null && run.RunInstaller && typeof(Installer).IsAssignableFrom(type) && !type.IsAbstract)
						yield return (Installer)Activator.CreateInstance(type);
				}
			}
		}
	}
}
