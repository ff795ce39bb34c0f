// Stand-in for the framework's System.Configuration.Install, which Mono ships empty: the
// installer classes that XtraEditorsSetup derives from and that stubs/InstallUtil drives.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace System.Configuration.Install {
	#region Installer
	public class Installer : Component {
		readonly InstallerCollection installers = new InstallerCollection();

		public InstallContext Context { get; set; }
		public InstallerCollection Installers {
			get { return installers; }
		}

		public virtual void Install(IDictionary stateSaver) {
			ForEachInstaller(installer => installer.Install(stateSaver));
		}
		public virtual void Uninstall(IDictionary savedState) {
			ForEachInstaller(installer => installer.Uninstall(savedState));
		}
		public virtual void Rollback(IDictionary savedState) {
			ForEachInstaller(installer => installer.Rollback(savedState));
		}

		// Hands this installer's Context to each child, then calls the method on it, in order.
		void ForEachInstaller(Action<Installer> method) {
			foreach(Installer installer in installers) {
				installer.Context = Context;
				method(installer);
			}
		}
	}
	#endregion

	#region InstallerCollection
	public class InstallerCollection : Collection<Installer> {
	}
	#endregion

	#region InstallContext
	public class InstallContext {
		// Keys are case-insensitive, as in the framework.
		readonly StringDictionary parameters = new StringDictionary();

		// logFilePath names the host's log file, which this stand-in does not keep.
		public InstallContext(string logFilePath, string[] commandLine) {
			foreach(string option in commandLine) {
				int eq = option.IndexOf('=');
				if(eq < 0) parameters[option] = string.Empty;
				else parameters[option.Substring(0, eq)] = option.Substring(eq + 1);
			}
		}

		public StringDictionary Parameters {
			get { return parameters; }
		}

		public bool IsParameterTrue(string paramName) {
			string value = parameters[paramName];
			if(value == null) return false;
			return string.Compare(value, "true", true) == 0 || string.Compare(value, "yes", true) == 0 ||
				value == "1" || value == string.Empty;
		}

		public void LogMessage(string message) {
			if(IsParameterTrue("LogtoConsole")) Console.WriteLine(message);
		}
	}
	#endregion
}
