using System;
using System.Xml;
using Aras.Client.Controls;
using MSXML2;
using Stubs.Server;

namespace Host
{
    static partial class Program
    {
        /// <summary>
        /// wsceditor server.aml formitem.xml [new|load|form] [type to add] [custom action]: hands the server
        /// stand-in and the form item to the editor as the page does, answers OnAdd with AddType and
        /// OnFindCustomAction with SetCustomAction (names from the command line) and prints the form item's
        /// XML when the window closes.
        /// </summary>
        static void wsceditor(string[] args)
        {
            InnovatorServer server = new InnovatorServer(args[0]);
            InnovatorUser.Current = new InnovatorUser { ISConnection = server, UserName = "admin" };
            XmlDocument page = new XmlDocument();
            page.Load(args[1]);
            XmlElement formItem = page.DocumentElement;
            string mode = args.Length > 2 ? args[2] : "form";
            if (mode != "form" && formItem["Relationships"] != null)
                formItem.RemoveChild(formItem["Relationships"]);
            if (mode == "new")
                formItem.SetAttribute("action", "add");
            WscEditor editor = new WscEditor();
            editor.OnAdd += delegate
            {
                Print("OnAdd");
                Answer(delegate { if (args.Length > 3) editor.AddType(args[3]); });
            };
            editor.OnFindCustomAction += delegate
            {
                Print("OnFindCustomAction");
                if (args.Length > 4) editor.SetCustomAction(args[4]);
            };
            Show(editor, delegate
            {
                editor.SetInit(true);
                Answer(delegate { editor.Init(server, new DOMElement(formItem)); });
                editor.SetInit(false);
                Print("Init", mode);
            });
            Print("FormItem", formItem.OuterXml);
        }

        static void Answer(Action call)
        {
            try { call(); }
            catch (Exception e) when (e is ArgumentException || e is InnovatorServerException) { Print("Error", e.Message); }
        }
    }
}
