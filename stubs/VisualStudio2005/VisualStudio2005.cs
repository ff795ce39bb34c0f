// Stand-in for a Visual Studio 2005 installation: writes to the registry what VS 2005 leaves
// there for the C# and VB project types. VisualStudio2005.exe FOLDER
using System.IO;
using Microsoft.Win32;

namespace VisualStudio2005 {
	public static class Setup {
		public const string ProjectsKey = @"Software\Microsoft\VisualStudio\8.0\Projects\";
		public const string CSharpProjects = "{FAE04EC0-301F-11d3-BF4B-00C04F79EFBC}";
		public const string VBProjects = "{F184B08F-C81C-45f6-A57F-5ABD9991F28F}";

		static void Main(string[] args) {
			Register(args[0]);
		}

		// Registers VisualStudio.DTE.8.0 and, for each language, an ItemTemplatesDir and a
		// WizardsTemplatesDir under folder, which it creates.
		public static void Register(string folder) {
			Registry.ClassesRoot.CreateSubKey("VisualStudio.DTE.8.0").Close();
			RegisterProject(CSharpProjects, Path.Combine(folder, "CSharp"));
			RegisterProject(VBProjects, Path.Combine(folder, "VB"));
		}

		static void RegisterProject(string guid, string languageFolder) {
			using(RegistryKey key = Registry.LocalMachine.CreateSubKey(ProjectsKey + guid)) {
				key.SetValue("ItemTemplatesDir", Directory.CreateDirectory(Path.Combine(languageFolder, "ItemTemplates")).FullName);
				key.SetValue("WizardsTemplatesDir", Directory.CreateDirectory(Path.Combine(languageFolder, "Wizards")).FullName);
			}
		}
	}
}
