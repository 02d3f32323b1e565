using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace DirectoryAnalyzer {
    static class Program {
        /// <summary>
        /// Shows the pie chart of the folder named on the command line.
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            string folder = Path.GetFullPath(args[0]);
            Form form = new Form();
            form.Text = "Directory Analyzer";
            PieChart pieChart = new PieChart();
            pieChart.Dock = DockStyle.Fill;
            ImageList imageList = new ImageList();
            imageList.ColorDepth = ColorDepth.Depth32Bit;
            pieChart.SetImageList(new ImageListManager(imageList));
            form.Controls.Add(pieChart);
            // Drawn once shown, when the picture boxes have their size.
            form.Shown += delegate { pieChart.Draw(GetItems(folder), folder); };
            Application.Run(form);
        }

        /// <summary>
        /// One item per direct child: a file with its length, a folder with the length of all files
        /// beneath it.
        /// </summary>
        internal static List<SizeAndPath> GetItems(string folder) {
            List<SizeAndPath> items = new List<SizeAndPath>();
            DirectoryInfo dir = new DirectoryInfo(folder);
            foreach (DirectoryInfo sub in dir.GetDirectories()) {
                double size = 0;
                foreach (FileInfo fi in sub.GetFiles("*", SearchOption.AllDirectories))
                    size += fi.Length;
                items.Add(new SizeAndPath(size, sub.FullName, true));
            }
            foreach (FileInfo fi in dir.GetFiles())
                items.Add(new SizeAndPath(fi.Length, fi.FullName, false));
            return items;
        }
    }
}
