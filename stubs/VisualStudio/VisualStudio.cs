// Stand-in for Visual Studio's installation (the host program, not rebuilt here). It only makes a
// version count as installed the way Toolbox.exe looks for one: the registry key
// Software\Microsoft\VisualStudio\<number> and the per-user DataBindingSetting folder.
//   VisualStudio.exe install <number>...   e.g. install 11.0 12.0
//   VisualStudio.exe remove <number>...
using System;
using System.IO;
using Microsoft.Win32;

static class VisualStudio
{
    static int Main(string[] args)
    {
        if (args.Length < 2 || (args[0] != "install" && args[0] != "remove"))
        {
            Console.WriteLine("usage: VisualStudio.exe install|remove <number>...");
            return 1;
        }
        for (int i = 1; i < args.Length; i++)
        {
            string key = @"Software\Microsoft\VisualStudio\" + args[i];
            string settings = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "VisualStudio", args[i]);
            if (args[0] == "install")
            {
                Registry.LocalMachine.CreateSubKey(key).Close();
                Directory.CreateDirectory(Path.Combine(settings, "DataBindingSetting"));
            }
            else
            {
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
                if (Directory.Exists(settings))
                    Directory.Delete(settings, true);
            }
            Console.WriteLine("Visual Studio {0}: {1}", args[i], args[0] == "install" ? "installed" : "removed");
        }
        return 0;
    }
}
