using System.IO;

namespace ToolboxManager.Properties
{
    /// <summary>
    /// The program's resources, embedded beside this file.
    /// </summary>
    internal static class Resources
    {
        /// <summary>The text of WinFormControls.xml, written into a version's DataBindingSetting folder.</summary>
        internal static string WinFormsControls
        {
            get
            {
                using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("ToolboxManager.Properties.WinFormsControls.xml"))
                using (StreamReader reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }
    }
}
