/*
 * Calls the toolbox program's private Main by reflection in this process, with Dialogs answering
 * each window it opens. The constructor sets up versions 11.0 and 12.0 as installed: a registry
 * key under LocalMachine and a DataBindingSetting folder for each. Dispose removes both, and 8.0
 * too. ListedControl and HiddenControl give this assembly one type to list and one marked
 * ToolboxItem(false). The tests read back the ToolboxControlsInstaller keys, the copied
 * WinFormControls.xml and the ConfigurationChanged value. They cover replacing and uninstalling
 * entries, silent runs, a missing assembly and a running devenv process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using ToolboxManager;
using Xunit;

/// <summary>A type that the toolbox lists.</summary>
public class ListedControl : Control { }

/// <summary>A type that the toolbox leaves out.</summary>
[ToolboxItem(false)]
public class HiddenControl : Control { }

/// <summary>
/// Runs Toolbox.exe's Main in this process, as the program itself is started, against versions
/// 2012 and 2013 set up as installed (2005 is not) and this test assembly as the one to install.
/// </summary>
public sealed class ToolboxTests : IDisposable
{
    const string VisualStudio = @"Software\Microsoft\VisualStudio\";
    const string Folder = "bin";
    /// <summary>
    /// The parent of the base directory. A trailing '/' is trimmed first, so GetDirectoryName goes
    /// up a level instead of returning the base itself: "/x/bin/" becomes "/x/bin" and then "/x".
    /// </summary>
    static readonly string Root = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'));
    static readonly string Settings = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "VisualStudio");
    /// <summary>
    /// The full display name of this assembly, which is the subkey name the installer is expected
    /// to write under ToolboxControlsInstaller.
    /// </summary>
    readonly string fullName = typeof(ToolboxTests).Assembly.FullName;

    public ToolboxTests()
    {
        // Set first, because the program is given the relative folder "bin", which resolves
        // against the current directory.
        Environment.CurrentDirectory = Root;
        Dispose();
        foreach (string number in new[] { "11.0", "12.0" })
        {
            Registry.LocalMachine.CreateSubKey(VisualStudio + number).Close();
            Directory.CreateDirectory(Path.Combine(Settings, number, "DataBindingSetting"));
        }
    }

    public void Dispose()
    {
        // 8.0 is removed as well, so every test starts without it, as the install test expects it
        // to stay absent.
        foreach (string number in new[] { "8.0", "11.0", "12.0" })
        {
            Registry.LocalMachine.DeleteSubKeyTree(VisualStudio + number, false);
            if (Directory.Exists(Path.Combine(Settings, number)))
                Directory.Delete(Path.Combine(Settings, number), true);
        }
    }

    /// <summary>Runs Main with the arguments; returns the windows it opened, answered in turn.</summary>
    static List<string> Run(string[] args, params DialogResult[] answers)
    {
        using (var dialogs = new Dialogs(answers))
        {
            // Main is private and static, hence these binding flags. The argument array is wrapped
            // as its single parameter, and an exception thrown inside reaches the caller wrapped
            // by Invoke.
            typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
            return dialogs.Seen;
        }
    }

    static RegistryKey Installed(string number, string name)
    {
        // OpenSubKey returns null for a missing subkey, which lets the tests check that nothing
        // was written.
        return Registry.LocalMachine.OpenSubKey(VisualStudio + number + @"\ToolboxControlsInstaller\" + name);
    }

    [Fact]
    public void NoArgumentsShowsTheUsage()
    {
        List<string> seen = Run(new string[0], DialogResult.OK);

        // With no arguments exactly one window opens, the usage, with the program's title.
        Assert.Contains("Visual Studio Toolbox Manager", Assert.Single(seen));
    }

    [Fact]
    public void InstallWritesEachInstalledVersion()
    {
        // Version 8.0 is named but not set up, so it must be skipped without any key being created
        // for it. The two installed versions each get the assembly's entry.
        Run(new[] { "/vs2005", "/vs2012", "/vs2013", "/install", "My Tab", Folder, "Tests.dll" });

        foreach (string number in new[] { "11.0", "12.0" })
        {
            using (RegistryKey key = Installed(number, fullName))
            {
                // The default value holds the tab name and CodeBase the folder as given; each
                // listed type is filed under ItemCategories with that tab.
                Assert.Equal("My Tab", key.GetValue(""));
                Assert.Equal(Folder, key.GetValue("CodeBase"));
                using (RegistryKey items = key.OpenSubKey("ItemCategories"))
                    Assert.Equal("My Tab", items.GetValue(typeof(ListedControl).FullName));
            }
            Assert.True(File.Exists(Path.Combine(Settings, number, "DataBindingSetting", "WinFormControls.xml")));
            using (RegistryKey version = Registry.LocalMachine.OpenSubKey(VisualStudio + number))
                Assert.IsType<long>(version.GetValue("ConfigurationChanged"));
        }
        Assert.Null(Registry.LocalMachine.OpenSubKey(VisualStudio + "8.0"));
    }

    [Fact]
    public void InstallLeavesOutTypesMarkedToolboxItemFalse()
    {
        Run(new[] { "/vs2012", "/install", "My Tab", Folder, "Tests.dll" });

        using (RegistryKey items = Installed("11.0", fullName + @"\ItemCategories"))
        {
            Assert.Contains(typeof(ListedControl).FullName, items.GetValueNames());
            Assert.DoesNotContain(typeof(HiddenControl).FullName, items.GetValueNames());
        }
    }

    [Fact]
    public void InstallReplacesAnOlderVersionFromTheSameFolderOnly()
    {
        string older = "Tests, Version=0.0.0.1, Culture=neutral, PublicKeyToken=null";
        string elsewhere = "Tests, Version=0.0.0.2, Culture=neutral, PublicKeyToken=null";
        using (RegistryKey tools = Registry.LocalMachine.CreateSubKey(VisualStudio + @"11.0\ToolboxControlsInstaller"))
        {
            // The older entry's CodeBase differs from the folder only in case and still counts as
            // the same folder, so it is replaced. The entry whose CodeBase is another folder must
            // stay.
            tools.CreateSubKey(older).SetValue("CodeBase", Folder.ToUpperInvariant());
            tools.CreateSubKey(elsewhere).SetValue("CodeBase", "other");
        }

        Run(new[] { "/vs2012", "/install", "My Tab", Folder, "Tests.dll" });

        Assert.Null(Installed("11.0", older));
        Assert.NotNull(Installed("11.0", elsewhere));
        Assert.NotNull(Installed("11.0", fullName));
    }

    [Fact]
    public void UninstallRemovesExactlyThatAssembly()
    {
        string other = "Tests, Version=0.0.0.2, Culture=neutral, PublicKeyToken=null";
        Run(new[] { "/vs2012", "/install", "My Tab", Folder, "Tests.dll" });
        // Added after the install, under the same simple name with another version, so the
        // uninstall must match the full name exactly.
        Registry.LocalMachine.CreateSubKey(VisualStudio + @"11.0\ToolboxControlsInstaller\" + other).SetValue("CodeBase", "other");

        Run(new[] { "/vs2012", "/uninstall", "My Tab", Folder, "Tests.dll" });

        Assert.Null(Installed("11.0", fullName));
        Assert.NotNull(Installed("11.0", other));
    }

    [Fact]
    public void TheProgressWindowIsShownAndFilledOnlyWithoutSilent()
    {
        FieldInfo window = typeof(Program).GetField("_InstallProgressForm", BindingFlags.NonPublic | BindingFlags.Static);
        // The field is static, so it is cleared to tell this run's window apart from one left by
        // an earlier test.
        window.SetValue(null, null);
        Run(new[] { "/vs2012", "/vs2013", "/install", "My Tab", Folder, "Tests.dll" });

        var form = (Form1)window.GetValue(null);
        Assert.True(form.IsDisposed);
        // The expected maximum grows with the two versions and the one assembly. When Main
        // returns, the bar is full and the window disposed.
        Assert.Equal(2 * 1 * 5, form.ToolboxProgressBar.Maximum);
        Assert.Equal(form.ToolboxProgressBar.Maximum, form.ToolboxProgressBar.Value);

        window.SetValue(null, null);
        // With /silent no window opens, not even for Missing.dll, and the form field stays null.
        // The good assembly listed after the bad one is still installed.
        Assert.Empty(Run(new[] { "/silent", "/vs2012", "/vs2013", "/install", "My Tab", Folder, "Missing.dll", "Tests.dll" }));
        Assert.Null(window.GetValue(null));
        Assert.NotNull(Installed("12.0", fullName));
    }

    [Fact]
    public void WithoutSilentABadAssemblyIsNamedInAMessage()
    {
        List<string> seen = Run(new[] { "/vs2012", "/install", "My Tab", Folder, "Missing.dll" }, DialogResult.OK);

        // Without /silent the missing assembly gets a single message naming it and its folder.
        Assert.Contains("[Missing.dll] assembly from [bin]", Assert.Single(seen));
    }

    [Fact]
    public void RunningVisualStudioIsAskedToCloseAndCancelChangesNothing()
    {
        List<string> seen;
        // Starts the program named devenv from the bin folder, so that a process of that name is
        // running during the install.
        using (Process devenv = Process.Start(Path.Combine(Root, "bin", "devenv")))
        {
            try
            {
                // The started process has its name once it runs the program.
                for (int wait = 0; wait < 500 && Process.GetProcessById(devenv.Id).ProcessName != "devenv"; wait++)
                    System.Threading.Thread.Sleep(10);
                // Two windows are answered: OK for the first, then Cancel for the message saying
                // the process is running. After that nothing is installed.
                seen = Run(new[] { "/vs2012", "/install", "My Tab", Folder, "Tests.dll" }, DialogResult.OK, DialogResult.Cancel);
            }
            finally
            {
                // Killed in finally, so the process is stopped even when Run throws.
                devenv.Kill();
                // Reaped before the next test lists the processes.
                devenv.WaitForExit();
            }
        }

        Assert.Equal(2, seen.Count);
        Assert.Contains("Visual Studio is running", seen[1]);
        Assert.Null(Installed("11.0", fullName));
    }
}
