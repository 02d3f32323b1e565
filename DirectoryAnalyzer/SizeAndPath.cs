/*
 * One chart entry: a size in bytes, the item's path, and a folder flag.
 */
namespace DirectoryAnalyzer {
    struct SizeAndPath {
        public double Size;
        public string Path;
        public bool IsFolder;

        public SizeAndPath(double size, string path, bool isFolder) {
            Size = size;
            Path = path;
            IsFolder = isFolder;
        }
    }
}
