using System;
using Aras.Utils;

namespace Host
{
    static partial class Program
    {
        /// <summary>`download url file`: downloads the URL to the file and prints its size and MD5.</summary>
        static void Download(string[] args)
        {
            FileDownload.DownloadFile(new Uri(args[0]), args[1], null, null);
            Print("file", args[1], EasyFileInfo.GetFileSize(args[1]), EasyFileInfo.GetFileChecksum(args[1]));
        }
    }
}
