// Stand-in for Shell32, the Windows shell COM library, with just the members that ControlCmd.cs and
// NetworkItems.cs call. Mono has no COM, so nothing here is ever created: the callers stop at
// Type.GetTypeFromCLSID.
using System.Collections;

namespace Shell32
{
    public enum ShellSpecialFolderConstants
    {
        ssfCONTROLS = 3
    }

    public interface Shell
    {
        Folder NameSpace(object vDir);
    }

    public interface Folder
    {
        FolderItems Items();
    }

    public interface FolderItems : IEnumerable
    {
    }

    public interface FolderItem
    {
        string Name { get; }
        object GetFolder { get; }
        IEnumerable Verbs();
    }

    public interface FolderItemVerb
    {
        string Name { get; }
        void DoIt();
    }
}
