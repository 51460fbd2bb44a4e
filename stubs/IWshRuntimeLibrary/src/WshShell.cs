// Stands in for the Windows Script Host object model (IWshRuntimeLibrary, wshom.ocx): the shell
// object and its shortcuts. Save writes the shortcut as plain key=value lines, not a binary .lnk.
using System.IO;

namespace IWshRuntimeLibrary
{
	public interface WshShell
	{
		object CreateShortcut(string PathLink);
	}

	public class WshShellClass : WshShell
	{
		public object CreateShortcut(string PathLink) => new WshShortcut(PathLink);
	}

	public interface IWshShortcut
	{
		string FullName { get; }
		string TargetPath { get; set; }
		string Description { get; set; }
		string IconLocation { get; set; }
		void Save();
	}

	class WshShortcut : IWshShortcut
	{
		public WshShortcut(string path) { FullName = path; }
		public string FullName { get; }
		public string TargetPath { get; set; }
		public string Description { get; set; }
		public string IconLocation { get; set; }

		public void Save() => File.WriteAllLines(FullName, new[] { "[Shortcut]",
			"TargetPath=" + TargetPath, "Description=" + Description, "IconLocation=" + IconLocation });
	}
}
