/*
 * Registers component assemblies with one or more Visual Studio installations through the
 * registry. Process stores its settings in instance fields, then handles each chosen version in
 * turn. For each one it opens that version's registry key and adds or removes one entry per
 * assembly under ToolboxControlsInstaller. It then writes a data-binding control list into the
 * user's application data folder and, for some versions, stamps a configuration change value. The
 * per-assembly helpers read those fields, so Process sets them before touching any version.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using ToolboxManager.Properties;

namespace ToolboxManager
{
    public sealed class Installer
    {
        #region Public fields
        public List<string> assemblyFiles;
        public string toolboxTabName;
        public bool silent;
        #endregion
        #region Fields
        string assemblyPath;
        /// <summary>
        /// Set by each Process call; false adds registry entries, true removes them.
        /// </summary>
        bool uninstall;
        #region Events
        public event EventHandler OperationStarted;
        public event EventHandler TaskProgressOccurred;
        public event EventHandler OperationCompleted;
        #endregion
        #endregion

        #region Constructors

        public Installer(bool silent)
        {
            this.silent = silent;
        }
        
        #endregion

        #region Private methods

        #region Operations
        /// <summary>
        /// OperationStarted is raised before the fields are assigned, so a handler sees the
        /// previous settings. A progress event follows each version, after the per-assembly events
        /// raised inside it.
        /// </summary>
        public void Process(bool uninstall, List<IDE> vsVersions, string path, string tabName, List<string> files)
        {
            OnOperationStarted();

            this.uninstall = uninstall;
            this.assemblyPath = path;
            this.toolboxTabName = tabName;
            this.assemblyFiles = files;

            foreach (IDE vsVersion in vsVersions)
            {
                ProcessVS(vsVersion);
                OnTaskProgressOccurred();
            } 

            OnOperationCompleted();
        }
        /// <summary>
        /// Returns false without further work when the version key cannot be opened. The
        /// ToolboxControlsInstaller subkey is created when missing, even on uninstall. The
        /// data-binding file and the cache stamp run after both keys are disposed.
        /// </summary>
        bool ProcessVS(IDE vsVersion)
        {
            RegistryKey reg = GetRegistryKey(vsVersion);
            if (reg == null)
                return false;

            using (reg)
            using (RegistryKey tools = reg.OpenSubKey("ToolboxControlsInstaller", true) ?? reg.CreateSubKey("ToolboxControlsInstaller"))
                ProcessAssemblies(tools);
            
            RunWinFormControlsCreator(vsVersion);

            UpdateVSCache(vsVersion);

            return true;
        }
        #endregion
        #region Util
        /// <summary>
        /// Opens the key writable under LocalMachine and tries CurrentUser only when that open
        /// throws. A missing key makes OpenSubKey return null, so no fallback happens in that case.
        /// </summary>
        static RegistryKey GetRegistryKey(IDE vsVersion)
        {
            try
            {
                return Registry.LocalMachine.OpenSubKey(string.Format(@"Software\Microsoft\VisualStudio\{0}", VisualStudioNumber(vsVersion)), true);
            }
            catch (Exception)
            {
                try
                {
                    return Registry.CurrentUser.OpenSubKey(string.Format(@"Software\Microsoft\VisualStudio\{0}", VisualStudioNumber(vsVersion)), true);
                }
                catch(Exception)
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// A file that fails to load is skipped, with a message unless silent. It still raises a
        /// progress event, so each version yields one tick per listed file.
        /// </summary>
        void ProcessAssemblies(RegistryKey reg)
        {
            Assembly assembly;
            foreach (string assemblyFile in assemblyFiles)
            {
                assembly = null;
                try
                {
                    assembly = Assembly.LoadFrom(Path.Combine(assemblyPath, assemblyFile));
                }
                catch (Exception ex)
                {
                    if(!this.silent)
                        MessageBox.Show(string.Format("Error during loading [{0}] assembly from [{1}]\n{2}", assemblyFile, assemblyPath, ex.Message));
                }
                if (assembly != null)
                {
                    ProcessAssembly(reg, assembly);
                }

                OnTaskProgressOccurred();
            }
        }

        /// <summary>
        /// The file is written only when the version's DataBindingSetting folder already exists
        /// under roaming application data, on install and uninstall alike.
        /// </summary>
        void RunWinFormControlsCreator(IDE vsVersion)
        {
            string vsFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            string ControlsXmlFolderPath = vsFolder + @"\Microsoft\VisualStudio\" + VisualStudioNumber(vsVersion) + @"\DataBindingSetting";
            const string ControlsXmlFileName = "WinFormControls.xml";

            if (Directory.Exists(ControlsXmlFolderPath))
                CreateWinFormControlsFile(ControlsXmlFolderPath, ControlsXmlFileName);
        }
        /// <summary>
        /// FileMode.Create overwrites any existing file. A char array written through BinaryWriter
        /// uses its default UTF-8 encoding with no length prefix, so the file holds only the
        /// resource text.
        /// </summary>
        void CreateWinFormControlsFile(string ControlsFilePath, string ControlsFileName)
        {
            if (!Directory.Exists(ControlsFilePath))
            {
                Directory.CreateDirectory(ControlsFilePath);
            }

            using (FileStream fs = new FileStream(Path.Combine(ControlsFilePath, ControlsFileName), FileMode.Create))
            {
                using (BinaryWriter binWriter = new BinaryWriter(fs))
                {
                    binWriter.Write(Resources.WinFormsControls.ToCharArray());
                }
            }
        }


        /// <summary>
        /// On install, a key named by the full assembly name gets the tab name as its default value
        /// and the folder, not the file, as CodeBase. On uninstall, the key is opened only to check
        /// that it exists before its whole tree is deleted.
        /// </summary>
        void ProcessAssembly(RegistryKey reg, Assembly assembly)
        {
            if (!uninstall)
            {
                DeleteMinors(reg, this.assemblyPath, assembly.GetName().Name);
                RegistryKey key = reg.CreateSubKey(assembly.FullName);
                if (key == null)
                    return;

                key.SetValue("", toolboxTabName);
                key.SetValue("CodeBase", this.assemblyPath);

                ProcessAssemblyTypes(key, assembly);
                key.Close();
            }
            else
            {
                RegistryKey key = reg.OpenSubKey(assembly.FullName);
                if (key == null)
                    return;
                key.Close();
                reg.DeleteSubKeyTree(assembly.FullName);
            }
        }
        /// <summary>
        /// Each qualifying exported type gets a value under ItemCategories, named by its full type
        /// name, with the tab name as data.
        /// </summary>
        void ProcessAssemblyTypes(RegistryKey reg, Assembly assembly)
        {
            RegistryKey key;
            foreach(Type type in assembly.GetExportedTypes())
            {
                if (IsToolboxItem(type))
                {
                    using (key = reg.CreateSubKey("ItemCategories"))
                        if(key !=null)
                            key.SetValue(type.FullName, this.toolboxTabName);
                }
            }
        }

        /// <summary>
        /// Only VS2012 and VS2013 get ConfigurationChanged, stored as a 64-bit file time of the
        /// current time.
        /// </summary>
        void UpdateVSCache(IDE vsVersion)
        {
            switch (vsVersion)
            {
                case IDE.VS2012:
                case IDE.VS2013:
                    using (RegistryKey key = GetRegistryKey(vsVersion))
                        if (key != null)
                            key.SetValue("ConfigurationChanged", DateTime.Now.ToFileTime(), RegistryValueKind.QWord);
                    break;
            }
        }

        void DeleteMinors(RegistryKey reg, string path, string name)
        {
            name += ",";
            RegistryKey key;
            string keyPath;
            foreach (string subKey in reg.GetSubKeyNames())
            {
                if (subKey.Trim().StartsWith(name, StringComparison.InvariantCultureIgnoreCase))
                {
                    key = reg.OpenSubKey(subKey);
                    if (key == null)
                        continue;
                    keyPath = key.GetValue("CodeBase") as string;
                    key.Close();
                    if (path.Equals(keyPath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        reg.DeleteSubKeyTree(subKey);
                    }
                }
            }
        }

        /// <summary>
        /// Reads attribute data without creating instances and matches the attribute by class name
        /// only. The first one with a bool first argument decides, so [ToolboxItem(false)] gives
        /// false. Types without such an attribute count as toolbox items.
        /// </summary>
        static bool IsToolboxItem(Type type)
        {
            foreach (var a in CustomAttributeData.GetCustomAttributes(type))
            {
                if (a.Constructor.DeclaringType == null)
                    continue;
                if (a.Constructor.DeclaringType.Name != "ToolboxItemAttribute")
                    continue;
                if (a.ConstructorArguments.Count <= 0)
                    continue;
                var arg0 = a.ConstructorArguments[0];
                if (!(arg0.Value is bool))
                    continue;
                return (bool)arg0.Value;
            }
            return true;
        }
        /// <summary>
        /// Values not listed, including All, give an empty string.
        /// </summary>
        public static string VisualStudioNumber(IDE vsVersion)
        {
            switch (vsVersion)
            {
                case IDE.VS2005:
                    return "8.0";
                case IDE.VS2008:
                    return "9.0";
                case IDE.VS2010:
                    return "10.0";
                case IDE.VS2012:
                    return "11.0";
                case IDE.VS2013:
                    return "12.0";
                default:
                    return string.Empty;
            }
        }

        #endregion

        #region Event handling
        void OnOperationStarted()
        {
            if (OperationStarted != null)
                OperationStarted(this, EventArgs.Empty);
        }

        void OnTaskProgressOccurred()
        {
            if (TaskProgressOccurred != null)
                TaskProgressOccurred(this, EventArgs.Empty);
        }

        void OnOperationCompleted()
        {
            if (OperationCompleted != null)
                OperationCompleted(this, EventArgs.Empty);
        }
        #endregion

        #endregion
    }
}
