/*
 * Tests for the directory analyzer's icon cache keys, child size totals, pie chart drawing and
 * size formatting, each built on its own temporary folder. The assembly attribute makes the tests
 * run one at a time.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DirectoryAnalyzer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DirectoryAnalyzerTests
{
    /// <summary>
    /// Each file gets as many zero bytes as its relative path has characters, so sizes are known in
    /// advance: "sub/deep/three" is 14 bytes.
    /// </summary>
    static string NewFolder(params string[] files)
    {
        string dir = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        foreach (string file in files) {
            // This makes the parent folders of nested paths such as "sub/deep/three" before the
            // file is written.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, file)));
            File.WriteAllBytes(Path.Combine(dir, file), new byte[file.Length]);
        }
        return dir;
    }

    [Fact]
    public void IconsAreCachedByExtensionOrByFullPath()
    {
        string dir = NewFolder("A.TXT", "b.txt", "prog.exe", "README");
        ImageList imageList = new ImageList();
        ImageListManager manager = new ImageListManager(imageList);

        // Keys for files with an extension are that extension in lower case, so "A.TXT" and
        // "b.txt" share one key.
        Assert.Equal(".txt", manager.GetKey(Path.Combine(dir, "A.TXT")));
        Assert.Equal(".txt", manager.GetKey(Path.Combine(dir, "b.txt")));
        // The folder itself, the .exe file and the file without an extension are each keyed by
        // their full path.
        foreach (string path in new[] { dir, Path.Combine(dir, "prog.exe"), Path.Combine(dir, "README") })
            Assert.Equal(path, manager.GetKey(path));
        // There are four images: one shared by both .txt files and one for each of the three
        // full-path keys.
        Assert.Equal(4, imageList.Images.Count);
        Assert.Equal(new Size(16, 16), manager.GetImage(Path.Combine(dir, "b.txt")).Size);
        // GetImage for a key already cached adds no image, so the count stays at four.
        Assert.Equal(4, imageList.Images.Count);
    }

    [Fact]
    public void StartGivesEachChildWithFolderSizesSummed()
    {
        // The sizes are "one" 3 bytes, "sub/two" 7 and "sub/deep/three" 14; only "one" and "sub"
        // are direct children.
        string dir = NewFolder("one", "sub/two", "sub/deep/three");
        List<SizeAndPath> items = Program.GetItems(dir);

        Assert.Equal(2, items.Count);
        // The folder's size is every file beneath it summed, nested ones too: 7 + 14 = 21.
        Assert.Contains(new SizeAndPath(7 + 14, Path.Combine(dir, "sub"), true), items);
        Assert.Contains(new SizeAndPath(3, Path.Combine(dir, "one"), false), items);
    }

    static PieChart NewChart()
    {
        PieChart chart = new PieChart();
        chart.Size = new Size(600, 400);
        chart.SetImageList(new ImageListManager(new ImageList()));
        return chart;
    }

    /// <summary>
    /// This collects label texts depth-first in control order; the check below relies on a value
    /// label coming straight after its name label.
    /// </summary>
    static List<string> Texts(Control control)
    {
        List<string> texts = new List<string>();
        foreach (Control child in control.Controls) {
            if (child is Label)
                texts.Add(child.Text);
            texts.AddRange(Texts(child));
        }
        return texts;
    }

    [Fact]
    public void DrawSortsBySizeAndSumsTheRestIntoOthers()
    {
        string dir = NewFolder();
        List<SizeAndPath> items = new List<SizeAndPath>();
        // The ten sizes are given unsorted, so the test can check that Draw orders them.
        foreach (int size in new[] { 3000, 1024, 9000, 512, 7000, 5000, 10000, 8000, 4000, 6000 }) {
            string path = Path.Combine(dir, size + ".txt");
            File.WriteAllText(path, "");
            items.Add(new SizeAndPath(size, path, false));
        }

        PieChart chart = NewChart();
        List<float> angles = chart.Draw(items, dir);

        // Draw sorts the caller's list in place, largest first, and the slice angles come back in
        // that descending order.
        Assert.Equal(10000, items[0].Size);
        for (int i = 1; i < angles.Count; i++)
            Assert.True(angles[i - 1] >= angles[i]);
        float sum = 0;
        angles.ForEach(delegate(float angle) { sum += angle; });
        // The angles must cover the full circle to within two decimal places.
        Assert.Equal(360, sum, 2);
        List<string> texts = Texts(chart);
        // The two smallest items, 1024 and 512 bytes, are summed into Others: 1536 bytes is "1.5
        // KB", and dividing their angles by 3.6 turns degrees into a percentage.
        Assert.Equal("1.5 KB  (" + System.Math.Round((angles[8] + angles[9]) / 3.6, 1) + "%)", texts[texts.IndexOf("Others") + 1]);
    }

    [Fact]
    public void DrawWithoutItemsSaysEmpty()
    {
        string dir = NewFolder();
        PieChart chart = NewChart();
        Assert.Empty(chart.Draw(new List<SizeAndPath>(), dir));
        // With no items, Draw returns no angles and shows a single "<folder> : Empty" label.
        Assert.Contains(dir + " : Empty", Texts(chart));
    }

    [Fact]
    public void SizesAreWrittenInTheLargestUnitReached()
    {
        // Each size is divided down to the largest unit it reaches, and whole results are written
        // without decimals: 1536 / 1024 gives "1.5 KB", and 2147483648 / 1024³ gives "2 GB".
        Assert.Equal("1023 bytes", PieChart.FormatSizeString(1023));
        Assert.Equal("1.5 KB", PieChart.FormatSizeString(1536));
        Assert.Equal("1 MB", PieChart.FormatSizeString(1048576));
        Assert.Equal("2 GB", PieChart.FormatSizeString(2147483648));
    }
}
