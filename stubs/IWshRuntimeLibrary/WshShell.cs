// Stand-in for the Windows Script Host shortcut COM object (skeleton; being filled in).
namespace IWshRuntimeLibrary
{
    public class WshShell { }
    public interface IWshShortcut { }
}
