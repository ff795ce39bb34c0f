/*
 * Runs XtraReportsInstaller against a registry prepared by VisualStudio2005.Setup and checks the
 * files it leaves in the registered folders. Each test registers a fresh temp folder, builds an
 * installer whose Context comes from Name=Value options, and calls Install, Uninstall or Rollback.
 * Re-registering at the start of each test restores the DTE key and the ItemTemplatesDir and
 * WizardsTemplatesDir values that earlier tests deleted.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using DevExpress.XtraEditors.Installers;
using Microsoft.Win32;
using VisualStudio2005;
using Xunit;

// The registry is one for the whole run, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XtraEditorsSetup.Tests {
	public class InstallerTests {
		#region helpers
		// Each test gets its own folder, registered with the Visual Studio 2005 stand-in.
		static string RegisterVisualStudio() {
			// A random folder per test keeps one test's files out of another's listing.
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Setup.Register(folder);
			return folder;
		}

		static XtraReportsInstaller CreateInstaller(params string[] options) {
			XtraReportsInstaller installer = new XtraReportsInstaller();
			// Options take the host's Name=Value form, so CreateInstaller("LogtoConsole=true")
			// gives Parameters["LogtoConsole"] = "true", which IsParameterTrue accepts.
			installer.Context = new InstallContext(null, options);
			return installer;
		}

		static string Resource(string name) {
			// An unknown name yields a null stream, and the StreamReader constructor then throws.
			using(Stream stream = typeof(XtraReportsInstaller).Assembly.GetManifestResourceStream("XtraEditorsSetup.Templates." + name))
			using(StreamReader reader = new StreamReader(stream)) {
				return reader.ReadToEnd();
			}
		}

		// Everything written into the stand-in's ItemTemplatesDir and WizardsTemplatesDir folders.
		static string[] Written(string folder) {
			// Register creates all four folders, so none is missing here. Subfolders are listed as
			// well as files, so an empty result means no wizard folders remain either.
			return new[] { "CSharp/ItemTemplates", "CSharp/Wizards", "VB/ItemTemplates", "VB/Wizards" }
				.SelectMany(dir => Directory.GetFileSystemEntries(Path.Combine(folder, dir), "*", SearchOption.AllDirectories))
				.ToArray();
		}

		static RegistryKey OpenProjectKey(string guid) {
			// Opened writable because callers delete and set values on it.
			return Registry.LocalMachine.OpenSubKey(Setup.ProjectsKey + guid, true);
		}
		#endregion

		/// <summary>
		/// Each row gives the wizard name, language folder, PROJECT_TYPE, .vsdir file name, the
		/// fields that follow the .vsz entry, and the template and script resources that are
		/// copied.
		/// </summary>
		[Theory]
		[InlineData("AddXtraFormWizCS", "CSharp", "CSPROJ", "XtraForm.vsdir", "DevExpress Form|6|A Windows Form optimized for use with Developer Express controls|{FAE04EC1-301F-11d3-BF4B-00C04F79EFBC}|4535|0|XtraForm.cs", "NewXtraForm.cs", "defaultXtraFormCs.js")]
		[InlineData("AddXtraFormWizVB", "VB", "VBPROJ", "XtraForm.vsdir", "DevExpress Form|6|A Windows Form optimized for use with Developer Express controls|{164B10B9-B200-11D0-8C61-00A0C91E29D5}|4527|0|XtraForm.vb", "NewXtraForm.vb", "defaultXtraFormVb.js")]
		[InlineData("AddXtraUserControlWizCS", "CSharp", "CSPROJ", "XtraUserControl.vsdir", "DevExpress User Control|8|A User Control optimized for use with Developer Express controls|{FAE04EC1-301F-11d3-BF4B-00C04F79EFBC}|4532|0|XtraUserControl.cs", "NewXtraUserControl.cs", "defaultXtraUserControlCs.js")]
		[InlineData("AddXtraUserControlWizVB", "VB", "VBPROJ", "XtraUserControl.vsdir", "DevExpress User Control|8|A User Control optimized for use with Developer Express controls|{164B10B9-B200-11D0-8C61-00A0C91E29D5}|4526|0|XtraUserControl.vb", "NewXtraUserControl.vb", "defaultXtraUserControlVb.js")]
		public void InstallWritesTheWizard(string wizard, string language, string projectType, string vsdir, string vsdirFields, string template, string script) {
			string folder = RegisterVisualStudio();
			CreateInstaller().Install(new Hashtable());

			string itemTemplates = Path.Combine(folder, language, "ItemTemplates");
			Assert.Equal(new[] {
				"VSWIZARD 7.0",
				"Wizard=VsWizard.VsWizardEngine.8.0",
				"Param=\"WIZARD_NAME = " + wizard + "\"",
				"Param=\"WIZARD_UI = FALSE\"",
				"Param=\"PROJECT_TYPE = " + projectType + "\""
			}, File.ReadAllLines(Path.Combine(itemTemplates, wizard + ".vsz")));
			// A .vsdir line is the .vsz name, a blank field, then the row's fields, e.g.
			// AddXtraFormWizCS.vsz| |DevExpress Form|6|...
			Assert.Equal(new[] { wizard + ".vsz| |" + vsdirFields }, File.ReadAllLines(Path.Combine(itemTemplates, vsdir)));

			string wizardDir = Path.Combine(folder, language, "Wizards", wizard);
			// Templates.inf holds the template name ending in CRLF, followed by the platform
			// newline; on Linux that gives "NewXtraForm.cs\r\n\n".
			Assert.Equal(template + "\r\n" + Environment.NewLine, File.ReadAllText(Path.Combine(wizardDir, "Templates/1033/Templates.inf")));
			// Copied files are the resource text plus one trailing Environment.NewLine.
			Assert.Equal(Resource(template) + Environment.NewLine, File.ReadAllText(Path.Combine(wizardDir, "Templates/1033", template)));
			Assert.Equal(Resource(script) + Environment.NewLine, File.ReadAllText(Path.Combine(wizardDir, "Scripts/1033/default.js")));
		}

		[Fact]
		public void UninstallRemovesWhatInstallWrote() {
			string folder = RegisterVisualStudio();
			CreateInstaller().Install(new Hashtable());
			// Four wizards each write a .vsz, Templates.inf, template and default.js (16 files),
			// plus two .vsdir files per language (4), giving 20.
			Assert.Equal(20, Written(folder).Count(File.Exists));

			// A new installer with no saved state is used, yet everything Install wrote is
			// expected to be gone.
			CreateInstaller().Uninstall(null);
			Assert.Empty(Written(folder));
		}

		[Fact]
		public void RollbackRemovesWhatInstallWrote() {
			string folder = RegisterVisualStudio();
			XtraReportsInstaller installer = CreateInstaller();
			Hashtable state = new Hashtable();
			installer.Install(state);
			Assert.NotEmpty(Written(folder));

			// Rollback gets the same installer and the Hashtable that Install filled, as the
			// InstallUtil host does after a failure.
			installer.Rollback(state);
			Assert.Empty(Written(folder));
		}

		// The log writer is static and opened once a process, so this is the one test that logs.
		[Fact]
		public void LogtoConsoleWritesTheSetupLog() {
			RegisterVisualStudio();
			string setupFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
			CreateInstaller("SetupFolder=" + setupFolder).Install(new Hashtable());
			// Without LogtoConsole nothing is written to SetupFolder, so the log file is not
			// opened by this call.
			Assert.Empty(Directory.GetFileSystemEntries(setupFolder));

			CreateInstaller("SetupFolder=" + setupFolder, "LogtoConsole=true").Install(new Hashtable());
			string log;
			// FileShare.ReadWrite lets the read proceed while the static writer still holds the
			// file open.
			using(FileStream stream = new FileStream(Path.Combine(setupFolder, "XtraEditorsSetup.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using(StreamReader reader = new StreamReader(stream)) {
				log = reader.ReadToEnd();
			}
			// The log header is the assembly version between two lines of 80 '=' characters.
			string rule = new string('=', 80) + Environment.NewLine;
			Assert.Contains(rule + typeof(XtraReportsInstaller).Assembly.GetName().Version + Environment.NewLine + rule, log);
			Assert.Contains("\tregistrationLine=AddXtraFormWizVB.vsz| |", log);
		}

		[Fact]
		public void InstallWithoutVisualStudio80WritesNothing() {
			string folder = RegisterVisualStudio();
			// With only the DTE key removed, the project keys and folders still exist, so an empty
			// listing shows that the DTE key alone controls whether Install writes anything.
			Registry.ClassesRoot.DeleteSubKeyTree("VisualStudio.DTE.8.0");

			CreateInstaller().Install(new Hashtable());
			Assert.Empty(Written(folder));
		}

		[Fact]
		public void InstallFollowsTheProjectKeysFolders() {
			string folder = RegisterVisualStudio();
			using(RegistryKey key = OpenProjectKey(Setup.CSharpProjects)) {
				// C# loses ItemTemplatesDir. VB loses WizardsTemplatesDir and gains a
				// ProjectTemplatesDir ending in \Projects.
				key.DeleteValue("ItemTemplatesDir");
			}
			using(RegistryKey key = OpenProjectKey(Setup.VBProjects)) {
				key.DeleteValue("WizardsTemplatesDir");
				// The code looks for a backslash in it, as in a Windows path.
				key.SetValue("ProjectTemplatesDir", Path.Combine(folder, "VB") + @"\Projects");
			}

			CreateInstaller().Install(new Hashtable());
			// No ItemTemplatesDir: no .vsz and no .vsdir.
			Assert.Empty(Directory.GetFiles(Path.Combine(folder, "CSharp", "ItemTemplates")));
			// No WizardsTemplatesDir: the wizard folders go to VCWizards beside ProjectTemplatesDir.
			Assert.True(File.Exists(Path.Combine(folder, "VB/VCWizards/AddXtraFormWizVB/Scripts/1033/default.js")));
			Assert.True(File.Exists(Path.Combine(folder, "VB/VCWizards/AddXtraUserControlWizVB/Templates/1033/NewXtraUserControl.vb")));
			// The VB Wizards folder that Register created stays empty, because the wizards were
			// written under VCWizards instead.
			Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(folder, "VB", "Wizards")));
		}
	}
}
