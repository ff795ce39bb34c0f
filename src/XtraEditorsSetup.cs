/*
 * Installs, rolls back and uninstalls Visual Studio item wizards that add a form and a user
 * control to C# and Visual Basic projects. VisualStudioFeatureInstaller keeps the Visual Studio
 * configurations found at construction. Its Install, Uninstall and Rollback overrides first let
 * the base Installer run child installers, then loop over those configurations, setting currentCfg
 * and calling a per-configuration virtual method. XtraReportsInstaller is the entry class and adds
 * four XtraEditorsWizardInstaller children. Each child writes a .vsz wizard file and a .vsdir
 * registration file into the project type's item templates folder, extracts template and script
 * resources into a wizard folder, and deletes these again on uninstall or rollback. Logging goes
 * to the installer context and to one shared log file, only when the LogtoConsole parameter is
 * true.
 */
using System;
using System.Collections;
using System.Reflection;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Diagnostics;
using Microsoft.Win32;

#region Visual Studio Configuration

namespace DevExpress.XtraEditors.Installers {
	#region VisualStudioConfiguration
	/// <summary>
	/// Describes one Visual Studio version: subclasses supply the version string and two ProgIDs,
	/// and the registry paths here are built from the version string, e.g. "8.0" gives
	/// Software\Microsoft\VisualStudio\8.0.
	/// </summary>
	public abstract class VisualStudioConfiguration {
		public abstract string VersionString {
			get;
		}
		public string RegistryKey {
			get {
				return @"Software\Microsoft\VisualStudio\" + VersionString;
			}
		}
		/// <summary>
		/// Fixed path, the same for every version; GetDXAsmFolder reads its default value under
		/// HKLM.
		/// </summary>
		public string AssemblyFoldersRegistryKey {
			get {
				return @"Software\Microsoft\.NETFramework\AssemblyFolders\DevExpress.Net.v3";
			}
		}
		/// <summary>
		/// For 8.0 this is Software\Microsoft\VisualStudio\8.0\AssemblyFolders;
		/// GetPublicAssembliesFolder appends \PublicAssemblies to it.
		/// </summary>
		public string AssemblyFoldersVersionedRegistryKey {
			get {
				return RegistryKey + @"\AssemblyFolders";
			}
		}
		/// <summary>
		/// WizardInstaller appends a project GUID to this path to reach the key holding
		/// ItemTemplatesDir, WizardsTemplatesDir and ProjectTemplatesDir.
		/// </summary>
		public string ProjectsRegistryKey {
			get {
				return RegistryKey + @"\Projects";
			}
		}
        /// <summary>
        /// True when HKEY_CLASSES_ROOT has a subkey named after DTEProgID; AddConfiguration keeps a
        /// configuration only when this holds.
        /// </summary>
        public bool IsInstalled {
            get {
                // The key is opened only to test that it exists.
                using(RegistryKey rkDTE = Registry.ClassesRoot.OpenSubKey( DTEProgID )) {
                    return (rkDTE != null);
                }
            }
        }
		public string AddinsRegistryKey {
			get {
				return this.RegistryKey + @"\Addins";
			}
		}
		/// <summary>
		/// Written as the Wizard= line of every .vsz file produced for this configuration.
		/// </summary>
		public abstract string WizardAppIDString { get ; }
		public abstract string DTEProgID { get ; }
	}
	#endregion

	#region VisualStudioConfiguration_7_0
	/// <summary>
	/// Each concrete configuration overrides just these three strings.
	/// </summary>
	public class VisualStudioConfiguration_7_0 : VisualStudioConfiguration {
		public override string VersionString {
			get {
				return "7.0";
			}
		}
		public override string WizardAppIDString {
			get { return  "VsWizard.VsWizardEngine"; }
		}
		public override string DTEProgID {
			get { return  "VisualStudio.DTE.7"; }
		}
	}
	#endregion

	#region VisualStudioConfiguration_7_1
	public class VisualStudioConfiguration_7_1 : VisualStudioConfiguration {
		public override string VersionString {
			get {
				return "7.1";
			}
		}
		public override string WizardAppIDString {
			get { return  "VsWizard.VsWizardEngine.7.1"; }
		}
		public override string DTEProgID {
			get { return  "VisualStudio.DTE.7.1"; }
		}
	}
	#endregion

	#region VisualStudioConfiguration_8_0
	/// <summary>
	/// The only configuration the VisualStudioFeatureInstaller constructor offers.
	/// </summary>
	public class VisualStudioConfiguration_8_0 : VisualStudioConfiguration {
		public override string VersionString {
			get {
				return "8.0";
			}
		}
		public override string WizardAppIDString {
			get { return  "VsWizard.VsWizardEngine.8.0"; }
		}
		public override string DTEProgID {
			get { return  "VisualStudio.DTE.8.0"; }
		}
	}
	#endregion
}
#endregion

namespace DevExpress.XtraEditors.Installers {
	#region XtraReportsInstaller
	/// <summary>
	/// RunInstaller(true) marks this as an installer class that installer tools load from the
	/// assembly; its own per-configuration hooks stay empty, and the work is done by the child
	/// installers it adds.
	/// </summary>
	[RunInstaller( true )]
	public class XtraReportsInstaller : VisualStudioFeatureInstaller {
		#region constants
		/// <summary>
		/// Each reg* GUID names a subkey under the version's Projects key, used to find the
		/// template folders; the matching package* GUID is written into the .vsdir registration
		/// line.
		/// </summary>
		const string regCSharpProjects = "{FAE04EC0-301F-11d3-BF4B-00C04F79EFBC}";
		const string packageCSharpProjects = "{FAE04EC1-301F-11d3-BF4B-00C04F79EFBC}";

		const string regVBProjects = "{F184B08F-C81C-45f6-A57F-5ABD9991F28F}";
		const string packageVBProjects = "{164B10B9-B200-11D0-8C61-00A0C91E29D5}";

		const string regJSharpProjects = "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}";
		const string packageJSharpProjects = "{E6FDF8B0-F3D1-11D4-8576-0002A516ECE8}";

		const string regCPPProjects = "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}";
		const string packageCPPProjects = "{1B027A40-8F43-11D0-8D11-00A0C91BC942}";

		private const string formWizardDescription = "A Windows Form optimized for use with Developer Express controls";
		private const string controlWizardDescription = "A User Control optimized for use with Developer Express controls";

		private const string formDefaultFileName = "XtraForm";
		private const string controlDefaultFileName = "XtraUserControl";

		private const string formTemplateFileNameCS = "NewXtraForm";
		private const string formTemplateFileNameVB = "NewXtraForm";

		private const string controlTemplateFileNameCS = "NewXtraUserControl";
		private const string controlTemplateFileNameVB = "NewXtraUserControl";

		private const string formWizardDisplayName = "DevExpress Form";
		private const string controlWizardDisplayName = "DevExpress User Control";

		/// <summary>
		/// Written unchanged into the .vsdir registration line after the package GUID.
		/// </summary>
		private const int formVbIconResourceId = 4527;
		private const int formCsIconResourceId = 4535;
		private const int controlVbIconResourceId = 4526;
		private const int controlCsIconResourceId = 4532;
		#endregion

		#region ctor
		public XtraReportsInstaller() {
			// The base constructor has already filled Configurations, so the wizards are added
			// only when the 8.0 DTE ProgID is registered; each child repeats that check in its own
			// base constructor.
			if(Configurations.Count > 0) {
				// The form and user-control wizards differ in .vsdir name, sort priority (6 or 8),
				// icon, default file name and resources; the C# and VB variants differ in project
				// GUIDs, PROJECT_TYPE and file extension.
				this.Installers.Add(new XtraEditorsWizardInstaller(
					regCSharpProjects, 
					packageCSharpProjects, 
					new VsdirInfo[] {
									 new VsdirInfo("", 6)
								}, 
					"XtraForm.vsdir", 
					"AddXtraFormWizCS", 
					formWizardDisplayName, 
					"CSPROJ", 
					formWizardDescription, 
					formCsIconResourceId, 
					formDefaultFileName, 
					"cs",
					new string[] {
									 formTemplateFileNameCS
								 },
					"defaultXtraFormCs.js"
					));

				this.Installers.Add(new XtraEditorsWizardInstaller(
					regVBProjects,
					packageVBProjects, 
					new VsdirInfo[] {
										new VsdirInfo("", 6)
								},
					"XtraForm.vsdir",
					"AddXtraFormWizVB", 
					formWizardDisplayName, 
					"VBPROJ", 
					formWizardDescription, 
					formVbIconResourceId,
					formDefaultFileName, 
					"vb",
					new string[] {
									 formTemplateFileNameVB
								 },
					"defaultXtraFormVb.js"
					));
						
				this.Installers.Add(new XtraEditorsWizardInstaller(
                    regCSharpProjects, 
					packageCSharpProjects, 
					new VsdirInfo[] {
										new VsdirInfo("", 8)
									}, 
					"XtraUserControl.vsdir",
					"AddXtraUserControlWizCS", 
					controlWizardDisplayName, 
					"CSPROJ", 
					controlWizardDescription, 
					controlCsIconResourceId, 
					controlDefaultFileName, 
					"cs",
					new string[] {
									 controlTemplateFileNameCS
								 },
					"defaultXtraUserControlCs.js"
					));

				this.Installers.Add(new XtraEditorsWizardInstaller(
                    regVBProjects,
					packageVBProjects, 
					new VsdirInfo[] {
										new VsdirInfo("", 8)
									}, 
					"XtraUserControl.vsdir",
					"AddXtraUserControlWizVB", 
					controlWizardDisplayName, 
					"VBPROJ", 
					controlWizardDescription, 
					controlVbIconResourceId, 
					controlDefaultFileName, 
					"vb",
					new string[] {
									 controlTemplateFileNameVB
								 },
					"defaultXtraUserControlVb.js"
					));				
			}
		}
		#endregion
	}
	#endregion
}

namespace DevExpress.XtraEditors.Installers {
	#region VisualStudioFeatureInstaller
	/// <summary>
	/// Base for the feature installers: turns each Installer call into a loop over the detected
	/// configurations that sets currentCfg and calls the matching per-configuration virtual, which
	/// subclasses override.
	/// </summary>
	public class VisualStudioFeatureInstaller : Installer {
		#region fields
		/// <summary>
		/// Filled by AddConfiguration in the constructor; when it stays empty, the Internal* loops
		/// do nothing.
		/// </summary>
		ArrayList configurations = new ArrayList();
		private bool isRollback = false;
		/// <summary>
		/// Static, so every installer instance in the process shares one writer; whichever instance
		/// logs first picks the file through its own LogFileName and Context.
		/// </summary>
		static StreamWriter logWriter = null;

		/// <summary>
		/// Set by the Internal* loops before each per-configuration call; WizardInstaller's
		/// registry paths and .vsz content read it, so those members need it set.
		/// </summary>
		protected VisualStudioConfiguration currentCfg;
		#endregion

		#region log
		/// <summary>
		/// Opens the file in append mode on first use and writes a header of blank lines, separator
		/// rules and the executing assembly's version; later calls return the same writer.
		/// </summary>
		StreamWriter GetLogWriter() {
			if (logWriter == null) {
				logWriter = new StreamWriter(LogFilePath, true);
				logWriter.WriteLine(string.Empty);
				logWriter.WriteLine(string.Empty);
				logWriter.WriteLine(new string('=', 80));
				logWriter.WriteLine(Assembly.GetExecutingAssembly().GetName().Version.ToString());
				logWriter.WriteLine(new string('=', 80));
				logWriter.Flush();
			}
			return logWriter;
		}
		protected virtual string LogFileName {
			get {
				return "XtraEditorsSetup.log";
			}
		}
        string LogFilePath {
            get {
                // The folder comes from the SetupFolder installer parameter.
                return Context.Parameters["SetupFolder"] + "\\" + LogFileName;
            }
        }
		#endregion

		protected System.Collections.ArrayList Configurations {
			get {
				return configurations;
			}
		}

		#region InternalInstall
		protected virtual void InternalRollback(IDictionary savedState) {
			LogEntry();
			// An exception ends the loop, so later configurations are skipped, but it is only
			// logged, and rollback itself does not fail.
			try {
				foreach(VisualStudioConfiguration cfg in configurations) {
					currentCfg = cfg;
					LogMessage("currentConfiguration=" + currentCfg.VersionString);
					Rollback(cfg, savedState);
				}
			}
			catch(Exception e) {
				LogException(e);
			}
			LogExit();
		}

		protected virtual void InternalUninstall(IDictionary savedState) {
			LogEntry();
			// As in rollback, a failure stops the remaining configurations but is logged rather
			// than rethrown.
			try {
				foreach(VisualStudioConfiguration cfg in configurations) {
					currentCfg = cfg;
					LogMessage("currentConfiguration=" + currentCfg.VersionString);
					Uninstall(cfg, savedState);
				}
			}
			catch(Exception e) {
				LogException(e);
			}
			LogExit();
		}

		protected virtual void InternalInstall(IDictionary stateSaver) {
			LogEntry();
			try {
				foreach(VisualStudioConfiguration cfg in configurations) {
					currentCfg = cfg;
					LogMessage("currentConfiguration=" + currentCfg.VersionString);
					Install(cfg, stateSaver);
				}
			}
			catch(Exception e) {
				LogException(e);
				// Unlike rollback and uninstall, install rethrows after logging, so the failure
				// reaches the caller of Install.
				throw;
			}
			LogExit();
		}
		#endregion

		#region Install
		/// <summary>
		/// Per-configuration hooks, empty here; the loops pass the same object they store in
		/// currentCfg.
		/// </summary>
		protected virtual void Install(VisualStudioConfiguration configuration, IDictionary stateSaver) {
		}
		protected virtual void Uninstall(VisualStudioConfiguration configuration, IDictionary stateSaver) {
		}
		protected virtual void Rollback(VisualStudioConfiguration configuration, IDictionary stateSaver) {
		}
		#endregion

		#region Logging
		protected void LogMessage(string message) {
			try {
				// Any exception, including one from opening the log file, is swallowed, so logging
				// problems never reach the caller.
				if (Context != null && Context.IsParameterTrue("LogtoConsole"))
				{
					// Tab-separated timestamp, runtime class name and message; GetType() gives the
					// runtime type, so lines from a child show XtraEditorsWizardInstaller.
					string line = string.Format("{0}\t{1}\t{2}",
						DateTime.Now.ToString("yyyy.MM.dd HH.mm.ss"),
						this.GetType().Name,
						message);
					Context.LogMessage(line);
					GetLogWriter().WriteLine(line);
					GetLogWriter().Flush();
				}
			}
			catch {}
		}

		protected void LogException(Exception e) {
			LogMessage("Unhandled exception: " + e.ToString());
		}

		/// <summary>
		/// Frame 0 is this method and frame 1 is LogEntry or LogExit, so frame 2 is the method that
		/// called them, e.g. Install.
		/// </summary>
		private string GetProcName() {
			StackTrace trace = new StackTrace(0);
			StackFrame frame = trace.GetFrame(2);
			return frame.GetMethod().Name;
		}

		protected void LogEntry() {
			LogMessage(">\t" + GetProcName());
		}
		protected void LogExit() {
			LogMessage("<\t" + GetProcName());
		}
		#endregion

		#region properties
		/// <summary>
		/// Starts false and becomes true in Rollback before any rollback work; no shown code resets
		/// it.
		/// </summary>
		protected bool IsRollback {
			get { return isRollback; }
		}
		#endregion

		#region ctor
		public VisualStudioFeatureInstaller() {
			// Only the 8.0 configuration is offered, and AddConfiguration keeps it only if its DTE
			// ProgID is registered.
			AddConfiguration(new VisualStudioConfiguration_8_0());
		}

		private void AddConfiguration(VisualStudioConfiguration configuration) {
			if (configuration.IsInstalled) configurations.Add(configuration);
		}
		#endregion

		#region overrides
		public override void Install(IDictionary stateSaver) {
			LogEntry();
			// base.Install runs the child installers in Installers first; this instance's
			// per-configuration pass follows.
			base.Install (stateSaver);
			InternalInstall(stateSaver);
			LogExit();
		}

		public override void Rollback(IDictionary savedState) {
			LogEntry();
			isRollback = true;
			base.Rollback(savedState);
			// InternalRollback calls Rollback(cfg, ...) for each configuration; the isRollback flag
			// also tells subclasses that this is a rollback.
			InternalRollback(savedState);
			LogExit();
		}

		public override void Uninstall(IDictionary savedState) {
			LogEntry();
			base.Uninstall(savedState);
			InternalUninstall(savedState);
			LogExit();
		}
		#endregion
	}
	#endregion

	#region WizardInstaller
	/// <summary>
	/// Registers one item wizard for one project type: Install writes a .vsz naming the wizard
	/// engine and one .vsdir file per VsdirInfo, and Uninstall and Rollback delete them.
	/// </summary>
	class WizardInstaller : VisualStudioFeatureInstaller {

		#region fields
		string projectGUID;
		string packageGUID;
		VsdirInfo[] vsdirInfos;
		string localProjectTemplateFileName;
		protected string wizardClassFullName;
		string wizardShortName;
		string wizardDescription;
		string defaultFileName;
		protected string fileExt;
		int wizardIconResID;
		protected bool wizardUI;
		protected string wizardProjectType;
		#endregion

		#region props
		#region readonly props
		protected string ProjectRegistryKey
		{
			// E.g. for 8.0 and the C# reg GUID:
			// Software\Microsoft\VisualStudio\8.0\Projects\{FAE04EC0-301F-11d3-BF4B-00C04F79EFBC}.
			get { return currentCfg.ProjectsRegistryKey + @"\" + projectGUID; }
		}
		#endregion
		#endregion

		#region helper methods
		#region ProcessException
		/// <summary>
		/// Logs and also shows a modal message box naming the wizard, so file errors during removal
		/// are reported without being rethrown.
		/// </summary>
		void ProcessException( Exception e) {
			LogException(e);
			MessageBox.Show(string.Format(@"""{0}"" Wizard installation. An error occurred: {1}", wizardClassFullName, e));
		}
		#endregion

		#region GetWizardRegistrationLine
		string GetWizardRegistrationLine(VsdirInfo vsdirInfo) {
			// Counts the relative path's segments so the .vsz reference climbs back to the item
			// templates folder: "" gives no prefix, "A\B" gives ..\..\.
			int parentDirsCount = 0;
			if (vsdirInfo.VsdirRelativePath.Length > 0) {
				parentDirsCount = vsdirInfo.VsdirRelativePath.Split('\\').Length;
			}
			string relupPath = string.Empty;
			for(int i = 0; i < parentDirsCount; i ++) {
				relupPath += @"..\";
			}

			// For the C# form wizard this yields AddXtraFormWizCS.vsz| |DevExpress
			// Form|6|<description>|<package GUID>|4535|0|XtraForm.cs.
			return string.Concat(relupPath, wizardClassFullName, ".vsz| |",
									wizardShortName, "|",
									vsdirInfo.SortPriority.ToString(), "|",
									wizardDescription, "|",
									packageGUID, "|",
									wizardIconResID.ToString(), "|0|",
									defaultFileName, ".", fileExt);
		}
		#endregion

		#region props
		/// <summary>
		/// Full .vsz path, e.g. &lt;ItemTemplatesDir&gt;\AddXtraFormWizCS.vsz, or empty when no
		/// item templates folder is registered; WriteConfigFile and RemoveRegistration then skip
		/// the .vsz.
		/// </summary>
		protected string VSZFileName {
			get {
				string templatesPath = TemplatesPath;
				if(templatesPath == string.Empty) return string.Empty;
				return templatesPath + wizardClassFullName + ".vsz";
			}
		}
		bool IsProjectInstalled {
			get { return TemplatesPath != string.Empty; }
		}
		/// <summary>
		/// Reads ItemTemplatesDir from HKLM on every access and adds a trailing backslash; empty
		/// when the key or the value is missing.
		/// </summary>
		private string TemplatesPath {
			get {
				using(RegistryKey rkPKey = Registry.LocalMachine.OpenSubKey(ProjectRegistryKey)) {
					if (rkPKey != null) {
						object itemDir = rkPKey.GetValue("ItemTemplatesDir");
						if(itemDir == null) return string.Empty;
						return (string)itemDir + "\\";
					}
				}
				return string.Empty;
			}
		}
		protected string WizardsTemplatesDir {
			get {
				using(RegistryKey rkPKey = Registry.LocalMachine.OpenSubKey(ProjectRegistryKey)) {
					if (rkPKey == null) {
						throw new Exception("No Visual Studio " + currentCfg.VersionString + " installed");
					}
                                
					// Prefers WizardsTemplatesDir; otherwise ProjectTemplatesDir's last segment is
					// replaced by VCWizards, e.g. C:\VS\Templates\Projects becomes
					// C:\VS\Templates\VCWizards\. Throws when the project key is missing or that
					// path has no backslash, and returns empty when neither value is set.
					string wizDir = (string)rkPKey.GetValue("WizardsTemplatesDir");
					if (wizDir == null || wizDir == string.Empty) {
						wizDir = (string)rkPKey.GetValue("ProjectTemplatesDir");
						if (wizDir != null && wizDir != string.Empty) {
							int lastSlashPos = wizDir.LastIndexOf('\\');
							if (lastSlashPos >= 0) {
								wizDir = wizDir.Substring(0, lastSlashPos + 1) + 
								   "VCWizards";
							} else {
								throw new Exception("No Visual Studio " + currentCfg.VersionString + " installed");
							}
						}
					}
					if (wizDir == null || wizDir == string.Empty) {
						return string.Empty;
					}
					wizDir += '\\';
					return wizDir;
				}
			}
		}
		#endregion
		#endregion

		#region ctor
		public WizardInstaller(
			string projectGUID, 
			string packageGUID,
			VsdirInfo[] vsdirInfos,
			string localProjectTemplateFileName,
			string wizardClassFullName,
			string wizardShortName,
			bool wizardUI,
			string wizardProjectType,
			string wizardDescription,
			int wizardIconResID,
			string defaultFileName,
			string fileExt
		) {
			this.projectGUID = projectGUID;
			this.packageGUID = packageGUID;
			this.vsdirInfos = vsdirInfos;
			this.localProjectTemplateFileName = localProjectTemplateFileName;
			this.wizardClassFullName = wizardClassFullName;
			this.wizardShortName = wizardShortName;
			this.wizardDescription = wizardDescription;
			this.defaultFileName = defaultFileName;
			this.fileExt = fileExt;

			this.wizardIconResID = wizardIconResID;
			this.wizardUI = wizardUI;
			this.wizardProjectType = wizardProjectType;
		}
		#endregion

		#region filing
		/// <summary>
		/// Deletes only if present; failures go to ProcessException instead of propagating.
		/// </summary>
		void DeleteFile(string fileName) {
			try {
				if(File.Exists(fileName)) File.Delete(fileName);
			}
			catch(Exception e) {
				ProcessException(e);
			}
		}
		#endregion

		#region RemoveRegistration
		/// <summary>
		/// Deletes each VsdirInfo's .vsdir file, then the .vsz; all paths come from the registry
		/// for currentCfg.
		/// </summary>
		void RemoveRegistration() {
			foreach (VsdirInfo vsdirInfo in vsdirInfos) {
				RemoveWizardRegistrationLineFromFile(TemplatesPath + vsdirInfo.VsdirRelativePath + @"\" + localProjectTemplateFileName);
			}
			if (VSZFileName != string.Empty) {
				DeleteFile(VSZFileName);
			}

		}
		/// <summary>
		/// Deletes the whole file; AddRegistrationLine writes each such file with this wizard's
		/// single line.
		/// </summary>
		void RemoveWizardRegistrationLineFromFile(string fileName) {
			LogEntry();
			LogMessage("fileName=" + fileName);
			try {
				if(File.Exists(fileName)) File.Delete(fileName);
			}
			catch( Exception e) {
				ProcessException(e);
			}
		}
		#endregion
		/// <summary>
		/// Skips writing when no item templates folder is registered; otherwise overwrites the .vsz
		/// with the body from the overload below.
		/// </summary>
		protected void WriteConfigFile() {
			LogEntry();
			LogMessage("WizardConfigFileName=" + VSZFileName);
			if(VSZFileName == string.Empty) return;
			using(StreamWriter sw = new StreamWriter(VSZFileName, false)) {
				WriteConfigFile(sw);
			}
			LogExit();
		}
		/// <summary>
		/// The body is a VSWIZARD 7.0 header, the version's wizard engine ProgID and three Param
		/// lines; WIZARD_UI is upper-cased, so false becomes FALSE.
		/// </summary>
		protected virtual void WriteConfigFile(StreamWriter streamWriter) {

			streamWriter.WriteLine("VSWIZARD 7.0");
			streamWriter.WriteLine("Wizard=" + currentCfg.WizardAppIDString);

			streamWriter.WriteLine("Param=\"WIZARD_NAME = " + wizardClassFullName + "\"");
			
			streamWriter.WriteLine("Param=\"WIZARD_UI = " + wizardUI.ToString().ToUpper() + "\"");

			streamWriter.WriteLine("Param=\"PROJECT_TYPE = " + wizardProjectType + "\"");
		}

		void AddRegistrationLine(string fileName, string registrationLine) {
			LogEntry();
			LogMessage(@"registrationLine=" + registrationLine);
			LogMessage("fileName=" + fileName);
			// StreamWriter(fileName) overwrites, so the file ends up holding only this
			// registration line.
			using(StreamWriter streamWriter = new StreamWriter(fileName)) {
				streamWriter.WriteLine(registrationLine);
			}
			LogExit();
		}

		#region overrides
		/// <summary>
		/// Does nothing unless ItemTemplatesDir is registered for this project type; the .vsz is
		/// written before the .vsdir files that refer to it.
		/// </summary>
		protected override void Install(VisualStudioConfiguration configuration, IDictionary stateSaver) {
			LogEntry();
			LogMessage("wizardClassFullName=" + wizardClassFullName);
			LogMessage("configuration=" + currentCfg.VersionString);
			LogMessage("IsProjectInstalled=" + IsProjectInstalled.ToString());
			if(IsProjectInstalled) {
				WriteConfigFile();
				foreach (VsdirInfo vsdirInfo in vsdirInfos) {
					string vsdirDir = TemplatesPath + vsdirInfo.VsdirRelativePath;
					// A subfolder is created only when the item templates folder itself exists.
					if (!Directory.Exists(vsdirDir) && Directory.Exists(TemplatesPath)) {
						Directory.CreateDirectory(vsdirDir);
					}
					AddRegistrationLine(vsdirDir + @"\" + localProjectTemplateFileName, GetWizardRegistrationLine(vsdirInfo));
				}
			}
			LogExit();
		}
		protected override void Uninstall(VisualStudioConfiguration configuration, IDictionary stateSaver) {
			LogEntry();
			RemoveRegistration();
			LogExit();
		}
		protected override void Rollback(VisualStudioConfiguration configuration, IDictionary stateSaver) {
			LogEntry();
			RemoveRegistration();
			LogExit();
		}
		#endregion
	}
	#endregion

	#region VsdirInfo
	/// <summary>
	/// Where a .vsdir file goes relative to the item templates folder (empty means that folder
	/// itself) and the sort priority written into its line.
	/// </summary>
	class VsdirInfo {
        public readonly string VsdirRelativePath;
        public readonly int SortPriority;
        public VsdirInfo(string vsdirRelativePath, int sortPriority) {
            VsdirRelativePath = vsdirRelativePath;
            SortPriority = sortPriority;
        }
    }
	#endregion

	#region XtraEditorsWizardInstaller
	/// <summary>
	/// Adds file deployment to WizardInstaller: after registration it copies template and script
	/// resources into &lt;WizardsTemplatesDir&gt;&lt;wizard name&gt;\ and deletes that folder on
	/// uninstall or rollback; WIZARD_UI is always false here.
	/// </summary>
	class XtraEditorsWizardInstaller : WizardInstaller {

		#region fields
		string[] templateFileNames;
		string defaultJsResourceName;

		#endregion

		#region ctor
		public XtraEditorsWizardInstaller(
			string projectGUID, 
			string packageGUID,
			VsdirInfo[] vsdirInfos,
			string localProjectTemplateFileName,
			string wizardClassFullName, 
			string wizardShortName,
			string wizardProjectType,
            string wizardDescription,
			int wizardIconResID,
			string defaultFileName,
			string fileExt,
			string[] templateFileNames,
			string defaultJsResourceName
			) 
			: base(projectGUID, packageGUID, vsdirInfos, localProjectTemplateFileName, wizardClassFullName, 
			wizardShortName, false, 
			wizardProjectType, wizardDescription, wizardIconResID, defaultFileName, fileExt) {

			this.templateFileNames = templateFileNames;
			this.defaultJsResourceName = defaultJsResourceName;
		}
		#endregion


		#region Stream Manipulations
		/// <summary>
		/// Overwrites the file with the text in StreamWriter's default encoding, followed by a
		/// newline.
		/// </summary>
		protected static void SaveStringToFile(string text, string fileName)
		{
			using(StreamWriter sw = new StreamWriter(fileName))
			{
				sw.WriteLine(text);
			}
		}

		/// <summary>
		/// Reads the whole embedded resource into memory; a missing resource name yields a null
		/// stream, so stm.Length throws.
		/// </summary>
		static byte[] LoadResource(string resource)
		{
			System.IO.Stream stm = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource);
			byte[] ret = new byte[stm.Length];
			stm.Read(ret, 0, ret.Length);
			stm.Close();
			return ret;
		}
		public static void SaveResourceAsFile(string resource, string fileName)
		{
			byte[] bytes = LoadResource(resource);
			// Encoding.ASCII turns every byte above 0x7F into '?', so only ASCII content is copied
			// unchanged.
			SaveStringToFile(new string(Encoding.ASCII.GetChars(bytes)), fileName);
		}

		public static void SaveResourceAsFileBin(string resource, string fileName)
		{
			byte[] bytes = LoadResource(resource);
			// Writes to the underlying stream, bypassing the writer's encoding, so the file is a
			// byte-for-byte copy.
			using(StreamWriter sWriter = new StreamWriter(fileName)) {
				sWriter.BaseStream.Write(bytes, 0, bytes.Length);
			}
		}
		#endregion
		#region directories
		protected static void EnsureDirectoryExists(string dir) {
			if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
		}
		/// <summary>
		/// Builds &lt;wizard&gt;\Scripts\1033 and &lt;wizard&gt;\Templates\1033, the folders
		/// WriteItemTemplatesAndScripts writes into.
		/// </summary>
		protected void CreateDirectories() {
			string wizardDir = WizardsTemplatesDir + wizardClassFullName + @"\";
			//wizard directory
			EnsureDirectoryExists(wizardDir);
			string currentDir = wizardDir;
			//wizard/Scripts
			currentDir += @"Scripts\";
			EnsureDirectoryExists(currentDir);
			//wizard/Scripts/1033
			currentDir += @"1033\";
			EnsureDirectoryExists(currentDir);
			//wizard/Templates
			currentDir = wizardDir + @"Templates\";
			EnsureDirectoryExists(currentDir);
			//wizard/Templates/1033
			currentDir += @"1033\";
			EnsureDirectoryExists(currentDir);
		}
		#endregion
		/// <summary>
		/// Removes the wizard folder recursively; nothing happens when it is absent.
		/// </summary>
		protected void DeleteWizardFiles() {
			string wizardDir = WizardsTemplatesDir + wizardClassFullName + @"\";
			if(Directory.Exists(wizardDir)) {
				Directory.Delete(wizardDir, true);
			}
		}

		protected virtual void WriteItemTemplatesAndScripts() {
			if(WizardsTemplatesDir == String.Empty) return;
			string wizardDir = WizardsTemplatesDir + wizardClassFullName + @"\";
			string assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
			string itemTemplatesResourceTree = assemblyName + ".Templates.";

			CreateDirectories();
			//write item templates
			string templatesChain = string.Empty;
			int fileTemplatesCount = templateFileNames.Length;
			for(int i = 0; i < fileTemplatesCount; i ++) {
				string fileTemplateName = templateFileNames[i];
				string templateReg = string.Empty;
				string physicalTemplateName = string.Empty;
				// Only the first template gets fileExt: with {"NewXtraForm"} and "cs" the file is
				// NewXtraForm.cs and Templates.inf holds just that name.
				if(i == 0) {
					physicalTemplateName = fileTemplateName + "." + fileExt;
					if(fileTemplatesCount > 1) templateReg = "OpenFile | " + physicalTemplateName;
					else templateReg = physicalTemplateName;
				} else {
					physicalTemplateName = fileTemplateName;
					templateReg = fileTemplateName;
				}
				templatesChain += templateReg + "\r\n";
				SaveResourceAsFile(itemTemplatesResourceTree + physicalTemplateName,
					wizardDir + @"Templates\1033\" + physicalTemplateName);
			}
			SaveStringToFile(templatesChain, wizardDir + @"Templates\1033\Templates.inf");
			
			// The script resource is always saved as default.js, whatever its resource name.
			SaveResourceAsFile(itemTemplatesResourceTree + defaultJsResourceName, 
				wizardDir + @"Scripts\1033\default.js");
		}

		/// <summary>
		/// Returns the key's default (unnamed) value, or null when the key is missing or that value
		/// is not a string.
		/// </summary>
		string GetHKLMDefaultKeyValue(string keyName) {
			using(RegistryKey rk = Registry.LocalMachine.OpenSubKey(keyName)) {
				if (rk == null) return null;
				return rk.GetValue(string.Empty) as string;
			}
		}

		string GetPublicAssembliesFolder(VisualStudioConfiguration cfg) {
			return GetHKLMDefaultKeyValue(cfg.AssemblyFoldersVersionedRegistryKey + @"\PublicAssemblies");
		}
		string GetDXAsmFolder(VisualStudioConfiguration cfg) {
			return GetHKLMDefaultKeyValue(cfg.AssemblyFoldersRegistryKey);
		}

		#region overrides
		/// <summary>
		/// Runs even when no item templates folder is registered; any exception is logged and
		/// swallowed, so it never reaches InternalInstall's rethrow and the loop goes on to the
		/// next configuration.
		/// </summary>
		protected override void Install(VisualStudioConfiguration cfg, IDictionary stateSaver) {
			LogEntry();
			try {
				base.Install(cfg, stateSaver);
				WriteItemTemplatesAndScripts();
			}
			catch(Exception e) {
				LogException(e);
			}
			LogExit();
		}

		/// <summary>
		/// Registration is removed before the wizard folder; an exception from either step is
		/// logged, not rethrown.
		/// </summary>
		protected override void Uninstall(VisualStudioConfiguration cfg, IDictionary savedState) {
			LogEntry();
			try {
				base.Uninstall(cfg, savedState);
				DeleteWizardFiles();
			}
			catch(Exception e) {
				LogException(e);
			}
			LogExit();
		}
	
		protected override void Rollback(VisualStudioConfiguration cfg, IDictionary savedState) {
			LogEntry();
			try {
				base.Rollback(cfg, savedState);
				DeleteWizardFiles();
			}
			catch(Exception e) {
				LogException(e);
			}
			LogExit();
		}
		#endregion

		/// <summary>
		/// Used only if one of these wizard installers is the first to open the shared static log
		/// writer.
		/// </summary>
		protected override string LogFileName {
			get {
				return "XtraReportsSetup.log";
			}
		}
	}            
	#endregion
}
