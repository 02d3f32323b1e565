/*
 * Shows a small progress dialog while a background worker scans the given files for a search text
 * or regular expression and collects the names of files that contain a match. Showing the form
 * starts the worker, whose work method calls Find. Find reports each file to ProgressChanged so
 * the bar and file label update, and RunWorkerCompleted stores the outcome in ResultNames and
 * closes the form. The caller reads ResultNames, Failed and errorcode after the form has closed.
 * The errorcode is 5 for a bad pattern and 1 for a read error or cancellation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;

namespace QTToolBar2NameSpace
{
	internal sealed class FullTextRetrieval : Form
	{
		public bool Failed;
		public int errorcode;
		public List<string> ResultNames;
		private string search;
		private string[] encodings;
		private List<FileInfo> targetsFIS;
		private bool RE;
		private Regex reSearch;

		public FullTextRetrieval(string _search, string _encodings, List<FileInfo> _targetsFIS)
		{
			search = _search;
			encodings = _encodings.Split(',');
			targetsFIS = _targetsFIS;
			InitializeComponent();
			// The bar counts files, so each progress report advances it by one, up to the number
			// of targets.
			progressBar1.Maximum = targetsFIS.Count;
			labelSearch.Text = search;
		}

		#region Main

		private List<string> Find()
		{
			List<string> results = new List<string>();
			// Regular Expression
			if (search.StartsWith("/") && ((search.EndsWith("/") && search.Length > 2) || (search.EndsWith("/i") && search.Length > 3)))
			{
				RE = true;
				try {
					if (search.EndsWith("/i"))
						reSearch = new Regex(search.Substring(1, search.Length - 3), RegexOptions.IgnoreCase);
					else
						reSearch = new Regex(search.Substring(1, search.Length - 2));
				}
				catch (ArgumentException) {
					Failed = true;
					errorcode = 5;
					return results;
				}
			}
			// Simple search
			else
			{
				// Both the text and each line read are lowercased, so plain search ignores case.
				// Surrounding quotes are stripped, so "\"a b\"" searches for a b.
				search = search.ToLower();
				if (search.StartsWith("\"") && search.EndsWith("\"") && search.Length > 2)
					search = search.Substring(1, search.Length - 2);
			}
			
			List<Encoding> encodingsList = ParseEncodings();
			StreamReader sr;
			string temp;
			bool match;
			try {
				foreach (FileInfo fi in targetsFIS)
				{
					// Cancellation is checked only between files, so a file being read is finished
					// first. The empty list returned here is discarded once DoWork marks the run
					// cancelled.
					if (backgroundWorker1.CancellationPending)
						return new List<string>();
					backgroundWorker1.ReportProgress(0, fi.Name);
					match = false;
					// The file is reopened once per encoding in list order. The first encoding
					// that yields a matching line stops the loop, so a file name is added at most
					// once.
					foreach (Encoding e in encodingsList)
					{
						using (sr = new StreamReader(fi.FullName, e))
						{
							while ((temp = sr.ReadLine()) != null)
							{
								if ((!RE && temp.ToLower().Contains(search)) || (RE && reSearch.IsMatch(temp))) {
									results.Add(fi.Name);
									match = true;
									break;
								}
							}
						}
						if (match)
							break;
					}
				}
			}
			catch (Exception e) {
				MessageBox.Show(e.Message);
				Failed = true;
				errorcode = 1;
				return new List<string>();
			}
			return results;
		}

		/// <summary>
		/// Maps the comma-separated encoding names to encodings by exact, case-sensitive comparison
		/// after trimming. "#name" asks the framework for that encoding by name. Any unknown entry,
		/// including an empty one from an empty input, or any failed "#" lookup discards all
		/// earlier entries and returns only shift-jis.
		/// </summary>
		private List<Encoding> ParseEncodings()
		{
			List<Encoding> elist = new List<Encoding>();
			Encoding shiftjis = Encoding.GetEncoding(932);
			for (int i = 0; i < encodings.Length; i++) {
				encodings[i] = encodings[i].Trim();
				if (encodings[i] == "shift-jis" || encodings[i] == "sjis" || encodings[i] == "shift_jis")
					elist.Add(shiftjis);
				else if (encodings[i] == "utf8" || encodings[i] == "utf-8")
					elist.Add(Encoding.UTF8);
				else if (encodings[i] == "euc" || encodings[i] == "euc-jp")
					elist.Add(Encoding.GetEncoding(20932));
				else if (encodings[i] == "jis")
					elist.Add(Encoding.GetEncoding(50220));
				else if (encodings[i] == "jis1")
					elist.Add(Encoding.GetEncoding(50221));
				else if (encodings[i].StartsWith("#") && encodings[i].Length > 1) {
					try {
						elist.Add(Encoding.GetEncoding(encodings[i].Substring(1)));
					}
					catch {
						MessageBox.Show("Invalid endodings.\r\nSo we use default(shift_jis).", "Invalid encoding", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						elist.Clear();
						elist.Add(shiftjis);
						return elist;
					}
				}
				else {
					elist.Clear();
					elist.Add(shiftjis);
					return elist;
				}
			}
			return elist;
		}
		#endregion

		#region EventHandler

		private void FullTextRetrieval_Shown(object sender, EventArgs e)
		{
			backgroundWorker1.RunWorkerAsync();
		}
		
		private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e) {
			BackgroundWorker worker = sender as BackgroundWorker;
			e.Result = Find();
			// Find returns normally on cancel, so setting Cancel here is what makes
			// RunWorkerCompleted see Cancelled and skip reading Result.
			if (worker.CancellationPending) e.Cancel = true;
		}

		private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Cancelled || e.Error != null) {
				ResultNames = new List<string>();
				Failed = true;
				errorcode = 1;
			}
			else
				ResultNames = (List<string>)e.Result;
			Close();
		}

		private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			progressBar1.Increment(1);
			// The user state is the file name passed by Find. Refresh repaints the label at once.
			labelName.Text = (string)e.UserState;
			labelName.Refresh();
		}

		private void buttonAbort_Click(object sender, EventArgs e)
		{
			// This only raises CancellationPending. The form closes later, from
			// RunWorkerCompleted.
			backgroundWorker1.CancelAsync();
		}
		
		#region Designer
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Label labelSearch;
		private System.Windows.Forms.Label labelName;
		private System.ComponentModel.BackgroundWorker backgroundWorker1;
		private System.Windows.Forms.Button buttonAbort;

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.labelSearch = new System.Windows.Forms.Label();
			this.labelName = new System.Windows.Forms.Label();
			this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
			this.buttonAbort = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(13, 64);
			this.progressBar1.Size = new System.Drawing.Size(292, 25);
			this.progressBar1.Step = 1;
			// 
			// labelSearch
			// 
			this.labelSearch.AutoEllipsis = true;
			this.labelSearch.Location = new System.Drawing.Point(10, 10);
			this.labelSearch.Size = new System.Drawing.Size(295, 15);
			this.labelSearch.Text = "Search:";
			// 
			// labelName
			// 
			this.labelName.AutoEllipsis = true;
			this.labelName.Location = new System.Drawing.Point(10, 35);
			this.labelName.Size = new System.Drawing.Size(295, 15);
			this.labelName.Text = "File:";
			// 
			// backgroundWorker1
			// 
			this.backgroundWorker1.WorkerReportsProgress = true;
			this.backgroundWorker1.WorkerSupportsCancellation = true;
			this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
			this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
			this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
			// 
			// buttonAbort
			// 
			this.buttonAbort.Location = new System.Drawing.Point(240, 96);
			this.buttonAbort.Size = new System.Drawing.Size(64, 25);
			this.buttonAbort.Text = "Abort";
			this.buttonAbort.UseVisualStyleBackColor = true;
			this.buttonAbort.Click += new System.EventHandler(this.buttonAbort_Click);
			// 
			// FullTextRetrieval
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonAbort;
			// Abort only asks the search to stop; the form closes itself once the search has ended.
			this.buttonAbort.DialogResult = System.Windows.Forms.DialogResult.None;
			this.ClientSize = new System.Drawing.Size(316, 133);
			this.ControlBox = false;
			this.Controls.Add(this.buttonAbort);
			this.Controls.Add(this.labelName);
			this.Controls.Add(this.labelSearch);
			this.Controls.Add(this.progressBar1);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "FullTextRetrieval";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Full text retrieval";
			this.Shown += new System.EventHandler(this.FullTextRetrieval_Shown);
			this.ResumeLayout(false);
		}
		#endregion
		#endregion
		#endregion
	}
}
