/*
 * Each test loads hostdata/wsc-formitem.xml afresh and opens the editor on it in a given mode. The
 * tests reach the editor's private controls by field name through reflection, act on them (ticking
 * tree nodes, setting text, clicking buttons) and then check both the controls and the Item rows
 * with action="add" that the editor writes into the form item. Modal dialogs are answered from a
 * WinForms Timer: it polls Application.OpenForms while the dialog's modal loop runs, reads the
 * dialog and closes it. Every test must call Open, because Dispose closes the form that Open
 * creates.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Aras.Client.Controls;
using MSXML2;
using Stubs.Server;
using Xunit;

namespace Tests
{
    /// <summary>WscEditor (010) over the server stand-in on hostdata/wsc-server.aml, opened on the Host's form item
    /// (hostdata/wsc-formitem.xml) as the page opens it: SetInit(true), Init, SetInit(false).</summary>
    public class WscEditorTests : IDisposable
    {
        readonly WscEditor editor = new WscEditor();
        readonly XmlElement formItem;
        /// <summary>
        /// Assigned only by Open; Dispose dereferences it without a check.
        /// </summary>
        Form form;

        public WscEditorTests()
        {
            XmlDocument page = new XmlDocument();
            // Relative path, resolved against the working directory.
            page.Load("hostdata/wsc-formitem.xml");
            formItem = page.DocumentElement;
        }

        public void Dispose()
        {
            form.Close();
            form.Dispose();
        }

        /// <summary>"form" keeps the item's relationships, "load" drops them, "new" also makes it action="add".</summary>
        void Open(string mode)
        {
            // The form item is changed before Init so the editor reads it in its final shape;
            // "load" and "form" differ only in whether the relationships survive.
            if (mode != "form")
                formItem.RemoveChild(formItem["Relationships"]);
            if (mode == "new")
                formItem.SetAttribute("action", "add");
            form = UI.Show(editor);
            editor.SetInit(true);
            // A new server over the same file on each Open; the same object backs both
            // InnovatorUser.Current and Init.
            InnovatorServer server = new InnovatorServer("hostdata/wsc-server.aml");
            InnovatorUser.Current = new InnovatorUser { ISConnection = server, UserName = "admin" };
            editor.Init(server, new DOMElement(formItem));
            editor.SetInit(false);
            // Lets the messages queued during Init run before any assertion.
            UI.Pump();
        }

        /// <summary>
        /// Reads a non-public instance field declared on the owner's runtime type; a wrong name
        /// makes GetField return null and the call throws. Pass owner to reach inner objects such
        /// as _errorListPanelMngr or a dialog form.
        /// </summary>
        T Get<T>(string field, object owner = null)
        {
            owner = owner ?? editor;
            return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        TreeView Types { get { return Get<TreeView>("innovatorTypesTreeView"); } }
        TreeView Properties { get { return Get<TreeView>("treeView_properties"); } }

        /// <summary>
        /// Depth-first search in tree order that returns the first node with that text at any
        /// depth, or null; for example, "Part BOM" is found under Part.
        /// </summary>
        static TreeNode Node(TreeNodeCollection nodes, string text)
        {
            foreach (TreeNode node in nodes)
            {
                TreeNode found = node.Text == text ? node : Node(node.Nodes, text);
                if (found != null)
                    return found;
            }
            return null;
        }

        void Click(string button)
        {
            // PerformClick raises Click directly, without going through the message loop as W7's
            // posted clicks do.
            Get<Button>(button).PerformClick();
            UI.Pump();
        }

        /// <summary>New configuration with Part added through the host, ticked and selected.</summary>
        void NewWithPart()
        {
            Open("new");
            // Checking the node writes Part's WSType row; selecting it fills the properties tree
            // that the callers use next.
            editor.AddType("Part");
            Node(Types.Nodes, "Part").Checked = true;
            Types.SelectedNode = Node(Types.Nodes, "Part");
            UI.Pump();
        }

        /// <summary>A WSType row WT_GONE in the form item, for a type the server does not have.</summary>
        void AddGoneType(string typeName)
        {
            // Needs the Relationships element, so callers add the row before Open("form").
            XmlElement gone = (XmlElement)formItem["Relationships"].AppendChild(formItem.OwnerDocument.CreateElement("Item"));
            gone.SetAttribute("type", "WSType");
            gone.SetAttribute("id", "WT_GONE");
            gone.AppendChild(formItem.OwnerDocument.CreateElement("type_name")).InnerText = typeName;
        }

        XmlElement Row(string type, string property, string value)
        {
            // Only rows marked action='add' count; the first one whose child element has the given
            // text is returned, and a row without that child is skipped.
            return formItem.SelectNodes(".//Item[@type='" + type + "'][@action='add']").Cast<XmlElement>()
                .FirstOrDefault(row => row[property] != null && row[property].InnerText == value);
        }

        [Theory]
        [InlineData("new", 0, 0)]
        [InlineData("load", 1, 1)]
        [InlineData("form", 1, 1)]
        public void W1_OpensNewLoadedOrFormConfiguration(string mode, int topTypes, int errors)
        {
            Open(mode);
            // "new" starts empty; "load" and "form" show one top-level type with one validation
            // error.
            Assert.Equal(topTypes, Types.Nodes.Count);
            Assert.Equal(errors, Get<DataGridView>("dataGridView_error_list", Get<object>("_errorListPanelMngr")).Rows.Count);
            Assert.Equal(mode == "new", Get<Button>("button_addToTopLevel").Enabled); // the loaded one is invalid: read-only
            // Opening inside SetInit(true)/SetInit(false) must not mark the item dirty.
            Assert.Null(formItem.GetAttributeNode("isDirty"));
        }

        [Fact]
        public void W2_ShowsTypeTree()
        {
            AddGoneType("Gone");
            Open("form");
            // The gone type was appended after Part's rows, so it is the second top-level node.
            TreeNode part = Types.Nodes[0], bom = Node(part.Nodes, "Part BOM"), missing = Types.Nodes[1];
            Assert.Equal(new[] { "Part", "Gone" }, Types.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.True(part.Checked && part.IsExpanded && bom.Checked);
            Assert.False(Node(part.Nodes, "Part Document").Checked);
            Assert.Null(Node(Types.Nodes, "Manufacturer")); // linked through an item property only
            // The test expects Part drawn in purple, the type the server lacks in red but still
            // ticked, and Part BOM in a regular font.
            Assert.Equal(Color.Purple, part.ForeColor);
            Assert.Equal(Color.Red, missing.ForeColor);
            Assert.True(missing.Checked);
            Assert.Equal(FontStyle.Regular, bom.NodeFont.Style);
        }

        [Fact]
        public void W3_AddsTypeThroughHost()
        {
            Open("new");
            editor.AddType("Part BOM");
            // Registered after "Part BOM" was added, so only the button press calls back into
            // AddType("Part").
            editor.OnAdd += delegate { editor.AddType("Part"); };
            Click("button_addToTopLevel");
            Assert.Equal(new[] { "Part" }, Types.Nodes.Cast<TreeNode>().Select(n => n.Text));
            // Adding Part moves the earlier Part BOM under it next to Part Document, and leaves
            // the new Part selected but unticked.
            Assert.Equal(new[] { "Part BOM", "Part Document" }, Types.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Same(Types.Nodes[0], Types.SelectedNode);
            Assert.False(Types.Nodes[0].Checked);
            // A type already in the tree is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => editor.AddType("Part BOM"));
        }

        [Fact]
        public void W4_IncludesExcludesAndDeletesTypes()
        {
            NewWithPart();
            TreeNode bom = Node(Types.Nodes, "Part BOM");
            // Ticking a child type writes its WSType row and a WSTypeAssociate from Part's row;
            // unticking removes both.
            bom.Checked = true;
            Assert.NotNull(Row("WSType", "type_name", "Part BOM"));
            Assert.NotNull(Row("WSTypeAssociate", "source_id", Row("WSType", "type_name", "Part").GetAttribute("id")));
            bom.Checked = false;
            Assert.Null(Row("WSType", "type_name", "Part BOM"));
            Assert.Null(Row("WSTypeAssociate", "source_id", Row("WSType", "type_name", "Part").GetAttribute("id")));
            // Deletes the selected top-level Part together with its row.
            Click("button_delete");
            Assert.Empty(Types.Nodes);
            Assert.Null(Row("WSType", "type_name", "Part"));
        }

        [Fact]
        public void W4_KeepsUncheckedTypeItsParentStillLinks()
        {
            // a new configuration handed back with its relationships: Part links a relationship type the server no longer has
            AddGoneType("Part Gone");
            XmlElement link = (XmlElement)formItem.SelectSingleNode(".//Item[@id='WA_BOM']");
            // The clone keeps all of WA_BOM's children; only its id and related_id change, so Part
            // links the missing type the way it links Part BOM.
            link = (XmlElement)link.ParentNode.AppendChild(link.CloneNode(true));
            link.SetAttribute("id", "WA_GONE");
            link["related_id"].InnerText = "WT_GONE";
            // action="add" makes the item a new configuration even though it is opened in "form"
            // mode.
            formItem.SetAttribute("action", "add");
            Open("form");
            Node(Types.Nodes, "Part Gone").Checked = false;
            Assert.NotNull(Row("WSTypeAssociate", "related_id", "WT_GONE")); // Part still links it
            Assert.NotNull(formItem.SelectSingleNode(".//Item[@type='WSType'][@action='add'][@id='WT_GONE']")); // so the type is written too
        }

        [Fact]
        public void W5_EditsTypeAndPropertyAliases()
        {
            NewWithPart();
            // The alias is written as soon as the text changes; no other commit step is needed.
            Get<TextBox>("textBox_typeAlias").Text = "P";
            Assert.Equal("P", Row("WSType", "type_name", "Part")["alias"].InnerText);
            // The property must be ticked so that its WSTypeProperty row exists, and selected so
            // that the alias box edits it.
            Node(Properties.Nodes, "name").Checked = true;
            Properties.SelectedNode = Node(Properties.Nodes, "name");
            Get<TextBox>("textBox_propertyAlias").Text = "title";
            Assert.Equal("title", Row("WSTypeProperty", "property_name", "name")["alias"].InnerText);
        }

        [Fact]
        public void W6_ChoosesPropertiesOfTypeAndLinkedType()
        {
            NewWithPart();
            // An item property is listed as "name [ Type ]" and carries the linked type's
            // properties as child nodes.
            Assert.Equal(new[] { "item_number", "name", "cost", "manufacturer [ Manufacturer ]" }, Properties.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Node(Properties.Nodes, "cost").Checked = true;
            // The written property_real_type is "decimal" for cost.
            Assert.Equal("decimal", Row("WSTypeProperty", "property_name", "cost")["property_real_type"].InnerText);
            Node(Properties.Nodes, "manufacturer [ Manufacturer ]").Checked = true;
            // Ticking a property of the linked type adds Manufacturer as a type with is_top "0"
            // holding country, and links it through an associate whose ptiname is the item
            // property's name.
            Node(Node(Properties.Nodes, "manufacturer [ Manufacturer ]").Nodes, "country").Checked = true;
            XmlElement maker = Row("WSType", "type_name", "Manufacturer");
            Assert.Equal("0", maker["is_top"].InnerText);
            Assert.NotNull(maker.SelectSingleNode(".//property_name[.='country']"));
            Assert.Equal("manufacturer", Row("WSTypeAssociate", "related_id", maker.GetAttribute("id"))["ptiname"].InnerText);
        }

        [Fact]
        public void W7_ChoosesStandardAndCustomActions()
        {
            NewWithPart();
            Get<TabControl>("propertiesActionsTabControl").SelectedIndex = 1;
            CheckedListBox actions = Get<CheckedListBox>("actionsListBox");
            Assert.Equal(new[] { "Get", "Add", "Update", "Delete" }, actions.Items.Cast<object>().Select(a => a.ToString()));
            // Index 1 is "Add", and the row it writes has the lower-case name "add".
            actions.SetItemChecked(1, true);
            Assert.NotNull(Row("WSTypeAction", "name", "add"));
            // The host answers the find request through SetCustomAction; Add then appends the
            // action as item 4, after the four standard ones.
            editor.OnFindCustomAction += delegate { editor.SetCustomAction("PartCostRollup"); };
            Click("button_FindCustomAction");
            Click("button_AddAction");
            Assert.NotNull(Row("WSTypeAction", "custom_action_name", "PartCostRollup"));
            Assert.True(actions.GetItemChecked(4));
            // a press on Add through the message loop, as the user's click comes: the refusal is shown in a message box
            // (read and closed from inside its modal loop), nothing escapes to the host's ThreadException
            Exception error = null;
            System.Threading.ThreadExceptionEventHandler host = delegate(object sender, System.Threading.ThreadExceptionEventArgs e) { error = e.Exception; };
            Application.ThreadException += host;
            string shown = null;
            // A WinForms Timer ticks on the UI thread, including inside the message box's modal
            // loop, which is where it finds and closes the box.
            Timer answer = new Timer { Interval = 50 };
            answer.Tick += delegate
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box == null)
                    return;
                // Stopped before closing, so no later tick looks for a second box.
                answer.Stop();
                shown = Get<string>("msgbox_text", box);
                box.Close();
            };
            answer.Start();
            // Set before the posted click, so the press on Add meets an action that does not
            // exist.
            editor.SetCustomAction("NoSuchAction");
            Button add = Get<Button>("button_AddAction");
            foreach (int message in new[] { 0x201, 0x202 }) // WM_LBUTTONDOWN with MK_LBUTTON, then WM_LBUTTONUP, at (5,5)
                UI.Post(add.Handle, message, 0x202 - message, 0x50005);
            // Returns after ten seconds even if neither happened; the assertions below then fail.
            UI.PumpUntil(() => shown != null || error != null);
            answer.Stop();
            // ThreadException is static, so the handler is removed before the test ends.
            Application.ThreadException -= host;
            Assert.Null(error);
            Assert.StartsWith("There is no \"NoSuchAction\" Action", shown);
            // Still five items and no row: the refused action was neither listed nor written, and
            // the host form stayed open.
            Assert.Equal(5, actions.Items.Count);
            Assert.Null(Row("WSTypeAction", "custom_action_name", "NoSuchAction"));
            Assert.True(form.Visible);
        }

        [Fact]
        public void W8_ValidatesAndJumpsToError()
        {
            Open("load");
            DataGridView errors = Get<DataGridView>("dataGridView_error_list", Get<object>("_errorListPanelMngr"));
            // The first error row's cells, in column order, as the editor fills them for the
            // loaded item.
            Assert.Equal(new object[] { "Part", "cost", "1", "decimal", "string" }, errors.Rows[0].Cells.Cast<DataGridViewCell>().Select(c => c.Value));
            Assert.Equal(Color.Purple, Node(Properties.Nodes, "cost").ForeColor);
            // Another type is selected first, so the double-click has to move the selection back
            // to Part.
            Types.SelectedNode = Node(Types.Nodes, "Part BOM");
            // OnCellDoubleClick is protected, so reflection raises the double-click on cell (0,0)
            // without any mouse input.
            typeof(DataGridView).GetMethod("OnCellDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(errors, new object[] { new DataGridViewCellEventArgs(0, 0) });
            Assert.Equal("Part", Types.SelectedNode.Text);
            Assert.Equal("cost", Properties.SelectedNode.Text);
        }

        [Fact]
        public void W9_RepairsFromErrorList()
        {
            Open("load");
            Button fix = Get<Button>("button_fixConfig");
            Assert.True(fix.Visible && fix.Enabled);
            string[] shown = null;
            Timer answer = new Timer { Interval = 50 };
            // Setting DialogResult on a modal form closes it, and ShowDialog returns OK to the
            // editor.
            answer.Tick += delegate
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "FixListDlg");
                if (dialog == null)
                    return;
                answer.Stop();
                shown = dialog.Controls.OfType<ListBox>().Single().Items.Cast<string>().ToArray();
                dialog.DialogResult = DialogResult.OK;
            };
            answer.Start();
            Click("button_fixConfig");
            Assert.Equal(new[] { "Property 'cost' will be removed from type 'Part'" }, shown);
            // After the repair the button hides, the item is marked dirty, and only the invalid
            // property is dropped.
            Assert.False(fix.Visible);
            Assert.Equal("1", formItem.GetAttribute("isDirty"));
            Assert.NotNull(Row("WSTypeProperty", "property_name", "item_number"));
            Assert.Null(Row("WSTypeProperty", "property_name", "cost"));
            Assert.Equal("rollup", Row("WSTypeAction", "custom_action_name", "PartCostRollup")["alias"].InnerText); // stored alias kept
            Assert.True(Node(Types.Nodes, "Part").IsExpanded); // stored with expand 1
            Assert.Equal("1", Row("WSType", "type_name", "Part")["expand"].InnerText);
        }

        [Fact]
        public void W10_WritesBackUnlessInitialising()
        {
            Open("new");
            // Back in initialising mode, ticking a type and an action writes nothing, so
            // Relationships, removed by "new", stays absent.
            editor.SetInit(true);
            editor.AddType("Part");
            Node(Types.Nodes, "Part").Checked = true;
            Types.SelectedNode = Node(Types.Nodes, "Part");
            Get<CheckedListBox>("actionsListBox").SetItemChecked(0, true);
            Assert.Null(formItem["Relationships"]);
            editor.SetInit(false);
            // Selecting away and back redisplays Part's ticked action with initialising off, which
            // must still leave the item clean.
            Types.SelectedNode = Node(Types.Nodes, "Part BOM");
            Types.SelectedNode = Node(Types.Nodes, "Part");
            Assert.Null(formItem.GetAttributeNode("isDirty")); // showing its checked action changes nothing
            // The first real edit both marks the item dirty and writes Part's row, including the
            // type ticked while initialising.
            Get<TextBox>("textBox_typeAlias").Text = "P";
            Assert.Equal("1", formItem.GetAttribute("isDirty"));
            Assert.Equal("P", Row("WSType", "type_name", "Part")["alias"].InnerText);
        }
    }
}
