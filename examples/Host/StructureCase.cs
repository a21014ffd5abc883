using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Aras.Client.Controls;

namespace Host
{
    static partial class Program
    {
        /// <summary>`structure &lt;file-or-url&gt; [layout]`: StructureContainer (007) loads the structure XML
        /// when it reports StructureOnLoad, opens every item and prints each event with the item's id. A file is
        /// served with its folder from 127.0.0.1 as the page's server would (the control's DocumentBase is
        /// http://127.0.0.1:port/data/, so images "../data/x.png" come from there too). A file of server item XML
        /// (`&lt;Item&gt;`) goes to InitXML instead, and an item's "Loading ..." child is replaced by the
        /// relatedItems of &lt;item id&gt;.xml beside it when the item opens.</summary>
        static void Structure(string[] args)
        {
            string xml = args[0], folder = Path.GetDirectoryName(Path.GetFullPath(xml));
            string content = File.Exists(xml) ? File.ReadAllText(xml) : "";
            StructureContainer structure = new StructureContainer();
            if (!xml.Contains("://"))
            {
                structure = new ServedStructure(new Uri(ServeFolder(folder)));
                xml = Path.GetFileName(xml);
            }
            if (InnovatorUser.Current == null)
                InnovatorUser.Current = new InnovatorUser { UserName = "admin", DatabaseName = "demo" }; // the page's signed-in user
            structure.AllowDrop = true;
            structure.Editable = true;
            structure.StructureOnLoad += delegate { Print("StructureOnLoad"); if (content.TrimStart().StartsWith("<Item")) structure.InitXML(content); else structure.SetXmlDoc(xml); };
            structure.StructureOnClick += delegate(IPointWrapperComIncoming p) { Print("StructureOnClick", p.X + "," + p.Y, Id(structure.GetSelectedItem())); };
            structure.StructureOnDbClick += delegate(IStructureItemComIncoming item) { Print("StructureOnDbClick", Id(item)); };
            structure.StructureOnOpenItem += delegate(IStructureItemComIncoming item)
            {
                Print("StructureOnOpenItem", Id(item), item.IsOpened());
                // server items: the page fills a "Loading ..." item with its children, here <id>.xml beside the file
                string stub = item.GetUserdata("stubID"), children = Path.Combine(folder, item.GetId() + ".xml");
                if (string.IsNullOrEmpty(stub) || !File.Exists(children))
                    return;
                item.SetUserdata("stubID", "");
                item.GetItem(stub).Remove();
                item.AddChildItemsFromXML(File.ReadAllText(children));
            };
            structure.StructureOnMenuShow += delegate(IPointWrapperComIncoming p, IStructureItemComIncoming item) { Print("StructureOnMenuShow", p.X + "," + p.Y, Id(item)); return true; };
            structure.StructureOnMenuClick += delegate(string text, IStructureItemComIncoming item) { Print("StructureOnMenuClick", text, Id(item)); };
            structure.StructureOnNameEdit += delegate(int mode, IStructureItemComIncoming item, object confirmed) { Print("StructureOnNameEdit", mode, Id(item), item.GetLabel(), confirmed); return true; };
            structure.DragEnter += delegate(object sender, DragEventArgs e) { e.Effect = DragDropEffects.Copy; Print("DragEnter", NodeId(e)); };
            structure.DragDrop += delegate(object sender, DragEventArgs e) { Print("DragDrop", NodeId(e)); };
            Show(structure, delegate
            {
                if (args.Length > 1)
                    structure.SetLayout(int.Parse(args[1]));
                if (structure.GetRootItem() != null)
                    structure.GetRootItem().Expand(true);
                Print("GetStructure", structure.GetStructure().Replace("\n", ""));
            });
        }

        static string Id(IStructureItemComIncoming item)
        {
            return item == null ? "-" : item.GetId();
        }

        /// <summary>The page's script reads the DataObjectWrapper's NodeId by name.</summary>
        static object NodeId(DragEventArgs e)
        {
            return e.Data.GetType().GetProperty("NodeId").GetValue(e.Data, null);
        }

        /// <summary>The control as a page gets it: served from DocumentBase.</summary>
        class ServedStructure : StructureContainer
        {
            readonly Uri documentBase;

            internal ServedStructure(Uri documentBase)
            {
                this.documentBase = documentBase;
            }

            public override Uri DocumentBase
            {
                get { return documentBase; }
            }
        }

        /// <summary>Serves the files of a folder as http://127.0.0.1:port/data/name; returns that folder's URL.</summary>
        static string ServeFolder(string folder)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string prefix = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/data/";
            probe.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Thread thread = new Thread(delegate()
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    string file = Path.Combine(folder, Path.GetFileName(context.Request.Url.AbsolutePath));
                    if (File.Exists(file))
                    {
                        byte[] data = File.ReadAllBytes(file);
                        context.Response.ContentLength64 = data.Length;
                        context.Response.OutputStream.Write(data, 0, data.Length);
                    }
                    else
                        context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return prefix;
        }
    }
}
