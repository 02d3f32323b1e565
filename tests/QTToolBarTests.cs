/*
 * Tests for the full-text search syntax, encodings and failure codes, the lookup of column indexes
 * in a folder view, reading settings from the registry, and the desktop job run as a child
 * process. All of them share one temporary folder that the static constructor fills once. Registry
 * work runs in fresh AppDomains so QTUtility's static state and Mono's registry start over each
 * time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.Win32;
using QTToolBar2NameSpace;
using Shell32;
using Xunit;

public class QTToolBarTests
{
    /// <summary>
    /// One uniquely named folder per test run, shared by every test in the class.
    /// </summary>
    static readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    // Long enough to read that Abort comes before the search ends.
    static readonly string LongFolder = Path.Combine(Folder, "long");

    static QTToolBarTests()
    {
        Directory.CreateDirectory(LongFolder);
        // This writes 200000 lines of "no match", about 1.8 MB, so the search is still running
        // when Cancel is clicked.
        File.WriteAllText(Path.Combine(LongFolder, "long.txt"), new StringBuilder().Insert(0, "no match\n", 200000).ToString());
        File.WriteAllText(Path.Combine(Folder, "a.txt"), "first\nHello World\n");
        File.WriteAllText(Path.Combine(Folder, "b.txt"), "hello 42\n");
        // The file is UTF-16 little-endian with no byte order mark, so it matches only when a
        // UTF-16 encoding is listed.
        File.WriteAllText(Path.Combine(Folder, "wide.txt"), "wide text\n", new UnicodeEncoding(false, false));
    }

    static FullTextRetrieval Find(string search, string encodings, bool abort)
    {
        // A search that is to be aborted runs only over the long folder, and any other search runs
        // only over the small files.
        FullTextRetrieval ftr = new FullTextRetrieval(search, encodings, new List<FileInfo>(new DirectoryInfo(abort ? LongFolder : Folder).GetFiles()));
        if (abort)
            ftr.Shown += delegate { ftr.CancelButton.PerformClick(); };
        ftr.ShowDialog();
        return ftr;
    }

    /// <summary>
    /// Plain text matches regardless of case, quotes keep a phrase with its space, and /.../ is a
    /// regular expression that is case-sensitive unless /i follows. "#utf-16" adds UTF-16 to the
    /// encodings, while a list naming an unknown encoding finds nothing but does not fail.
    /// </summary>
    [Theory]
    [InlineData("HELLO", "utf8", "a.txt b.txt")]
    [InlineData("\"hello w\"", "utf8", "a.txt")]
    [InlineData("/[0-9]+/", "utf8", "b.txt")]
    [InlineData("/Hello/", "utf8", "a.txt")]
    [InlineData("/hello/i", "utf8", "a.txt b.txt")]
    [InlineData("wide", "utf8", "")]
    [InlineData("wide", "utf8, #utf-16", "wide.txt")]
    [InlineData("wide", "#utf-16,unknown", "")]
    public void FindListsTheFilesWithAMatchingLine(string search, string encodings, string expected)
    {
        FullTextRetrieval ftr = Find(search, encodings, false);
        Assert.False(ftr.Failed);
        // The names are sorted so the comparison does not depend on the order in which files were
        // searched.
        ftr.ResultNames.Sort();
        Assert.Equal(expected, string.Join(" ", ftr.ResultNames));
    }

    /// <summary>
    /// An invalid expression such as "/[/" gives error code 5 and an aborted search gives 1; both
    /// leave the result list empty.
    /// </summary>
    [Theory]
    [InlineData("/[/", false, 5)]
    [InlineData("hello", true, 1)]
    public void FindFailsOnABadPatternOrAbort(string search, bool abort, int errorcode)
    {
        FullTextRetrieval ftr = Find(search, "utf8", abort);
        Assert.True(ftr.Failed);
        Assert.Equal(errorcode, ftr.errorcode);
        Assert.Empty(ftr.ResultNames);
    }

    [Fact]
    public void ColumnsAreLookedUpInTheFolderView()
    {
        // resProperties is static and shared, so it is saved and restored to keep other tests
        // unaffected.
        string[] english = QTUtility.resProperties;
        try {
            QTUtility.resProperties = new string[] { "Date Modified", "Owner" };
            QTUtility.QueryPropertiesList_All(new ShellFolderView(Folder));
            // "Date Modified" sits at column 3 of the folder view; "Owner" is never found there
            // and gets 255.
            Assert.Equal(new int[] { 3, 255 }, QTUtility.PrefixIndex);
        }
        finally {
            QTUtility.resProperties = english;
        }
    }

    /// <summary>
    /// The stubs folder is reached four levels up from the test binaries and is registered below as
    /// the install directory.
    /// </summary>
    static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));

    // Runs callback in a new AppDomain, where Mono's registry and QTUtility's static constructor
    // start afresh, with HKLM kept in machineStore.
    static string InNewDomain(string machineStore, CrossAppDomainDelegate callback)
    {
        // The variable is set before the domain is created so the new domain's registry keeps HKLM
        // in machineStore, and it is cleared only after unloading.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", machineStore);
        AppDomain domain = AppDomain.CreateDomain("registry", null, AppDomain.CurrentDomain.SetupInformation);
        try {
            domain.DoCallBack(callback);
            // The callback runs in the other domain, so its answer comes back as domain data under
            // "result".
            return (string)domain.GetData("result");
        }
        finally {
            AppDomain.Unload(domain);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", null);
        }
    }

    static void ReadSettings()
    {
        // The fresh domain lets QTUtility's static constructor read these values, which are
        // written before QTUtility is first touched.
        RegistryKey reg = Registry.CurrentUser.CreateSubKey(@"Software\Zenrabex\QTToolBar2");
        try {
            reg.SetValue("ShowDialogs", "False");
            reg.SetValue("EnableSound", "true");
            reg.SetValue("UserAppArg", new byte[] { 7, 8 });
            reg.SetValue("MaxHistorySize", "many");
            reg.SetValue("Config", new byte[] { 0, 6, 0, 0 });
            reg.CreateSubKey("Recent").SetValue("0", "C:\\one");
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\MSN Apps\DS");
            Registry.CurrentUser.CreateSubKey(@"Software\Google\Google Desktop\API");
            // In the expected output, lowercase "true" reads as False and "many" falls back to 10.
            // The Config byte 6 gives True for masks 2 and 6 but False for 7, which fits a check
            // that every mask bit is set.
            AppDomain.CurrentDomain.SetData("result", string.Join(" ", QTUtility.EnableAutoComplete, QTUtility.ShowDialogs,
                QTUtility.EnableSound, string.Join(",", QTUtility.UserAppArgument), QTUtility.MaxHistorySize,
                QTUtility.CheckConfig(1, 2), QTUtility.CheckConfig(1, 6), QTUtility.CheckConfig(1, 7), QTUtility.CheckConfig(0, 1),
                string.Join(",", QTUtility.ACSource), QTUtility.DesktopSearchInstalled));
        }
        finally {
            // Only the user keys are deleted here; the machine key stays in the domain's own
            // store.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Zenrabex\QTToolBar2");
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Google\Google Desktop");
        }
    }

    [Fact]
    public void SettingsAreReadFromTheRegistry()
    {
        string machineStore = Path.Combine(Folder, "settings");
        Assert.Equal("True False False 7,8 10 True True False False C:\\one 1", InNewDomain(machineStore, ReadSettings));
    }

    static void RegisterDesktopSearch()
    {
        RegistryKey reg = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\MSN Apps\DS");
        // The install directory is written into the machine store through a fresh domain so the
        // child process below can read it there.
        reg.SetValue("InstallDir", Stubs);
        reg.Close();
    }

    [Fact]
    public void DesktopSearchStartsWindowsSearchWithTheText()
    {
        string machineStore = Path.Combine(Folder, "desktop");
        InNewDomain(machineStore, RegisterDesktopSearch);
        // The built program runs as a separate mono process with the same machine store and HOME
        // set to the temporary folder, and its output and exit code are checked.
        ProcessStartInfo psi = new ProcessStartInfo("mono", "QTToolBar2NameSpace.exe desktop \"hello world\"");
        psi.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
        psi.UseShellExecute = false;
        psi.RedirectStandardOutput = true;
        psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = machineStore;
        psi.EnvironmentVariables["HOME"] = Folder;
        using (Process process = Process.Start(psi)) {
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            // The whole text arrives as a single argument after "/url search:", followed by one
            // newline.
            Assert.Equal("/url search:hello world\n", output);
        }
    }
}
