/*
 * Draws a pie chart and a legend for a list of sized paths into two bitmaps hosted by picture
 * boxes. Draw is the entry point: it sorts the data largest-first, turns sizes into sweep angles,
 * then renders the legend and the pie. The legend lists the first eight items with icons and
 * groups the rest as "Others". The pie keeps a GraphicsPath for each slice over 1%, and the
 * mouse-move handler hit-tests these paths to show a tooltip. SetImageList must be called before
 * Draw, because both the title icon and the legend icons come from that manager.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace DirectoryAnalyzer {
    sealed class PieChart : UserControl {
        #region member data
        PictureBox pictureBox_Pie;
        PictureBox pictureBox_Legends;
        Label lblTitle, lblIcon;
        Panel panelTitle;
        /// <summary>
        /// Holds 18 slots: a name label at 2i and a size label at 2i+1 for items 0-7, plus the
        /// "Others" pair at 16 and 17.
        /// </summary>
        Label[] arrLegendLabels;

        string strTitle = "title";
        Bitmap bmpPie, bmpLegends;
        Font fntLabel;

        List<SizeAndPath> lstDatasource;
        /// <summary>
        /// Holds the sweep in degrees for each item, in the sorted data order, summing to 360 when
        /// the total size is non-zero.
        /// </summary>
        List<float> lstAngles;
        /// <summary>
        /// Indexed by item position in both the legend and the pie, so item i always gets the same
        /// colour in both.
        /// </summary>
        List<Color> lstColorSet;
        /// <summary>
        /// Holds hit-test outlines only for slices wider than 1%, added in the same order as
        /// lstPiePercentageStrings.
        /// </summary>
        List<GraphicsPath> lstPieGraphicPaths = new List<GraphicsPath>();
        List<string> lstPiePercentageStrings = new List<string>();

        System.ComponentModel.IContainer components;
        ToolTip toolTip_Pie;

        ImageListManager imageListManager;
        /// <summary>
        /// Holds the slice the tooltip currently describes, so moving within one slice does not
        /// reset the tooltip text.
        /// </summary>
        GraphicsPath gpLastPointedPie;

        #endregion  //  #member data

        public PieChart() {
            lstColorSet = new List<Color>(new Color[] {
                Color.Red, Color.Orange, Color.Yellow, Color.GreenYellow, Color.Green, Color.Blue, 
                Color.Purple, Color.HotPink});
            InitializeComponent();
        }

        #region 初始化与释放

        /// <summary>
        /// 初始化
        /// </summary>
        void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.pictureBox_Pie = new PictureBox();
            this.pictureBox_Legends = new PictureBox();
            this.panelTitle = new Panel();
            this.lblTitle = new Label();
            this.lblIcon = new Label();
            this.toolTip_Pie = new ToolTip(this.components);
            this.SuspendLayout();

            this.fntLabel = new Font(this.Font.FontFamily, 8.25f);
            //
            // pictureBox_Pie
            // 
            this.pictureBox_Pie.Dock = DockStyle.Fill;
            this.pictureBox_Pie.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox_Pie.MouseMove += new MouseEventHandler(pictureBox_Pie_MouseMove);
            // 
            // pictureBox_Legends
            // 
            this.pictureBox_Legends.Width = 200;
            this.pictureBox_Legends.Dock = DockStyle.Right;
            //
            // lblIcon
            //
            this.lblIcon.AutoSize = false;
            this.lblIcon.Location = new Point(0, 0);
            this.lblIcon.Size = new Size(18, 18);
            this.lblIcon.ImageAlign = ContentAlignment.TopLeft;
            this.lblIcon.Dock = DockStyle.Left;
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new Font(this.Font.FontFamily, 9);
            this.lblTitle.Location = new Point(36, 8);
            this.lblTitle.Height = 30;
            this.lblTitle.Padding = new Padding(0, 2, 0, 0);
            this.lblTitle.Dock = DockStyle.Fill;
            this.lblTitle.AutoEllipsis = true;
            //
            // panelTitle
            //
            this.panelTitle.Location = new Point(0, 0);
	        this.panelTitle.Height = 30;
            this.panelTitle.Dock = DockStyle.Top;
	        this.panelTitle.Controls.Add(this.lblTitle);
            this.panelTitle.Controls.Add(this.lblIcon);
            //
            // toolTip_Pie
            //
            this.toolTip_Pie.ShowAlways = true;
            this.toolTip_Pie.IsBalloon = true;
            // 
            // PieChart
            // 
            this.Controls.Add(this.pictureBox_Pie);
            this.Controls.Add(this.pictureBox_Legends);
            this.Controls.Add(this.panelTitle);
            this.ResumeLayout();
        }

        /// <summary>
        /// The images are detached from the picture boxes before their bitmaps are disposed, so the
        /// boxes no longer hold the disposed bitmaps.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null))
                components.Dispose();
            pictureBox_Pie.Image = null;
            pictureBox_Legends.Image = null;
            if(bmpPie != null)
                bmpPie.Dispose();
            if(bmpLegends != null)
                bmpLegends.Dispose();
            fntLabel.Dispose();
            if (gpLastPointedPie != null)
                gpLastPointedPie.Dispose();
            foreach(GraphicsPath gpath in lstPieGraphicPaths)
                gpath.Dispose();
            base.Dispose(disposing);
        }
        #endregion  //  #初始化与释放

        #region 绘图
        /// <summary>
        /// Sorts the caller's list in place and returns the computed angles. A failure while
        /// drawing is shown in a message box rather than thrown.
        /// </summary>
        public List<float> Draw(List<SizeAndPath> lstData, string strTitle) {
            this.BringToFront();

            this.lstDatasource = lstData;
            this.strTitle = strTitle;
            lblTitle.Text = strTitle;

            if (this.strTitle.Length > 0)
                lblIcon.Image = imageListManager.GetImage(this.strTitle);

            // Sorts descending by size, so the largest items get legend rows and the first
            // colours, and the smallest fall into "Others".
            lstData.Sort(delegate(SizeAndPath val1, SizeAndPath val2) { return val2.Size.CompareTo(val1.Size); });
            lstAngles = GetAngles(lstData);

            // Doubles the palette until it covers every item, e.g. 20 items grow the palette from
            // 8 to 16 to 32 colours, with the colours repeating.
            while (lstAngles.Count > lstColorSet.Count)
                lstColorSet.AddRange(lstColorSet); // 确保锁定足够的颜色

            try {
                DrawLegends();
                DrawPie();
            } catch (Exception ex) {
                MessageBox.Show(ex.ToString());
            }
            return this.lstAngles;
        }

        /// <summary>
        /// 画图例
        /// </summary>
        void DrawLegends() {
            pictureBox_Legends.Image = null;
            if (bmpLegends != null)
                bmpLegends.Dispose();
            // The bitmap matches the picture box's current size, so the control must be laid out
            // before Draw is called.
            bmpLegends = new Bitmap(pictureBox_Legends.Width, pictureBox_Legends.Height);

            using (Graphics g = Graphics.FromImage(bmpLegends)) {
                SizeAndPath sap;
                double othersSizeSum = 0;
                float othersAngleSum = 0;
                int titleY = 0;
                int fntHeight = fntLabel.Height;
                // 清空控件s
                if (arrLegendLabels != null)
                    foreach (Label lbl in arrLegendLabels)
                        if (lbl != null)
                            lbl.Dispose();
                arrLegendLabels = new Label[18];

                for (int i = 0; i < lstDatasource.Count; ++i) {
                    titleY = 32 * i;
                    sap = lstDatasource[i];

                    // 前8个其余作为others
                    if (i > 7) {
                        // Items from the ninth on get no row of their own; their sizes and angles
                        // are summed for the Others row.
                        othersSizeSum += sap.Size;
                        othersAngleSum += lstAngles[i];
                    } else {
                        arrLegendLabels[i * 2] = new Label();
                        arrLegendLabels[i * 2].Text = Path.GetFileName(sap.Path);
                        arrLegendLabels[i * 2].Location = new Point(45, titleY);
                        arrLegendLabels[i * 2].AutoEllipsis = true;
                        arrLegendLabels[i * 2].Font = fntLabel;
                        arrLegendLabels[i * 2 + 1] = new Label();
                        arrLegendLabels[i * 2 + 1].Text = FormatSizeString(sap.Size) + "  ("
                            + Math.Round(lstAngles[i] / 3.6, 1) + "%)";
                        arrLegendLabels[i * 2 + 1].Location = new Point(45, titleY + 14);
                        arrLegendLabels[i * 2 + 1].ForeColor = SystemColors.GrayText;
                        arrLegendLabels[i * 2 + 1].Font = fntLabel;
                        // Stretches the name label from x 45 to 3 px short of the legend's right
                        // edge.
                        arrLegendLabels[i * 2].Width = pictureBox_Legends.Width - arrLegendLabels[i * 2].Left - 3;
                        arrLegendLabels[i * 2].Height = fntHeight;
                        arrLegendLabels[i * 2 + 1].Height = fntHeight;

                        // Row layout: a 12 px colour square at x 0, a 16 px file icon at x 24, and
                        // the text at x 45.
                        using (SolidBrush sb = new SolidBrush(lstColorSet[i]))
                            g.FillRectangle(sb, 0, titleY + 6, 12, 12); // 色块
                        using (Pen pen = new Pen(Color.Black))
                            g.DrawRectangle(pen, 0, titleY + 6, 12, 12); // 描边
                        using (Image icon = imageListManager.GetImage(sap.Path))
                            g.DrawImage(icon, new Rectangle(24, titleY + 6, 16, 16)); // 文件图标
                    }
                }
                // 第九个标题为others
                if (lstDatasource.Count > 8) {
                    // Others takes the ninth row position, y 256 = 32 × 8, with its size line at
                    // 270.
                    arrLegendLabels[16] = new Label();
                    arrLegendLabels[16].Text = "Others";
                    arrLegendLabels[16].Location = new Point(0, 256);
                    arrLegendLabels[16].ForeColor = Color.DarkBlue;
                    arrLegendLabels[16].Font = fntLabel;
                    arrLegendLabels[16].Height = fntHeight;
                    arrLegendLabels[17] = new Label();
                    arrLegendLabels[17].Text = FormatSizeString(othersSizeSum) + "  ("
                        + Math.Round(othersAngleSum / 3.6, 1) + "%)";
                    arrLegendLabels[17].Location = new Point(0, 270);
                    arrLegendLabels[17].Font = fntLabel;
                    arrLegendLabels[17].Height = fntHeight;
                    arrLegendLabels[17].ForeColor = SystemColors.GrayText;
                }
                pictureBox_Legends.Controls.AddRange(arrLegendLabels);
                pictureBox_Legends.Image = bmpLegends;
            }
        }

        /// <summary>
        /// 画饼图
        /// </summary>
        void DrawPie() {
            // Outlines from the previous Draw are disposed and dropped before new ones are built.
            foreach (GraphicsPath gp in lstPieGraphicPaths)
                if (gp != null)
                    gp.Dispose();
            lstPieGraphicPaths.Clear();
            lstPiePercentageStrings.Clear();
            pictureBox_Pie.Image = null;
            if (bmpPie != null)
                bmpPie.Dispose();
            bmpPie = new Bitmap(pictureBox_Pie.Width, pictureBox_Pie.Height);

            using (Graphics g = Graphics.FromImage(bmpPie)) {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                Rectangle rect = new Rectangle(new Point(0, 0), pictureBox_Pie.Size);
                // Uses a square on the shorter side, shrunk by 10 px, e.g. a 300×200 box gives a
                // 190×190 pie.
                if (rect.Height > rect.Width) // 找出小的方向，设为半径
                    rect.Height = rect.Width; // height <- width
                else
                    rect.Width = rect.Height; // width <- height
                rect.Width -= 10;
                rect.Height -= 10;

                float sumAngle = 0;
                for (int i = 0; i < lstDatasource.Count; ++i) {// 要画饼图
                    // Slices of 0.36° (0.1%) or less are not drawn and do not advance sumAngle.
                    // Their share is left for the remainder wedge below.
                    if (lstAngles[i] > 0.36) { // > 0.1%
                        using (SolidBrush sb = new SolidBrush(lstColorSet[i])) {
                            // Starting at sumAngle - 90 puts the first slice at 12 o'clock, and
                            // the slices run clockwise.
                            g.FillPie(sb, rect, sumAngle - 90, lstAngles[i]); // 起始边为Y负半轴（-90度）

                            // Only slices over 3.6° (1%) get an outline and percentage string, so
                            // thin slices never show a tooltip.
                            if (lstAngles[i] > 3.6) { // 饼图 > 1%
                                GraphicsPath gp = new GraphicsPath();
                                gp.AddPie(rect, sumAngle - 90, lstAngles[i]);
                                lstPieGraphicPaths.Add(gp);
                                lstPiePercentageStrings.Add(Math.Round(lstAngles[i] / 3.6, 1).ToString());
                            }

                            sumAngle += lstAngles[i];
                        }
                    }
                }
                //  Others饼图
                if (sumAngle < 360) {
                    using (SolidBrush sb = new SolidBrush(Color.BurlyWood))
                        g.FillPie(sb, rect, sumAngle - 90, 360 - sumAngle); // 起始边为Y负半轴（-90度）
                }
                // 没有文件的情况
                if (lstDatasource.Count == 0 || sumAngle == 0) {
                    using (SolidBrush sb = new SolidBrush(SystemColors.ControlDark))
                        g.FillPie(sb, rect, 0, 360);
                    lblTitle.Text += " : Empty";
                }
                // 画边线
                using (Pen pen = new Pen(Color.Black, 1)) {
                    using (GraphicsPath gPath = new GraphicsPath()) {
                        gPath.AddEllipse(Rectangle.Inflate(rect, -3, -3));
                        // Excluding an ellipse inset 3 px leaves only a thin rim visible. The ten
                        // 36° pie outlines then show as the circle edge plus short radial ticks at
                        // every 10%.
                        g.SetClip(gPath, CombineMode.Exclude);
                        for (int degree = -90; degree < 270; degree += 36)
                            g.DrawPie(pen, rect, degree, 36);
                    }
                }
            }
            pictureBox_Pie.Image = bmpPie;
        }
        #endregion  // #绘图

        public void SetImageList(ImageListManager imageListManager) {
            this.imageListManager = imageListManager;
        }

        #region static helpers

        /// <summary>
        /// Thresholds are checked in rising order and the last match wins, e.g. 500 gives "500
        /// bytes", 1536 gives "1.5 KB", and 3 × 1024³ gives "3 GB".
        /// </summary>
        public static string FormatSizeString(double size) {
            string strSize = size + " bytes";
            if (size >= 1024) {
                strSize = Math.Round(size / 1024, 1) + " KB";
            }
            if (size >= 1024 * 1024) {
                strSize = Math.Round(size / (1024 * 1024), 1) + " MB";
            }
            if (size >= 1024 * 1024 * 1024) {
                strSize = Math.Round(size / (1024 * 1024 * 1024), 1) + " GB";
            }
            return strSize;
        }

        /// <summary>
        /// Gives each item its share of 360°, e.g. sizes 3 and 1 give 270 and 90. A zero total
        /// yields one 0 per item, so the angle list always has one entry per data item.
        /// </summary>
        static List<float> GetAngles(List<SizeAndPath> lstDatasource) {
            double sum = 0;
            List<float> lstAngles = new List<float>();

            for (int i = 0; i < lstDatasource.Count; ++i)
                sum += lstDatasource[i].Size; // 加总计算面积            
            if (sum != 0) {
                lstDatasource.ForEach(delegate(SizeAndPath val) {
                    lstAngles.Add((float)(val.Size / sum) * 360); // 计算每个面积的夹角
                });
            } else {
                foreach (SizeAndPath sap in lstDatasource)
                    lstAngles.Add(0.0f); // 全部为0
            }
            return lstAngles;
        }

        #endregion  //  #static helpers

        void pictureBox_Pie_MouseMove(object sender, MouseEventArgs e) {
            if (lstDatasource == null)
                return;

            // Takes the position from Cursor.Position mapped to the picture box, not from the
            // event arguments.
            Point point = pictureBox_Pie.PointToClient(Cursor.Position);
            for (int i = 0; i < lstPieGraphicPaths.Count; ++i) {
                // The first outline containing the point wins. Staying on the same slice returns
                // without touching the tooltip.
                if (lstPieGraphicPaths[i].IsVisible(point)) {
                    if (lstPieGraphicPaths[i] != gpLastPointedPie) {
                        if (toolTip_Pie.Active)
                            toolTip_Pie.Active = false;
                        toolTip_Pie.SetToolTip(pictureBox_Pie, "" + Path.GetFileName(lstDatasource[i].Path)
                            + "\n" + FormatSizeString(lstDatasource[i].Size)
                            + "  (" + lstPiePercentageStrings[i] + "%)");
                        toolTip_Pie.Active = true;
                        gpLastPointedPie = lstPieGraphicPaths[i];
                    }
                    return;
                }
            }
            // The cursor is over no tracked slice, so the tooltip is cleared and the next slice
            // entered sets it fresh.
            gpLastPointedPie = null;
            toolTip_Pie.RemoveAll();
        }
    }
}
