/*
 * Drives the StructureContainer control as a hosting page would and checks what it reports back.
 * Show builds the control, optionally serving hostdata over a local HTTP listener started by
 * Serve, and wires each host event to a line in log. Tests then act through Raise, Post, Click,
 * Key and Drag and compare item state and the ordered log. The fields structure, form, server and
 * served are shared: Show must run before Item, Click, Drag or On, and Dispose releases whatever a
 * test created.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Aras.Client.Controls;
using Xunit;

namespace Tests
{
    /// <summary>StructureContainer (007) as the page drives it: hostdata/structure.xml and its images are served from
    /// 127.0.0.1, where the control itself is served from (its DocumentBase); mouse, keys and drags come in
    /// through the control's own handlers, as the window system calls them.</summary>
    public class StructureTests : IDisposable
    {
        /// <summary>
        /// The serialisation GetStructure gives for hostdata/structure.xml once newlines are
        /// removed; S2 compares against it, and every item comes out with enabled="1".
        /// </summary>
        const string Tree = "<structure><item label=\"Car\" enabled=\"1\"><item label=\"Body\" enabled=\"1\"><item label=\"Doors\" enabled=\"1\" />"
            + "<item label=\"Body drawing\" enabled=\"1\" /></item><item label=\"Engine\" enabled=\"1\"><item label=\"Block\" enabled=\"1\" />"
            + "<item label=\"Engine spec\" enabled=\"1\" /></item><item label=\"Wheels\" enabled=\"1\" /></item></structure>";
        /// <summary>
        /// Ordered record of host events ("load", "click id", "open id state" and so on); the
        /// listener thread also appends "credentials path" when a request carries an AUTHUSER
        /// header.
        /// </summary>
        readonly List<string> log = new List<string>();
        /// <summary>
        /// Set by Show; Item, Click, Drag and Dispose read it, so they only work after a Show.
        /// </summary>
        StructureContainer structure;
        Form form;
        HttpListener server;
        /// <summary>
        /// The listener's prefix, ending in "/data/"; tests append file names such as
        /// "structure.xml" to build absolute URLs.
        /// </summary>
        string served;

        public StructureTests()
        {
            // Sets a user only when none is current, so a user already set in the process is kept
            // for every test.
            if (InnovatorUser.Current == null)
                InnovatorUser.Current = new InnovatorUser { UserName = "admin", DatabaseName = "demo" };
        }

        public void Dispose()
        {
            // Each field is checked because a test may skip the server (Show(false)) or fail
            // before Show; the popup menu is closed before the form is disposed.
            if (structure != null)
                structure.structure.popupMenu.Close();
            if (form != null)
                form.Dispose();
            if (server != null)
                server.Close();
        }

        /// <summary>The control as the page gets it: served from DocumentBase.</summary>
        class ServedStructure : StructureContainer
        {
            /// <summary>
            /// Set once in Show to Serve's URL; the override below returns it unchanged.
            /// </summary>
            internal Uri documentBase;

            public override Uri DocumentBase
            {
                get { return documentBase; }
            }
        }

        /// <summary>Shows the control, served from hostdata/ over HTTP when served; xmlDoc is set on StructureOnLoad.</summary>
        StructureContainer Show(bool served, string xmlDoc = null)
        {
            // With served, relative names like "structure.xml" resolve against the listener's
            // /data/ URL; without it, the plain control's own DocumentBase is used.
            structure = served ? new ServedStructure { documentBase = new Uri(Serve()) } : new StructureContainer();
            StructureContainer s = structure;
            // The XML is handed over inside the load event, so "load" is always logged before any
            // item exists; LoadTree relies on this to get a filled tree from Show.
            s.StructureOnLoad += delegate { log.Add("load"); if (xmlDoc != null) s.SetXmlDoc(xmlDoc); };
            // Logs the selection after the click, "-" when the click selected nothing (empty space
            // or an open box).
            s.StructureOnClick += delegate(IPointWrapperComIncoming p) { log.Add("click " + Id(s.GetSelectedItem())); };
            s.StructureOnDbClick += delegate(IStructureItemComIncoming item) { log.Add("dbclick " + item.GetId()); };
            s.StructureOnOpenItem += delegate(IStructureItemComIncoming item) { log.Add("open " + item.GetId() + " " + item.IsOpened()); };
            // Answers true for every item, and S10 then finds the menu shown.
            s.StructureOnMenuShow += delegate(IPointWrapperComIncoming p, IStructureItemComIncoming item) { log.Add("menushow " + item.GetId()); return true; };
            s.StructureOnMenuClick += delegate(string text, IStructureItemComIncoming item) { log.Add("menuclick " + text + " " + item.GetId()); };
            form = UI.Show(s);
            return s;
        }

        string Serve()
        {
            // Port 0 lets the system pick a free port; the probe is stopped at once so
            // HttpListener can take that port in its prefix.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            served = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/data/";
            probe.Stop();
            server = new HttpListener();
            server.Prefixes.Add(served);
            server.Start();
            // Copied so the thread keeps serving this listener even though the server field is
            // overwritten by the next test's Serve.
            HttpListener listener = server;
            new Thread(delegate()
            {
                try
                {
                    // Serves one request at a time until Dispose closes the listener, which makes
                    // GetContext throw; that exception ends the thread through the empty catch.
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();
                        if (context.Request.Headers["AUTHUSER"] != null)
                            log.Add("credentials " + context.Request.Url.AbsolutePath);
                        // Only the last segment of the path is used, under hostdata relative to
                        // the working directory: "/data/structure.xml" reads
                        // "hostdata/structure.xml".
                        string file = Path.Combine("hostdata", Path.GetFileName(context.Request.Url.AbsolutePath));
                        // An unknown file is answered with 404 and an empty body rather than an
                        // exception.
                        byte[] data = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
                        context.Response.StatusCode = File.Exists(file) ? 200 : 404;
                        context.Response.ContentLength64 = data.Length;
                        context.Response.OutputStream.Write(data, 0, data.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception) { } // closed
            }) { IsBackground = true }.Start();
            return served;
        }

        static string Id(IStructureItemComIncoming item)
        {
            // Gives "-" for no item so the log line stays readable.
            return item == null ? "-" : item.GetId();
        }

        IStructureItemComIncoming Item(string id)
        {
            return structure.GetItem(id);
        }

        /// <summary>A point given as "x,y" by the control, moved by dx, dy.</summary>
        static Point At(string xy, int dx, int dy)
        {
            // Worked example: "40,10" with dx 4 and dy 4 gives (44, 14).
            string[] v = xy.Split(',');
            return new Point(int.Parse(v[0]) + dx, int.Parse(v[1]) + dy);
        }

        /// <summary>A point on the item's label, under its prune box.</summary>
        static Point On(IStructureItemComIncoming item)
        {
            // With a prune point "40,10" this yields (44, 30), twenty pixels lower than the prune
            // box.
            return At(item.GetPrunePointCoords(), 4, 20);
        }

        /// <summary>Calls the control's handler as the window system does.</summary>
        static void Raise(Control control, string handler, EventArgs e)
        {
            // Control's On* methods are protected, so reflection calls them directly; the short
            // pump then runs anything they queued, such as timers or posted repaints.
            typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
            UI.Pump(10);
        }

        /// <summary>Posts a message to a window through the application's message loop, as the window system
        /// delivers the user's input; keys go to the window that has the focus (window zero).</summary>
        static void Post(IntPtr window, int message, int wParam, int lParam = 0)
        {
            // XplatUI is internal to Mono's Windows Forms; its GetFocus gives the window handle
            // that currently holds keyboard focus.
            Type xplat = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
            if (window == IntPtr.Zero)
                window = (IntPtr)xplat.GetMethod("GetFocus", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            UI.Post(window, message, wParam, lParam);
            // Pumping after posting makes sure the message is handled before the caller asserts.
            UI.Pump();
        }

        void Click(Point p, MouseButtons button = MouseButtons.Left)
        {
            // A left click goes through OnClick; any other button is raised only as OnMouseUp,
            // which is where S10 gets its context menu.
            Raise(structure.structure, button == MouseButtons.Left ? "OnClick" : "OnMouseUp", new MouseEventArgs(button, 1, p.X, p.Y, 0));
        }

        void Key(Control control, Keys key)
        {
            Raise(control, "OnKeyDown", new KeyEventArgs(key));
        }

        /// <summary>
        /// Shows the served tree, opens it from the root with argument true, and clears the log so
        /// each test sees only its own events.
        /// </summary>
        void LoadTree()
        {
            Show(true, "structure.xml");
            structure.GetRootItem().Expand(true);
            log.Clear();
        }

        [Fact]
        public void S1_ShowsAndReportsLoad()
        {
            // No server and no XML: the control holds an empty structure, shown as a bare
            // structure element.
            Show(false);
            Assert.Equal(new[] { "load" }, log);
            Assert.True(structure.IsActive());
            Assert.Equal("<structure>\n</structure>", structure.GetStructure());
        }

        [Fact]
        public void S2_LoadsStructureXmlByPathUrlAndInline()
        {
            // Loads the same structure three ways: a name relative to DocumentBase, an absolute
            // URL, and inline text after "javascript:".
            Show(true);
            structure.Load("structure.xml");
            Assert.Equal(Tree, structure.GetStructure().Replace("\n", ""));
            structure.Load(served + "structure.xml");
            Assert.Equal("doors", Item("body").GetChildItem().GetId()); // <item></item> is a leaf
            // Inline text: the empty pair <item></item> is written back self-closing and the
            // ampersand stays escaped.
            structure.Load("javascript:<structure><item label=\"A\"><item label=\"B\"></item><item label=\"C &amp; D\"/></item></structure>");
            Assert.Equal("<structure><item label=\"A\" enabled=\"1\"><item label=\"B\" enabled=\"1\" /><item label=\"C &amp; D\" enabled=\"1\" /></item></structure>",
                structure.GetStructure().Replace("\n", ""));
            // a comment before an end tag, an element named with a hyphen, text in the encoding the declaration names
            structure.Load("javascript:<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?><structure><item label=\"V\u00e9hicule\"><item label=\"Body\"><!-- drawings later --></item>"
                + "<item-info source=\"plm\"/><item label=\"Wheels\"/></item></structure>");
            // Only item elements survive: the comment and the item-info element are dropped, and
            // the accented label comes through decoded from ISO-8859-1.
            Assert.Equal("<structure><item label=\"V\u00e9hicule\" enabled=\"1\"><item label=\"Body\" enabled=\"1\" /><item label=\"Wheels\" enabled=\"1\" /></item></structure>",
                structure.GetStructure().Replace("\n", ""));
        }

        [Fact]
        public void S3_ServerItemsWithLazyChildren()
        {
            Show(false);
            // Replaces the stub child with a real one on the first open; clearing stubID first
            // makes later opens return early, so the door is added only once.
            structure.StructureOnOpenItem += delegate(IStructureItemComIncoming item)
            {
                string stub = item.GetUserdata("stubID");
                if (string.IsNullOrEmpty(stub))
                    return;
                item.SetUserdata("stubID", "");
                item.GetItem(stub).Remove();
                item.AddChildItemsFromXML("<Item><relatedItems><Item type='Part' id='" + item.GetId() + "-1'><keyed_name>Door</keyed_name></Item></relatedItems></Item>");
            };
            // P2 has no loaded attribute and gets a "Loading ..." placeholder; P3 is marked
            // loaded='1' and gets no child, as asserted below.
            structure.InitXML("<Item type='Part' id='P1'><keyed_name>Car</keyed_name><relatedItems><Item type='Part' id='P2'><keyed_name>Body</keyed_name>"
                + "</Item><Item type='Part' id='P3' loaded='1'><keyed_name>Wheel</keyed_name><enabled>0</enabled></Item></relatedItems></Item>");
            IStructureItemComIncoming body = Item("P2");
            Assert.Equal("Loading ...", body.GetChildItem().GetLabel());
            Assert.Equal("Part", body.GetUserdata("itemTypeName"));
            Assert.Null(Item("P3").GetChildItem());
            structure.GetRootItem().Expand(false);
            // Point four pixels inside the open box, posted below as button down (wParam 1, left
            // held) and up, packed y in the high word and x in the low.
            Point box = At(body.GetOpenPointCoords(), 4, 4); // the user's click on the open box
            Post(structure.structure.Handle, 0x201, 1, box.Y << 16 | box.X);
            Post(structure.structure.Handle, 0x202, 0, box.Y << 16 | box.X);
            Assert.True(body.IsOpened()); // filled by the page and left open
            IStructureItemComIncoming door = body.GetChildItem();
            Assert.Equal("Door", door.GetLabel());
            Assert.Null(door.GetNextItem());
            // A short delay lets the auto-open on drag-over happen within the PumpUntil wait; the
            // new grandchild P2-1-1 shows it ran.
            structure.ExpandCategoryDelay = 30; // a drag that rests on the door's open box opens it the same way
            Raise(structure, "OnDragOver", Drag(At(door.GetOpenPointCoords(), 4, 4)));
            UI.PumpUntil(() => Item("P2-1-1") != null);
            Assert.True(door.IsOpened());
            // Each open reports IsOpened false and then true, the mouse click on the box selects
            // nothing ("click -"), and the drag opens P2-1 the same way.
            Assert.Equal(new[] { "load", "open P1 True", "open P2 False", "open P2 True", "click -", "open P2-1 False", "open P2-1 True" }, log);
        }

        [Fact]
        public void S4_BuildAndEditFromCode()
        {
            LoadTree(); // its structure defaults stay for the new items
            IStructureItemComIncoming root = structure.SetRootItem("Root");
            // AddNextItem inserts directly after its item, so adding B after A once C is there
            // gives the order A, B, C.
            IStructureItemComIncoming a = root.AddChildItem("A"), c = a.AddNextItem("C"), b = a.AddNextItem("B"); // B between A and C
            Assert.Same(b, c.GetPrevItem());
            a.AddChildItem("A1").SetId("a1");
            b.SetId("b");
            b.SetLabel("B2");
            b.SetUserdata("key", "value");
            // Colours and font go to A alone; B keeps its black text as asserted below.
            a.UpdateProperties("#ffffff", "#000080", "#ff0000", "#ffffff", "Arial-bold-10");
            c.SetEnabled(false);
            c.Remove();
            Assert.Equal("<structure><item label=\"Root\" enabled=\"1\"><item label=\"A\" enabled=\"1\"><item label=\"A1\" enabled=\"1\" /></item>"
                + "<item label=\"B2\" enabled=\"1\" /></item></structure>", structure.GetStructure().Replace("\n", ""));
            Assert.Equal("value", b.GetUserdata("key"));
            Assert.Same(b, a.GetNextItem());
            Assert.Same(a, b.GetPrevItem());
            Assert.Equal(Color.FromArgb(255, 0, 0), ((StructureItem)a).properties.textColor);
            Assert.Equal(Color.Black, ((StructureItem)b).properties.textColor); // each item has its own properties
            // C's italic font is asserted after its removal, so a removed item keeps the
            // properties SetEnabled(false) gave it.
            Assert.Equal(FontStyle.Italic, ((StructureItem)c).properties.font.Style);
            Assert.Equal(FontStyle.Regular, ((StructureItem)b).properties.font.Style);
            // Selection survives removing A, and B becomes the root's first child.
            b.SetSelected(true);
            a.Remove();
            Assert.Equal("B2", root.GetChildItem().GetLabel());
            Assert.Same(b, structure.GetSelectedItem());
        }

        [Fact]
        public void S5_QueryAndSerialise()
        {
            LoadTree();
            IStructureItemComIncoming engine = Item("ENGINE");
            Assert.Equal("Engine", engine.GetLabel());
            Assert.Same(structure.GetRootItem(), engine.GetParentItem());
            Assert.Equal("block", engine.GetChildItem().GetId());
            Assert.Equal("body", engine.GetPrevItem().GetId());
            Assert.Equal("wheels", engine.GetNextItem().GetId());
            Assert.Equal("Part", structure.GetRootItem().GetUserdata("type"));
            // GetXML of a single item begins with a newline before its element.
            Assert.Equal("\n<item label=\"Wheels\" enabled=\"1\" />", engine.GetNextItem().GetXML());
            // Quotes, ampersand and angle brackets must be escaped in the serialisation for
            // XmlDocument to load it and give the label back unchanged.
            engine.SetLabel("Cab & \"seat\" <2>");
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(structure.GetStructure()); // a parser reads it
            Assert.Equal("Cab & \"seat\" <2>", xml.DocumentElement.FirstChild.ChildNodes[1].Attributes["label"].Value);
            // An item with no id sits in the tree; GetItem must pass over it to find "wheels"
            // after it.
            engine.AddChildItem("no id");
            Assert.Equal("wheels", structure.GetItem("wheels").GetId()); // passes the item without an id
            Assert.Null(structure.GetItem("none"));
            Assert.Null(structure.GetSelectedItem());
            engine.SetSelected(true);
            Assert.True(engine.GetSelected());
            Assert.Same(engine, structure.GetSelectedItem());
        }

        [Fact]
        public void S6_DrawsTwelveLayouts()
        {
            LoadTree();
            Assert.Equal(1, structure.structure.layout); // from the XML
            // For each of the twelve layouts, all eight item rectangles must lie at non-negative
            // coordinates and none may overlap another.
            for (int layout = 0; layout < 12; layout++)
            {
                structure.SetLayout(layout);
                UI.Pump(10);
                List<Rectangle> boxes = new List<Rectangle>();
                foreach (string id in new[] { "car", "body", "doors", "body-dwg", "engine", "block", "engine-spec", "wheels" })
                {
                    Rectangle box = ((StructureItem)Item(id)).clientRectangle;
                    Assert.True(box.Left >= 0 && box.Top >= 0, layout + " " + id + " " + box);
                    Assert.DoesNotContain(boxes, other => other.IntersectsWith(box));
                    boxes.Add(box);
                }
                Rectangle body = boxes[1], engine = boxes[4];
                // Layouts 0 to 5 place siblings side by side on one top edge, 6 to 11 stack them
                // on one left edge.
                if (layout < 6)
                    Assert.True(body.Top == engine.Top && body.Right < engine.Left, layout + ": siblings in a row");
                else
                    Assert.True(body.Left == engine.Left && body.Bottom < engine.Top, layout + ": siblings in a column");
            }
        }

        [Fact]
        public void S7_ExpandCollapseAndPrune()
        {
            LoadTree();
            IStructureItemComIncoming body = Item("body"), engine = Item("engine");
            body.Collapse(false);
            Assert.False(body.IsOpened());
            Click(At(body.GetOpenPointCoords(), 4, 4));
            Assert.True(body.IsOpened());
            // One open event comes from Collapse and one from the click, both reporting false,
            // then the click itself with nothing selected.
            Assert.Equal(new[] { "open body False", "open body False", "click -" }, log);
            Click(At(engine.GetPrunePointCoords(), 4, 4));
            // Pruning makes engine the only pruned item and draws it where the root is, at y 15; a
            // second click on the box undoes it.
            Assert.Equal(new[] { engine }, structure.structure.prunes);
            Assert.Equal(15, At(engine.GetBounds(), 0, 0).Y); // drawn as the root
            Click(At(engine.GetPrunePointCoords(), 4, 4));
            Assert.Empty(structure.structure.prunes);
            Assert.True(At(engine.GetBounds(), 0, 0).Y > 15);
        }

        [Fact]
        public void S8_SelectsAndRaisesClicks()
        {
            LoadTree();
            IStructureItemComIncoming engine = Item("engine");
            Click(On(engine));
            Assert.Same(engine, structure.GetSelectedItem());
            Raise(structure.structure, "OnDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, On(engine).X, On(engine).Y, 0));
            // Arrow keys follow display order: Down from engine reaches its first child block; Up
            // twice goes back through engine to body-dwg, the last item under body.
            Key(structure.structure, Keys.Down);
            Assert.Equal("block", structure.GetSelectedItem().GetId());
            Key(structure.structure, Keys.Up);
            Key(structure.structure, Keys.Up);
            Assert.Equal("body-dwg", structure.GetSelectedItem().GetId());
            // Home selects the root and Right its first child body; End selects the last item,
            // wheels.
            Key(structure.structure, Keys.Home);
            Key(structure.structure, Keys.Right);
            Assert.Equal("body", structure.GetSelectedItem().GetId());
            Key(structure.structure, Keys.End);
            Assert.Equal("wheels", structure.GetSelectedItem().GetId());
            // A click on empty space clears the selection; keys never log, so the log holds only
            // the two clicks and the double click.
            Click(new Point(700, 450));
            Assert.Null(structure.GetSelectedItem());
            Assert.Equal(new[] { "click engine", "dbclick engine", "click -" }, log);
        }

        [Fact]
        public void S9_RenamesInPlaceWithVeto()
        {
            LoadTree();
            structure.Editable = true;
            int ends = 0;
            structure.StructureOnNameEdit += delegate(int mode, IStructureItemComIncoming item, object confirmed)
            {
                log.Add("edit " + mode + " " + item.GetId() + " " + item.GetLabel() + " " + confirmed);
                // Mode 0 starts an edit and is always allowed; the first end of an edit is
                // refused, the second accepted.
                return mode == 0 || ++ends > 1; // the first end is vetoed
            };
            IStructureItemComIncoming engine = Item("engine");
            engine.SetSelected(true);
            Key(structure.structure, Keys.F2);
            TextBox box = structure.structure.tf;
            Assert.True(box.Visible);
            box.Text = "Motor";
            // A repaint while the box is open must keep the typed text.
            structure.structure.Refresh(); // a repaint keeps the edit
            Key(box, Keys.Enter);
            Assert.Equal("Engine", engine.GetLabel());
            Key(box, Keys.Enter);
            Assert.Equal("Motor", engine.GetLabel());
            Assert.False(box.Visible);
            // A key-down message for F2 is posted to whichever window has focus, proving focus
            // went back to the diagram after the edit.
            Post(IntPtr.Zero, 0x100, (int)Keys.F2); // the diagram has the keys again: F2 renames anew
            Assert.True(box.Visible);
            Assert.Equal(new[] { "edit 0 engine Engine ", "edit 2 engine Motor True", "edit 2 engine Motor True", "edit 0 engine Motor " }, log);
        }

        [Fact]
        public void S10_ContextMenu()
        {
            LoadTree();
            IStructureItemComIncoming engine = Item("engine");
            engine.SetSelected(true);
            // Adds "cut" to the menu the control already builds; Items[0] is its "Open" entry, as
            // the log shows.
            structure.GetMenu().Add("cut", "Cut");
            Click(On(engine), MouseButtons.Right);
            ContextMenuStrip menu = structure.structure.popupMenu;
            Assert.True(menu.Visible);
            Assert.Equal(3, structure.GetMenu().GetItemCount());
            menu.Items[0].PerformClick();
            menu.Items["cut"].PerformClick();
            Assert.Equal(new[] { "menushow engine", "menuclick Open engine", "menuclick cut engine" }, log);
        }

        [Fact]
        public void S11_DragAndDropWithAutoOpen()
        {
            Show(true, "structure.xml"); // the items are closed: only the root is drawn
            log.Clear();
            List<object> seen = new List<object>();
            // The page's handlers: enter answers Copy and records the NodeId, drop records it,
            // over always answers Move.
            structure.DragEnter += delegate(object sender, DragEventArgs e) { seen.Add(NodeId(e)); e.Effect = DragDropEffects.Copy; };
            structure.DragDrop += delegate(object sender, DragEventArgs e) { seen.Add("drop " + NodeId(e)); };
            structure.DragOver += delegate(object sender, DragEventArgs e) { e.Effect = DragDropEffects.Move; };
            IStructureItemComIncoming car = structure.GetRootItem();
            structure.ExpandCategoryDelay = 30;
            // Empty space has no item, so NodeId is null on enter.
            DragEventArgs enter = Drag(new Point(700, 450)); // a drag from another window enters over empty space
            Raise(structure, "OnDragEnter", enter);
            Assert.Equal(DragDropEffects.Copy, enter.Effect);
            DragEventArgs over = Drag(At(car.GetOpenPointCoords(), 4, 4));
            Raise(structure, "OnDragOver", over);
            Assert.Equal(DragDropEffects.Move, over.Effect); // as the page's DragOver handler chose
            // Waits up to 100 pumps of 20 ms for the delayed auto-open over the root's open box.
            for (int i = 0; i < 100 && !car.IsOpened(); i++)
                UI.Pump(20);
            Assert.True(car.IsOpened());
            IStructureItemComIncoming engine = Item("engine");
            Assert.True(((StructureItem)engine).clientRectangle.Top > ((StructureItem)car).clientRectangle.Bottom); // laid out under it
            // The drop lands on engine's label, laid out only after the auto-open, so NodeId is
            // "engine".
            Raise(structure, "OnDragDrop", Drag(On(engine)));
            Assert.Equal(new object[] { null, "drop engine" }, seen);
            Assert.Equal(new[] { "open car False" }, log);
        }

        DragEventArgs Drag(Point p)
        {
            // DragEventArgs carries screen coordinates, so the control-relative point is
            // converted; the payload is text, all effects allowed, none chosen yet.
            Point screen = structure.PointToScreen(p);
            return new DragEventArgs(new DataObject(DataFormats.Text, "part-42"), 0, screen.X, screen.Y, DragDropEffects.All, DragDropEffects.None);
        }

        /// <summary>The page's script reads the DataObjectWrapper's NodeId by name.</summary>
        static object NodeId(DragEventArgs e)
        {
            // e.Data is a wrapper type exposing NodeId; reading it by name mirrors the page script
            // and throws if the property is missing.
            return e.Data.GetType().GetProperty("NodeId").GetValue(e.Data, null);
        }

        [Fact]
        public void S12_ImagesByIdAndUrl()
        {
            Show(true);
            // Images named by id are declared in the XML before the first item, so they are
            // available when items refer to them.
            structure.Load("structure.xml"); // its <img> ids come before the first <item>
            Bitmap part = (Bitmap)((StructureItem)Item("car")).image, doc = (Bitmap)((StructureItem)Item("body-dwg")).image;
            Assert.Equal(new Size(32, 32), part.Size);
            Assert.Equal(Color.FromArgb(0x4a, 0x7b, 0xd0), part.GetPixel(16, 16));
            Assert.Equal(Color.White.ToArgb(), doc.GetPixel(8, 4).ToArgb()); // <img id="doc">
            Assert.Equal(Color.FromArgb(0x4a, 0x7b, 0xd0), ((Bitmap)((StructureItem)Item("wheels")).image).GetPixel(16, 16)); // imgsrc
            IStructureItemComIncoming block = Item("block");
            // An absolute served URL loads a new bitmap into the item's image.
            block.SetImageSRC(served + "structure-doc.png");
            Assert.Equal(Color.White.ToArgb(), ((Bitmap)((StructureItem)block).image).GetPixel(8, 4).ToArgb());
            block.SetImageID("part");
            // SetImageID reuses the bitmap already held for that id rather than a copy.
            Assert.Same(part, ((StructureItem)block).image);
            // No image request to the local server carried the user's AUTHUSER header.
            Assert.DoesNotContain(log, line => line.StartsWith("credentials")); // the user's sign-in goes to the vault alone
        }
    }
}
