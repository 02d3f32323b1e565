/*
 * Holds shared settings and resources as static fields, filled once by the static constructor. It
 * loads a Japanese or English resource set, the property name list and an image strip. It then
 * reads per-user registry settings with defaults, loads recent entries as autocomplete sources,
 * and records which desktop search tool, if any, has a registry key. The other members test
 * configuration bits, launch web or desktop searches, and map the resource property names to
 * folder column indexes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Resources;
using Microsoft.Win32;
using System.Web;
using System.Diagnostics;
using Shell32;
using System.Security.Cryptography;

namespace QTToolBar2NameSpace
{
	internal static class QTUtility
	{
		public static bool EnableAutoComplete;
		public static bool ShowDialogs;
		public static bool ShowToolTips;
		public static int MaxHistorySize;
		public static int DesktopSearchInstalled;	// 0=NOT 1=MSDS 2=GDS
		public static byte[] UserAppArgument;
		public static bool EnableKeyShortcut;
		public static bool EnableSound;
		public static int[] ShortcutKeyCodes = new int[10];
		public static byte[] ConfigValues;
		public static bool XP;

		public static List<string> AllProperties;
		public static int[] PrefixIndex;
		public static string[] resProperties;
		public static ResourceManager rm;
		public static ImageList.ImageCollection resImages;
		public static List<string> ACSource = new List<string>(20);

		static QTUtility()
		{
			Application.EnableVisualStyles();

			// Only versions with major above 4 and minor above 0 count, so 5.1 gives true while
			// 5.0 and 6.0 give false.
			XP = (Environment.OSVersion.Version.Minor > 0 && Environment.OSVersion.Version.Major > 4);
			Assembly asm = Assembly.GetExecutingAssembly();
			// A culture such as ja-JP has parent "ja" and gets the Japanese set. Every other
			// culture gets English.
			rm = new ResourceManager((System.Globalization.CultureInfo.CurrentCulture.Parent.Name == "ja") ? "QTToolBar2NameSpace.QTResJa" : "QTToolBar2NameSpace.QTResEn", asm);
			resProperties = rm.GetString("cmd_PropertiesString").Split(',');
			ImageList il = new ImageList();
			il.ColorDepth = ColorDepth.Depth32Bit;
			il.Images.AddStrip(Image.FromStream(asm.GetManifestResourceStream("QTToolBar2NameSpace.Resources.imagestrip1.png")));
			resImages = il.Images;
			il.Dispose();

			// CreateSubKey creates the key when it is missing. If it still returns null, all
			// settings below keep their field defaults.
			RegistryKey reg = Registry.CurrentUser.CreateSubKey(@"Software\Zenrabex\QTToolBar2");
			if (reg == null)
				return;
			
			string dw = "True";
			byte[] bc = new byte[3] { 1, 1, 1 };

			// Flags are stored as strings and are true only for exactly "True". A missing value
			// defaults to "True".
			EnableAutoComplete = dw == (string)reg.GetValue("EnableAutoComplete", dw);
			ShowDialogs = dw == (string)reg.GetValue("ShowDialogs", dw);
			ShowToolTips = dw == (string)reg.GetValue("ShowToolTips", dw);
			EnableKeyShortcut = dw == (string)reg.GetValue("EnableKeyShortcut", dw);
			EnableSound = dw == (string)reg.GetValue("EnableSound", dw);
			UserAppArgument = (byte[])reg.GetValue("UserAppArg", bc);
			if (!int.TryParse((string)reg.GetValue("MaxHistorySize", "10"), out MaxHistorySize))
				MaxHistorySize = 10;

			byte[] temp = null;
			// Only a 4-byte binary value is accepted; anything else becomes four zero bytes, so
			// CheckConfig fails for every nonzero mask.
			ConfigValues = (temp = (byte[])reg.GetValue("Config", temp)) != null && temp.Length == 4 ? temp : new byte[4];
			
			RegistryKey reg2 = reg.CreateSubKey("Recent");
			foreach (string name in reg2.GetValueNames())
				ACSource.Add((string)reg2.GetValue(name));
			reg2.Close();

			RegistryKey reg3, reg4;
			// The first key found wins, and the field stays 0 when neither key exists.
			if ((reg3 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\MSN Apps\DS")) != null) {
				DesktopSearchInstalled = 1;
				reg3.Close();
			}
			else if ((reg4 = Registry.CurrentUser.OpenSubKey(@"Software\Google\Google Desktop\API")) != null) {
				DesktopSearchInstalled = 2;
				reg4.Close();
			}
			reg.Close();
		}

		#region Config

		/// <summary>
		/// Every bit of value must be set. With ConfigValues[1] = 0x05, mask 0x04 gives true and
		/// mask 0x06 gives false.
		/// </summary>
		public static bool CheckConfig(int index, byte value)
		{
			return (ConfigValues[index] & value) == value;
		}
		#endregion

		#region Search

		public static void Google(string str)
		{
			Process.Start(rm.GetString("GoogleAddress") + HttpUtility.UrlEncode(str));
		}

		/// <summary>
		/// The install path or search address is read from the registry on every call. Nothing is
		/// launched when the key or value is missing or no tool was detected.
		/// </summary>
		public static void DesktopSearch(string str)
		{
			if (DesktopSearchInstalled == 1) {
				RegistryKey reg;
				if ((reg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\MSN Apps\DS")) != null) {
					try {
						string path;
						if ((path = (string)reg.GetValue("InstallDir")) != null)
							Process.Start(path + "\\WindowsSearch.exe", "/url search:" + str);
					}
					finally {
						reg.Close();
					}
				}
			}
			else if (DesktopSearchInstalled == 2) {
				RegistryKey reg;
				if ((reg = Registry.CurrentUser.OpenSubKey(@"Software\Google\Google Desktop\API")) != null) {
					try {
						string path;
						if ((path = (string)reg.GetValue("search_url")) != null)
							Process.Start(path + HttpUtility.UrlEncode(str));
					}
					finally {
						reg.Close();
					}
				}
			}
		}
		#endregion

		public static void QueryPropertiesList_All(IShellFolderViewDual FileList)
		{
			AllProperties = new List<string>(60);
			PrefixIndex = new int[resProperties.Length];
			int nullcount = 0;
			string str = string.Empty;
			// Column titles are read for up to 100 columns and stored lowercased, empty ones
			// included. The loop stops after five empty titles in a row, so titles "name","size"
			// followed by empties end at index 6 with 7 entries.
			for (int i = 0; i < 100; i++) {
				str = FileList.Folder.GetDetailsOf(null, i).ToLower();
				AllProperties.Add(str);
				if (str.Length == 0) {
					if (++nullcount >= 5)
						break;
				}
				else
					nullcount = 0;
			}
			// nullcount is reused as the found column index. A resource property with no matching
			// column gets 255.
			for (int i = 0; i < resProperties.Length; i++) {
				nullcount = AllProperties.IndexOf(resProperties[i].ToLower());
				if (nullcount != -1)
					PrefixIndex[i] = nullcount;
				else
					PrefixIndex[i] = 255;
			}
		}
	}
}
