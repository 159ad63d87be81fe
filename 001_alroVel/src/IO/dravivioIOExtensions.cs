using System.IO;

namespace alroVel.IO
{
    public static class dravivioIOExtensions
    {
        /// <summary>FileInfo of the named file inside the folder (the file need not exist).</summary>
        public static FileInfo CreateFileInfo(this DirectoryInfo dir, string fileName)
        {
            return new FileInfo(Path.Combine(dir.FullName, fileName));
        }
    }
}
