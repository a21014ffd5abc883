// Stand-in for the server's file vault (part of the PLM server stand-in): answers getFileUrls with the URLs of
// the files the state names, <File id="..." filename="..."/>, a filename being relative to the state file's folder.
using System;
using System.Collections;
using System.IO;
using System.Xml;
using Aras.IOM;

namespace Stubs.Server
{
    public partial class InnovatorServer
    {
        public ArrayList getFileUrls(ArrayList fileIds, UrlType type)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(stateFile));
            ArrayList urls = new ArrayList();
            foreach (object id in fileIds)
            {
                XmlElement file = (XmlElement)State.SelectSingleNode("//File[@id='" + id + "']");
                string name = file == null ? id.ToString() : file.GetAttribute("filename");
                urls.Add(new Uri(Path.Combine(folder, name)).AbsoluteUri);
            }
            return urls;
        }
    }
}
