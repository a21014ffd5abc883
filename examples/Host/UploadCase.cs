using System;
using System.Collections;
using System.Net;
using Aras.Utils;

namespace Host
{
    static partial class Program
    {
        /// <summary>`upload url file...`: uploads the files as multipart form data (fields file1, file2, ...) and
        /// prints the reply; `upload -raw url file` sends one file raw as the POST body. Then prints each file's
        /// size and MD5.</summary>
        static void Upload(string[] args)
        {
            bool raw = args[0] == "-raw";
            int first = raw ? 2 : 1;
            FileUpload upload = new FileUpload(new Uri(args[first - 1]));
            Hashtable files = new Hashtable();
            for (int i = first; i < args.Length; i++)
                files["file" + (i - first + 1)] = args[i];
            if (raw)
                upload.UploadFile(args[first], null, (ICredentials)null);
            else
                Print("reply", upload.UploadFiles(files, null));
            for (int i = first; i < args.Length; i++)
                Print("file", args[i], EasyFileInfo.GetFileSize(args[i]), EasyFileInfo.GetFileChecksum(args[i]));
        }
    }
}
