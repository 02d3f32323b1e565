/*
 * Reads the first argument as a job name and runs find, google, desktop or columns, answering on
 * standard output and through the exit code. The code is 1 when a search fails, 2 for unrecognised
 * arguments, and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Shell32;

namespace QTToolBar2NameSpace
{
	/// <summary>
	/// Starts one of the toolbar's jobs from the command line, the way the toolbar calls it.
	/// </summary>
	internal static class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			// Only the folder's own files are searched, because GetFiles is called without a
			// search option; args[2] is the search text and args[3] the encoding list.
			if (args.Length == 4 && args[0] == "find") {
				using (FullTextRetrieval ftr = new FullTextRetrieval(args[2], args[3], new List<FileInfo>(new DirectoryInfo(args[1]).GetFiles()))) {
					// ShowDialog runs the search modally, so Failed, errorcode and ResultNames are
					// read only after the dialog has closed.
					ftr.ShowDialog();
					if (ftr.Failed) {
						Console.WriteLine("error " + ftr.errorcode);
						return 1;
					}
					foreach (string name in ftr.ResultNames)
						Console.WriteLine(name);
				}
			}
			else if (args.Length == 2 && args[0] == "google")
				QTUtility.Google(args[1]);
			else if (args.Length == 2 && args[0] == "desktop")
				QTUtility.DesktopSearch(args[1]);
			else if (args.Length == 2 && args[0] == "columns") {
				// This fills PrefixIndex in step with resProperties, so each line pairs a property
				// name with its column index (255 when the view lacks it, as the tests show).
				QTUtility.QueryPropertiesList_All(new ShellFolderView(args[1]));
				for (int i = 0; i < QTUtility.resProperties.Length; i++)
					Console.WriteLine(QTUtility.resProperties[i] + "\t" + QTUtility.PrefixIndex[i]);
			}
			else {
				Console.WriteLine("usage: find <folder> <text> <encodings> | google <text> | desktop <text> | columns <folder>");
				return 2;
			}
			return 0;
		}
	}
}
