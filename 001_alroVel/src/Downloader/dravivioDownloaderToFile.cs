using System.IO;

namespace alroVel.Downloader
{
    /// <summary>
    /// Downloads into a file. With a known expectedSize an existing shorter file is taken as the
    /// start of the data; with expectedSize 0 (unknown) the file is written anew.
    /// </summary>
    public class dravivioDownloaderToFile : dravivioDownloader
    {
        public dravivioDownloaderToFile(string url, string localPath, long expectedSize)
            : base(url, expectedSize)
        {
            LocalFile = new FileInfo(localPath);
            Start();
        }

        public FileInfo LocalFile { get; }

        protected override long ExistingLength()
        {
            LocalFile.Refresh();
            return LocalFile.Exists && TotalSize > 0 ? LocalFile.Length : 0;
        }

        protected override Stream OpenOutput(bool append)
        {
            if (!LocalFile.Directory.Exists)
                LocalFile.Directory.Create();
            return new FileStream(LocalFile.FullName, append ? FileMode.Append : FileMode.Create, FileAccess.Write);
        }
    }
}
