#pragma warning disable 1591

namespace Aras.Client.Controls.error_list {

    using System;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class error {
        
        private string typeField;

        private string propertyField;

        private string codeField;

        private string expectedField;

        private string currentField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string property {
            get {
                return this.propertyField;
            }
            set {
                this.propertyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string expected {
            get {
                return this.expectedField;
            }
            set {
                this.expectedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string current {
            get {
                return this.currentField;
            }
            set {
                this.currentField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class Result {
        
        private object[] itemsField;

        [System.Xml.Serialization.XmlElementAttribute("type", typeof(ResultType), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlElementAttribute("error", typeof(error))]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ResultType {
        
        private error[] errorField;

        private ResultTypeProperty[] propertyField;

        private string nameField;

        [System.Xml.Serialization.XmlElementAttribute("error")]
        public error[] error {
            get {
                return this.errorField;
            }
            set {
                this.errorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("property", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ResultTypeProperty[] property {
            get {
                return this.propertyField;
            }
            set {
                this.propertyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ResultTypeProperty {
        
        private error[] errorField;

        private string nameField;

        [System.Xml.Serialization.XmlElementAttribute("error")]
        public error[] error {
            get {
                return this.errorField;
            }
            set {
                this.errorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
}
namespace Aras.Client.Controls {
    
    using System;
    using System.Text;
    using System.IO;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Diagnostics;
    using System.Collections;
    using System.Reflection;
    using Aras.Client.Controls.error_list;
    using System.Globalization;
    using System.Data;
    
    internal class MyIomFactory
    {
        //do not allow to create instances of the class
        private MyIomFactory(){}
        private static Aras.IOM.IServerConnection _innovatorConnection = null;
        public static void Init(Aras.IOM.IServerConnection innovatorConnection){
            _innovatorConnection = innovatorConnection;
        }

        public static Aras.IOM.Innovator CreateInnovator(){
            return new Aras.IOM.Innovator(_innovatorConnection);
        }

        public static Aras.IOM.Item CreateItem(string itemTypeName, string action){
            return CreateInnovator().newItem(itemTypeName, action);
        }

        public static Aras.IOM.Item CreateItem(){
            return CreateInnovator().newItem();
        }
    }

    namespace error_list {
        using Aras.Client.Controls.error_list;

        internal class errorListPanelMngr : System.Windows.Forms.UserControl
        {
            private System.ComponentModel.IContainer components;
            private int _show_y = 30;
            private int _capture_line_y = 5;
            private const int _min_y = 30;
            private const int _parentPanelTop_offset = 70;
            private Result _result = new Result(); //the class object that is deserrealized from the xml 
            private const string imgPath = "icons//";
            private static Hashtable errorCodeToImage = new Hashtable();
            private System.Windows.Forms.DataGridView dataGridView_error_list;
            private System.Windows.Forms.Panel panel1;
            private System.Windows.Forms.Button button_show_hide_error_list;
            private System.Windows.Forms.Label label2;
            private error_list_flat _error_list_flat;
            private System.Windows.Forms.BindingSource errorflatBindingSource;
            private System.Windows.Forms.DataGridViewTextBoxColumn typeDataGridViewTextBoxColumn;
            private System.Windows.Forms.DataGridViewTextBoxColumn propertyDataGridViewTextBoxColumn;
            private System.Windows.Forms.DataGridViewTextBoxColumn expectedDataGridViewTextBoxColumn;
            private System.Windows.Forms.DataGridViewTextBoxColumn currentDataGridViewTextBoxColumn; 
            private StatusColumn codeDataGridViewTextBoxColumn;
            private Button button_load_error_list;

            public errorListPanelMngr()
            {
                // This call is required by the Windows.Forms Designer.
                InitializeComponent();

                errorCodeToImage.Clear();
                errorCodeToImage.Add(ErrorCode.NotExists, @"el_NotExists.gif");
                errorCodeToImage.Add(ErrorCode.DifferentType, @"el_DifferentType.gif");
                errorCodeToImage.Add(ErrorCode.DifferentDataSource, @"el_DifferentDataSource.gif");
                errorCodeToImage.Add(ErrorCode.HasDifferentRelated, @"el_HasDifferentRelated.gif");
                errorCodeToImage.Add(ErrorCode.HasDifferentSource, @"el_HasDifferentSource.gif");
            }

            /// <summary>
            /// Clean up any resources being used.
            /// </summary>
            protected override void Dispose( bool disposing )
            {
                if( disposing )
                {
                    if (components != null) 
                    {
                        components.Dispose();
                    }
                }
                base.Dispose( disposing );
            }

            #region Component Designer generated code
            /// <summary>
            /// Required method for Designer support - do not modify
            /// the contents of this method with the code editor.
            /// </summary>
            private void InitializeComponent()
            {
                this.components = new System.ComponentModel.Container();
                this.codeDataGridViewTextBoxColumn = new Aras.Client.Controls.error_list.errorListPanelMngr.StatusColumn();
                this.dataGridView_error_list = new System.Windows.Forms.DataGridView();
                this.typeDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
                this.propertyDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
                this.expectedDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
                this.currentDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
                this.errorflatBindingSource = new System.Windows.Forms.BindingSource(this.components);
                this._error_list_flat = new Aras.Client.Controls.error_list.error_list_flat();
                this.panel1 = new System.Windows.Forms.Panel();
                this.button_load_error_list = new System.Windows.Forms.Button();
                this.button_show_hide_error_list = new System.Windows.Forms.Button();
                this.label2 = new System.Windows.Forms.Label();
                ((System.ComponentModel.ISupportInitialize)(this.dataGridView_error_list)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.errorflatBindingSource)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this._error_list_flat)).BeginInit();
                this.panel1.SuspendLayout();
                this.SuspendLayout();
                // 
                // codeDataGridViewTextBoxColumn
                // 
                this.codeDataGridViewTextBoxColumn.DataPropertyName = "code";
                this.codeDataGridViewTextBoxColumn.DefaultStatus = Aras.Client.Controls.error_list.ErrorCode.NotExists;
                this.codeDataGridViewTextBoxColumn.HeaderText = "code";
                this.codeDataGridViewTextBoxColumn.Name = "codeDataGridViewTextBoxColumn";
                this.codeDataGridViewTextBoxColumn.ReadOnly = true;
                this.codeDataGridViewTextBoxColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
                // 
                // dataGridView_error_list
                // 
                this.dataGridView_error_list.AllowUserToAddRows = false;
                this.dataGridView_error_list.AllowUserToDeleteRows = false;
                this.dataGridView_error_list.AllowUserToResizeRows = false;
                this.dataGridView_error_list.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
                this.dataGridView_error_list.AutoGenerateColumns = false;
                this.dataGridView_error_list.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
                this.dataGridView_error_list.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.typeDataGridViewTextBoxColumn,
            this.propertyDataGridViewTextBoxColumn,
            this.codeDataGridViewTextBoxColumn,
            this.expectedDataGridViewTextBoxColumn,
            this.currentDataGridViewTextBoxColumn});
                this.dataGridView_error_list.DataSource = this.errorflatBindingSource;
                this.dataGridView_error_list.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
                this.dataGridView_error_list.Location = new System.Drawing.Point(7, 40);
                this.dataGridView_error_list.MultiSelect = false;
                this.dataGridView_error_list.Name = "dataGridView_error_list";
                this.dataGridView_error_list.ReadOnly = true;
                this.dataGridView_error_list.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
                this.dataGridView_error_list.Size = new System.Drawing.Size(545, 279);
                this.dataGridView_error_list.TabIndex = 7;
                this.dataGridView_error_list.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_error_list_CellDoubleClick);
                // 
                // typeDataGridViewTextBoxColumn
                // 
                this.typeDataGridViewTextBoxColumn.DataPropertyName = "type";
                this.typeDataGridViewTextBoxColumn.HeaderText = "type";
                this.typeDataGridViewTextBoxColumn.Name = "typeDataGridViewTextBoxColumn";
                this.typeDataGridViewTextBoxColumn.ReadOnly = true;
                // 
                // propertyDataGridViewTextBoxColumn
                // 
                this.propertyDataGridViewTextBoxColumn.DataPropertyName = "property";
                this.propertyDataGridViewTextBoxColumn.HeaderText = "property";
                this.propertyDataGridViewTextBoxColumn.Name = "propertyDataGridViewTextBoxColumn";
                this.propertyDataGridViewTextBoxColumn.ReadOnly = true;
                // 
                // expectedDataGridViewTextBoxColumn
                // 
                this.expectedDataGridViewTextBoxColumn.DataPropertyName = "expected";
                this.expectedDataGridViewTextBoxColumn.HeaderText = "expected";
                this.expectedDataGridViewTextBoxColumn.Name = "expectedDataGridViewTextBoxColumn";
                this.expectedDataGridViewTextBoxColumn.ReadOnly = true;
                // 
                // currentDataGridViewTextBoxColumn
                // 
                this.currentDataGridViewTextBoxColumn.DataPropertyName = "current";
                this.currentDataGridViewTextBoxColumn.HeaderText = "current";
                this.currentDataGridViewTextBoxColumn.Name = "currentDataGridViewTextBoxColumn";
                this.currentDataGridViewTextBoxColumn.ReadOnly = true;
                // 
                // errorflatBindingSource
                // 
                this.errorflatBindingSource.DataMember = "error_flat";
                this.errorflatBindingSource.DataSource = this._error_list_flat;
                // 
                // _error_list_flat
                // 
                this._error_list_flat.DataSetName = "error_list_flat";
                this._error_list_flat.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
                // 
                // panel1
                // 
                this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
                this.panel1.BackColor = System.Drawing.SystemColors.ButtonShadow;
                this.panel1.Controls.Add(this.button_load_error_list);
                this.panel1.Controls.Add(this.button_show_hide_error_list);
                this.panel1.Location = new System.Drawing.Point(7, 9);
                this.panel1.Name = "panel1";
                this.panel1.Size = new System.Drawing.Size(545, 25);
                this.panel1.TabIndex = 8;
                // 
                // button_load_error_list
                // 
                this.button_load_error_list.Enabled = false;
                this.button_load_error_list.Location = new System.Drawing.Point(89, 1);
                this.button_load_error_list.Name = "button_load_error_list";
                this.button_load_error_list.Size = new System.Drawing.Size(82, 23);
                this.button_load_error_list.TabIndex = 5;
                this.button_load_error_list.Text = "load";
                this.button_load_error_list.UseVisualStyleBackColor = true;
                this.button_load_error_list.Visible = false;
                this.button_load_error_list.Click += new System.EventHandler(this.button_load_error_list_Click);
                // 
                // button_show_hide_error_list
                // 
                this.button_show_hide_error_list.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
                this.button_show_hide_error_list.FlatStyle = System.Windows.Forms.FlatStyle.System;
                this.button_show_hide_error_list.Location = new System.Drawing.Point(449, 6);
                this.button_show_hide_error_list.Name = "button_show_hide_error_list";
                this.button_show_hide_error_list.Size = new System.Drawing.Size(91, 15);
                this.button_show_hide_error_list.TabIndex = 4;
                this.button_show_hide_error_list.Text = "Show/Hide";
                this.button_show_hide_error_list.UseVisualStyleBackColor = true;
                this.button_show_hide_error_list.Click += new System.EventHandler(this.button_show_hide_error_list_Click_1);
                // 
                // label2
                // 
                this.label2.AutoSize = true;
                this.label2.Location = new System.Drawing.Point(15, 15);
                this.label2.Name = "label2";
                this.label2.Size = new System.Drawing.Size(48, 13);
                this.label2.TabIndex = 6;
                this.label2.Text = "Error List";
                // 
                // errorListPanelMngr
                // 
                this.Controls.Add(this.label2);
                this.Controls.Add(this.dataGridView_error_list);
                this.Controls.Add(this.panel1);
                this.Name = "errorListPanelMngr";
                this.Size = new System.Drawing.Size(559, 327);
                this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.mouseMove);
                this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.mouseUp);
                ((System.ComponentModel.ISupportInitialize)(this.dataGridView_error_list)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.errorflatBindingSource)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this._error_list_flat)).EndInit();
                this.panel1.ResumeLayout(false);
                this.ResumeLayout(false);
                this.PerformLayout();

            }
            #endregion

            private void mouseMove(object sender, MouseEventArgs e)
            {
                if(this.Capture){
                    int h = this.Height - e.Y;
                    if(h < _min_y || h > this.Parent.Height - _parentPanelTop_offset)return;
                    this.Height = h;
                    return;
                }

                if(e.Y == 0 || e.Y > _capture_line_y){
                    this.Cursor = Cursors.Arrow;
                }else{
                    this.Cursor = Cursors.HSplit;
                }
            }

            private void mouseUp(object sender, MouseEventArgs e)
            {
                this.Cursor = Cursors.Arrow;
            }

            private void button_show_hide_error_list_Click_1(object sender, EventArgs e)
            {
                if(this.Height > _min_y){
                    _show_y = this.Height;
                    this.Height = _min_y;
                }else{
                    this.Height = _show_y;
                }

            }

            public void LoadXML(string xml)
            {

                byte[] buf = System.Text.Encoding.UTF8.GetBytes(xml);
                System.IO.MemoryStream stream = new System.IO.MemoryStream(buf);

                XmlSerializer deserializer = new XmlSerializer(typeof(Result));
                _result = (Result)deserializer.Deserialize(stream);

                stream.Close();

                _error_list_flat.Clear();

                error_list_flat ds = this._error_list_flat;
                DataTable table = ds.Tables["error_flat"];

                foreach (object item in (_result.Items ?? new object[0]))
                {
                    ResultType result_type = item as ResultType;
                    if (result_type == null)
                        continue;

                    if (result_type.error != null)
                    {
                        foreach (error err in result_type.error)
                        {
                            DataRow row = table.NewRow();
                            row["type"] = result_type.name;
                            row["code"] = err.code;
                            row["expected"] = err.expected;
                            row["current"] = err.current;

                            table.Rows.Add(row);
                        }
                    }

                    if (result_type.property != null)
                    {
                        foreach (ResultTypeProperty property in result_type.property)
                        {
                            foreach (error err in property.error)
                            {
                              

                                DataRow row = table.NewRow();

                                row["type"] = result_type.name;
                                row["property"] = property.name;
                                row["code"] = err.code;
                                row["expected"] = err.expected;
                                row["current"] = err.current;

                                table.Rows.Add(row);

                              
                            }
                        }
                    }
                }

            }

            public void Clear()
            {
                _error_list_flat.error_flat.Clear();
            }

            private void dataGridView_error_list_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
            {
                if (e.RowIndex < 0)
                    return;
                WscEditor.ErrorLookup.Lookup(
                    (string) this.dataGridView_error_list.Rows[e.RowIndex].Cells[0].Value,
                    this.dataGridView_error_list.Rows[e.RowIndex].Cells[1].Value as string
                );
            }

            public error_list_flat ErrorList{
                get{
                    return this._error_list_flat;
                }
            }

            public ErrorCode[] GetPropertyErrors(string typeName, string propName){
                System.Collections.ArrayList list = new System.Collections.ArrayList(0);
                string prop;
                foreach(error_list_flat.error_flatRow row in this._error_list_flat.error_flat.Rows){
                    prop = null;
                    try{
                        prop = row.property;
                    }catch(StrongTypingException)
                    {
                        continue;
                    }
                    if(
                        row.type == typeName &&
                        prop != null &&
                        row.property == propName
                        ){
                        list.Add((ErrorCode)Convert.ToInt32(row.code, CultureInfo.InvariantCulture));
                    }
                }
                return (ErrorCode[])list.ToArray(typeof(ErrorCode));
            }

            public ErrorCode[] GetTypeErrors(string typeName){
                System.Collections.ArrayList list = new System.Collections.ArrayList(0);
                foreach(error_list_flat.error_flatRow row in this._error_list_flat.error_flat.Rows){
                    if(row.type == typeName){
                        list.Add((ErrorCode)Convert.ToInt32(row.code, CultureInfo.InvariantCulture));
                    }
                }
                return (ErrorCode[])list.ToArray(typeof(ErrorCode));
            }

            private void button_load_error_list_Click(object sender, EventArgs e)
            {
                this.LoadXML("");
            }
            private class StatusCell : DataGridViewImageCell
            {
                public StatusCell()
                {
                    this.ImageLayout = DataGridViewImageCellLayout.Normal;
                }

                protected override object GetFormattedValue(Object value, 
    int rowIndex, ref DataGridViewCellStyle cellStyle,
    System.ComponentModel.TypeConverter valueTypeConverter,
    System.ComponentModel.TypeConverter formattedValueTypeConverter,
    DataGridViewDataErrorContexts context)
                {

                    string imgFile = "el_NotExists.gif";

                    ErrorCode ecode = ErrorCode.NotExists;

                    StatusColumn col = this.OwningColumn as StatusColumn;
                    if (col != null)
                        ecode = col.DefaultStatus;

                    if (value is ErrorCode || value is int || value is string)
                        ecode = (ErrorCode)Convert.ToInt16(value, CultureInfo.InvariantCulture);

                    imgFile = (string)errorCodeToImage[ecode];

                    Assembly a = Assembly.GetExecutingAssembly();
                    string codebase = a.CodeBase;
                    string aDirectory = codebase.Replace(a.ManifestModule.Name, "");

                    Image image = ImageLoader.VaultFileCellImageLoader.GetImageA(aDirectory + "/icons/" + imgFile);

                    cellStyle.Alignment = DataGridViewContentAlignment.TopCenter;

                    this.Tag = Convert.ToInt16(value, CultureInfo.InvariantCulture);

                    return image;

                }

            }

            internal class StatusColumn : DataGridViewColumn
            {
                private ErrorCode m_DefaultStatus = ErrorCode.NotExists;

                public StatusColumn() : base(new StatusCell())

                {

                }

                public ErrorCode DefaultStatus
                {
                    get
                    {
                        return this.m_DefaultStatus;
                    }
                    set
                    {
                        this.m_DefaultStatus = value;
                    }
                }

                public override object Clone()
                {
                    StatusColumn col = base.Clone() as StatusColumn;
                    col.DefaultStatus = this.m_DefaultStatus;
                    return col;
                }

                // Override inherited Column CellTemplate Property


                public override DataGridViewCell CellTemplate
                {
                    get
                    {
                        return base.CellTemplate;
                    }
                    set
                    {
                        // Ensure that the cell used for the template is a StatusCell.
                        if (value == null ||
                            !(value is StatusCell))
                        {
                            throw new ArgumentException("Invalid cell type, StatusColumns can only contain StatusCells");
                        }
                    }
                }
            }
        }
    }
}
