// Plain stand-in of Windows Script Host's COM library (IWshRuntimeLibrary), which exists only on
// Windows: the shortcut members App.CreateShortCut calls. Saving writes no .lnk file.
namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        int WindowStyle { get; set; }
        string Description { get; set; }
        string IconLocation { get; set; }
        string FullName { get; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string PathLink) => new Shortcut { FullName = PathLink };

        private class Shortcut : IWshShortcut
        {
            public string TargetPath { get; set; }
            public int WindowStyle { get; set; }
            public string Description { get; set; }
            public string IconLocation { get; set; }
            public string FullName { get; set; }
            public void Save() { }
        }
    }
}
