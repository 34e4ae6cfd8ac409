// Stand-in for the "Windows Script Host Object Model" COM interop (IWshRuntimeLibrary): there is no COM here.
// Only what Default.JobShortcutAndOnDemand.cs calls to make a job's desktop shortcut. Save() writes the shortcut as a plain text file
// in the form of an Internet-shortcut/INI file ([Shortcut] section with Target, Arguments, WorkingDirectory,
// Description and WindowStyle) at the path given to CreateShortcut.
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string Description { get; set; }
        string WorkingDirectory { get; set; }
        int WindowStyle { get; set; }
        void Save();
    }

    public class WshShell
    {
        /// <summary>A new shortcut, written to pathLink by its Save().</summary>
        public object CreateShortcut(string pathLink) => new WshShortcut(Path.GetFullPath(pathLink));
    }

    class WshShortcut : IWshShortcut
    {
        readonly string path;
        public WshShortcut(string path) { this.path = path; }

        public string TargetPath { get; set; }
        public string Arguments { get; set; }
        public string Description { get; set; }
        public string WorkingDirectory { get; set; }
        public int WindowStyle { get; set; } = 1;

        public void Save()
        {
            var text = new StringBuilder("[Shortcut]\r\n")
                .Append("Target=").Append(TargetPath).Append("\r\n")
                .Append("Arguments=").Append(Arguments).Append("\r\n")
                .Append("WorkingDirectory=").Append(WorkingDirectory).Append("\r\n")
                .Append("Description=").Append(Description).Append("\r\n")
                .Append("WindowStyle=").Append(WindowStyle).Append("\r\n");
            File.WriteAllText(path, text.ToString(), new UTF8Encoding(false));
        }
    }
}
