// Stand-in for the folder view that Explorer hands the toolbar: a directory whose details view has
// Explorer's columns for a folder, and "" past the last.
using System.IO;

namespace Shell32
{
	public sealed class ShellFolderView : IShellFolderViewDual, Folder
	{
		static readonly string[] columns = { "Name", "Size", "Type", "Date Modified", "Date Created", "Attributes" };

		public ShellFolderView(string path)
		{
			if (!Directory.Exists(path))
				throw new DirectoryNotFoundException(path);
		}

		public Folder Folder
		{
			get { return this; }
		}

		public string GetDetailsOf(object vItem, int iColumn)
		{
			return iColumn < columns.Length ? columns[iColumn] : "";
		}
	}
}
