// Stand-in for Windows' Shell automation COM interop (Shell32), which no package serves and which
// needs COM: only the members that QTUtility calls.
namespace Shell32
{
	public interface IShellFolderViewDual
	{
		Folder Folder { get; }
	}

	public interface Folder
	{
		string GetDetailsOf(object vItem, int iColumn);
	}
}
