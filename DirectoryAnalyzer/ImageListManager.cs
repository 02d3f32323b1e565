/*
 * Supplies icons for file-system paths from a shared ImageList. Each icon is fetched once through
 * PInvoke.GetItemIcon and cached under a key, and GetKey reports which key a path maps to.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace DirectoryAnalyzer {
    class ImageListManager {
        ImageList imageList;

        public ImageListManager(ImageList imageList) {
            this.imageList = imageList;
        }

        public Image GetImage(string path) {
            string key;
            return GetImage(path, out key);
        }

        /// <summary>
        /// Paths with no extension and .exe/.lnk/.ico/.url files get one entry per full path. Any
        /// other file shares one entry per lowercase extension, so "a.TXT" and "b.txt" both use
        /// ".txt" with the icon from whichever path came first.
        /// </summary>
        Image GetImage(string path, out string key) {
            string ext = Path.GetExtension(path).ToLower();
            if (ext == null || ext.Length == 0 || ExtHasIcon(ext)) {
                if (!imageList.Images.ContainsKey(path))
                    imageList.Images.Add(path, PInvoke.GetItemIcon(path));
                key = path;
                return imageList.Images[path];
            } else {
                if (!imageList.Images.ContainsKey(ext))
                    imageList.Images.Add(ext, PInvoke.GetItemIcon(path));
                key = ext;
                return imageList.Images[ext];
            }
        }

        public string GetKey(string path) {
            string key;
            GetImage(path, out key).Dispose();
            return key;
        }

        static bool ExtHasIcon(string ext) {
            return ext == ".exe" || ext == ".lnk" || ext == ".ico" || ext == ".url";
        }
    }
}
