/*
 * Command-line entry point that parses the arguments, waits for running Visual Studio instances to
 * close, and passes the parsed settings to Installer.Process. When not silent, it subscribes to
 * the installer's events, which create, advance and finish a progress form. Main hides and
 * disposes that form after Process returns. No message loop runs, so the handlers call
 * Application.DoEvents to keep the form painted.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ToolboxManager
{

    public class Program
    {
        //The form handle ToolboxProgressBar for update when doing a task
        static Form1 _InstallProgressForm;

        /// <summary>
        /// Set in Main before Process, so OperationStarted can size the progress bar from it.
        /// </summary>
        static int progressBarCount = 0;

        static Installer installer;

        /// <summary>
        /// Arguments that do not start with '/' and have at least two characters are positional:
        /// the first is the tab name and the second the folder. The files are every such argument
        /// containing '.dll'. For '/vs2010 /install MyTab C:\Lib A.dll' the tab is MyTab, the
        /// folder C:\Lib and the files [A.dll]. A.dll also matches the positional pattern, but only
        /// as the third match.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            //check if simle query, for get arguments
            if (args.Length == 0)
            {
                MessageBox.Show("Invalid command line parameter.\n\n"
                    + "Visual Studio Toolbox Manager\nVersion 2.0  Copyright® 2010-2013 Contoso Ltd.\n\n"
                    + "Adds or removes component icons to the Visual Studio 2005, 2008, 2010, 2012 toolboxes.\n\n"
                    + "This utility requires parameters to make changes to the toolbox. Use the following syntax:\n\n"
                    + "Toolbox.exe [/silent] (/vs2005|/vs2008/vs2010/vs2012) /install <toolbox_tab_name> <path_to_assemblies> <assemblies...>\n"
                    + "Toolbox.exe [/silent] (/vs2005|/vs2008/vs2010/vs2012) /uninstall <toolbox_tab_name> <path_to_assemblies> <assemblies...>\n\n"
                    + "/silent             Suppresses all output during installation or uninstallation.\n"
                    + "/vs2005             Installs icons into Visual Studio 2005\n"
                    + "/vs2008             Installs icons into Visual Studio 2008\n"
                    + "/vs2010             Installs icons into Visual Studio 2010\n"
                    + "/vs2012             Installs icons into Visual Studio 2012\n"
                    + "/vs2013             Installs icons into Visual Studio 2013\n"
                    + "/install            Installs component icons to specified toolbox tab.\n"
                    + "/uninstall          Removes an entire Toolbox tab with specified name.\n"
                    + "toolbox_tab         Name of a toolbox tab where component icons should be placed.\n"
                    + "path_to_assemblies  Folder containing assemblies to install (codebase).\n"
                    + "assemblies...       List of file names of assemblies to install component icons from.\n\n"
                    + "This utility can work with multiple versions of Visual Studio at a time. "
                    + "If either version is not installed,operations will be skipped without raising an error.",
                  "Visual Studio Toolbox Manager", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            //Default values
            string assemblyPath = "";
            string toolboxTabName = "";
            List<string> assemblyFiles = new List<string>();
            List<IDE> vsVersions = new List<IDE>(); //put vs version by IDE Type

            //The value of args{0} for  ToolboxTabName var
            toolboxTabName = ArgGet(args, "[^/].+", 0);
            //The value of args{1} for assemblyPath var
            assemblyPath = ArgGet(args, "[^/].+", 1);
            //get assemblyFiles does not starts with "/" and not null
            assemblyFiles = ArgGetMany(args, @"[^/].+\.dll.*", 0);

            //verify arguments

            //check /silent
            bool silent = ArgExist(args, "/silent");

            //check OPERATION, install or uninstall
            bool uninstall = ArgExist(args, "/uninstall");

            //check ide VS
            if (ArgExist(args, "/(vs)?2005"))
                vsVersions.Add(IDE.VS2005);
            // Each version flag must match a whole argument, case-sensitively, with or without
            // 'vs', so /vs2008 and /2008 both work. Any run without /uninstall installs.
            if (ArgExist(args, "/(vs)?2008"))
                vsVersions.Add(IDE.VS2008);
            if (ArgExist(args, "/(vs)?2010"))
                vsVersions.Add(IDE.VS2010);
            if (ArgExist(args, "/(vs)?2012"))
                vsVersions.Add(IDE.VS2012);
            if (ArgExist(args, "/(vs)?2013"))
                vsVersions.Add(IDE.VS2013);

            //for conut progressBar
            progressBarCount = assemblyFiles.Count * vsVersions.Count;

            installer = new Installer(silent);
            // The progress window is shown only without the silent flag. The form is created only
            // when OperationStarted fires inside Process.
            if (!silent)
            {
                installer.OperationStarted += _Installer_OperationStarted;
                installer.OperationCompleted += _Installer_OperationCompleted;
                installer.TaskProgressOccurred += _Installer_TaskProgressOccurred;
            }

            
            //check if visual studio is opend
            if (CloseVSQuestion())
                return; //close update toolbox [VS]

            //main do operation added files
            installer.Process(uninstall, vsVersions, assemblyPath, toolboxTabName, assemblyFiles);

            // The form exists here because Process always raises OperationStarted, which builds
            // it.
            if (!silent)
            {
                _InstallProgressForm.Hide();

                Application.DoEvents();

                _InstallProgressForm.Dispose();
            }
        }

        /// <summary>
        /// checks if a Visual studio is opened
        /// </summary>
        /// <returns>return true if check is Cancel</returns>
        private static bool CloseVSQuestion()
        {
            // Checks again after every OK, so the prompt repeats until no devenv process remains.
            // Cancel returns true, and Main exits before any change.
            while (IsOpenVS())
            {
                if (MessageBox.Show("Setup has found that Visual Studio is running.\nPlease close it and click the OK button to continue the installation process.\n\nTo skip this operation click Cancel.",
                                    "Toolbox Wizard", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning)
                                    == DialogResult.Cancel)
                    return true;
            }
            return false;
        }
        private static bool IsOpenVS()
        {
            foreach (System.Diagnostics.Process process in System.Diagnostics.Process.GetProcesses())
            {
                // Exact, case-sensitive name comparison.
                if (process.ProcessName == "devenv")
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The anchors force the pattern to match the whole argument. Only matches advance the
        /// counter, the first startIndex matches are skipped, and the results are trimmed.
        /// </summary>
        static List<string> ArgGetMany(string[] args, string pattern, int startIndex)
        {
            Match m;
            int i = 0;

            List<string> outArguments = new List<string>();
            foreach (string arg in args)
            {
                m = Regex.Match(arg, "^" + pattern + "$");
                if (m.Success)
                {
                    if (i >= startIndex)
                        outArguments.Add(arg.Trim());
                    i++;
                }
            }

            return outArguments;
        }

        /// <summary>
        /// Returns the match at position startIndex among matches, untrimmed, or an empty string
        /// when there are fewer matches.
        /// </summary>
        static string ArgGet(string[] args, string pattern, int startIndex)
        {
            Match m;
            int i = 0;

            foreach (string arg in args)
            {
                m = Regex.Match(arg, "^" + pattern + "$");
                if (m.Success)
                {
                    if (i == startIndex)
                        return arg;
                    i++;
                }
            }

            return string.Empty;
        }
        static bool ArgExist(string[] args, string pattern)
        {
            foreach (string arg in args)
            {
                if (Regex.IsMatch(arg, "^" + pattern + "$"))
                    return true;
            }

            return false;
        }

        #region Event Handling

        /// <summary>
        /// Raising Value past Maximum makes ProgressBar throw ArgumentOutOfRangeException, which is
        /// swallowed here. With no assembly files the maximum is 0, so each per-version tick fails
        /// silently.
        /// </summary>
        private static void _Installer_TaskProgressOccurred(object sender, EventArgs e)
        {
            try
            {
                _InstallProgressForm.ToolboxProgressBar.Value += 1;
            }
            catch
            {
            }
            Application.DoEvents();
        }

        private static void _Installer_OperationCompleted(object sender, EventArgs e)
        {
            // Fills the bar even when fewer ticks arrived than the maximum.
            _InstallProgressForm.ToolboxProgressBar.Value = _InstallProgressForm.ToolboxProgressBar.Maximum;
            Application.DoEvents();
        }

        private static void _Installer_OperationStarted(object sender, EventArgs e)
        {
            // Applied here because Form1 is constructed only once the operation starts.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            _InstallProgressForm = new Form1();
            // Maximum is five times files × versions, while a run raises files × versions +
            // versions ticks. For 2 files and 1 version that gives a maximum of 10 and 3 ticks,
            // and OperationCompleted then fills the rest.
            _InstallProgressForm.ToolboxProgressBar.Maximum = progressBarCount * 5;
            _InstallProgressForm.Show();
            Application.DoEvents();
        }
        #endregion

    }

    /// <summary>
    /// The values combine into All, but Program collects single versions in a list, and
    /// VisualStudioNumber has no case for All.
    /// </summary>
    public enum IDE
    {
        VS2005 = 1,
        VS2008 = 2,
        VS2010 = 4,
        VS2012 = 8,
        VS2013 = 16,
        All = VS2005 | VS2008 | VS2010 | VS2012 | VS2013
    }
}
