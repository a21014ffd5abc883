// Stand-in for the PLM server's version-file actions (the server is not rebuilt): "StoreVersionFile" keeps the
// update info it is sent and records Update/LatestUpdateTime as now (UTC); "LoadVersionFile" answers what it keeps.
// Update/Interval (hours) is the server's own setting and is read from its state file.
using System;
using System.Globalization;
using System.Xml;
using Aras.IOM;

namespace Stubs.Server
{
    public partial class InnovatorServer
    {
        void StoreVersionFile(ArasXmlDocument request, ArasXmlDocument response)
        {
            lock (State)
            {
                XmlElement update = VersionFile();
                XmlNode old = update.SelectSingleNode("UpdateInfo");
                if (old != null)
                    update.RemoveChild(old);
                update.AppendChild(State.ImportNode(request.DocumentElement, true));
                XmlElement time = update["LatestUpdateTime"] ?? (XmlElement)update.AppendChild(State.CreateElement("LatestUpdateTime"));
                time.InnerText = DateTime.UtcNow.ToString("s", CultureInfo.InvariantCulture);
                Save();
                response.LoadXml(Envelope("<Result/>"));
            }
        }

        void LoadVersionFile(ArasXmlDocument request, ArasXmlDocument response)
        {
            lock (State)
                response.LoadXml(Envelope("<Result>" + VersionFile().OuterXml + "</Result>"));
        }

        XmlElement VersionFile()
        {
            return State.DocumentElement["Update"] ?? (XmlElement)State.DocumentElement.AppendChild(State.CreateElement("Update"));
        }
    }
}
