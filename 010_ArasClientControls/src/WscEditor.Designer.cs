namespace Aras.Client.Controls
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;


	#region WscEditor
	/// <summary>
	/// Provide a editor of WSC data.
	/// </summary>
	public partial class WscEditor : UserControl
	{
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		private void InitializeComponent()
		{
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Aras.Client.Controls.WscEditor));
        this.panel1 = new System.Windows.Forms.Panel();
        this.splitterBetweenTreeAndList = new System.Windows.Forms.Splitter();
        this.panel_left = new System.Windows.Forms.Panel();
        this.button_fixConfig = new System.Windows.Forms.Button();
        this.button_validate = new System.Windows.Forms.Button();
        this.button_delete = new System.Windows.Forms.Button();
        this.imageList1 = new System.Windows.Forms.ImageList(this.components);
        this.button_save = new System.Windows.Forms.Button();
        this.textBox_ItemType = new System.Windows.Forms.TextBox();
        this.textBox_typeAlias = new System.Windows.Forms.TextBox();
        this.label_type_alias = new System.Windows.Forms.Label();
        this.button_addToTopLevel = new System.Windows.Forms.Button();
        this.label1 = new System.Windows.Forms.Label();
        this.innovatorTypesTreeView = new System.Windows.Forms.TreeView();
        this.panel_right = new System.Windows.Forms.Panel();
        this.propertiesActionsTabControl = new System.Windows.Forms.TabControl();
        this.propertiesTabPage = new System.Windows.Forms.TabPage();
        this.label2 = new System.Windows.Forms.Label();
        this.textBox_propertyAlias = new System.Windows.Forms.TextBox();
        this.treeView_properties = new System.Windows.Forms.TreeView();
        this.CheckBox_ShowSystemProperties = new System.Windows.Forms.CheckBox();
        this.actionsTabPage = new System.Windows.Forms.TabPage();
        this.button_AddAction = new System.Windows.Forms.Button();
        this.button_FindCustomAction = new System.Windows.Forms.Button();
        this.textBox_CustomAction = new System.Windows.Forms.TextBox();
        this.label_AddCustomAction = new System.Windows.Forms.Label();
        this.actionsListBox = new System.Windows.Forms.CheckedListBox();
        this._errorListPanelMngr = new Aras.Client.Controls.error_list.errorListPanelMngr();
        this.panel1.SuspendLayout();
        this.panel_left.SuspendLayout();
        this.panel_right.SuspendLayout();
        this.propertiesActionsTabControl.SuspendLayout();
        this.propertiesTabPage.SuspendLayout();
        this.actionsTabPage.SuspendLayout();
        this.SuspendLayout();
        // 
        // panel1
        // 
        this.panel1.BackColor = System.Drawing.SystemColors.Window;
        this.panel1.Controls.Add(this.splitterBetweenTreeAndList);
        this.panel1.Controls.Add(this.panel_left);
        this.panel1.Controls.Add(this.panel_right);
        this.panel1.Controls.Add(this._errorListPanelMngr);
        this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.panel1.Location = new System.Drawing.Point(0, 0);
        this.panel1.Name = "panel1";
        this.panel1.Size = new System.Drawing.Size(576, 424);
        this.panel1.TabIndex = 4;
        // 
        // splitterBetweenTreeAndList
        // 
        this.splitterBetweenTreeAndList.BackColor = System.Drawing.SystemColors.Window;
        this.splitterBetweenTreeAndList.Dock = System.Windows.Forms.DockStyle.Right;
        this.splitterBetweenTreeAndList.Location = new System.Drawing.Point(221, 0);
        this.splitterBetweenTreeAndList.Name = "splitterBetweenTreeAndList";
        this.splitterBetweenTreeAndList.Size = new System.Drawing.Size(3, 303);
        this.splitterBetweenTreeAndList.TabIndex = 6;
        this.splitterBetweenTreeAndList.TabStop = false;
        // 
        // panel_left
        // 
        this.panel_left.Controls.Add(this.button_fixConfig);
        this.panel_left.Controls.Add(this.button_validate);
        this.panel_left.Controls.Add(this.button_delete);
        this.panel_left.Controls.Add(this.button_save);
        this.panel_left.Controls.Add(this.textBox_ItemType);
        this.panel_left.Controls.Add(this.textBox_typeAlias);
        this.panel_left.Controls.Add(this.label_type_alias);
        this.panel_left.Controls.Add(this.button_addToTopLevel);
        this.panel_left.Controls.Add(this.label1);
        this.panel_left.Controls.Add(this.innovatorTypesTreeView);
        this.panel_left.Dock = System.Windows.Forms.DockStyle.Fill;
        this.panel_left.Location = new System.Drawing.Point(0, 0);
        this.panel_left.Name = "panel_left";
        this.panel_left.Size = new System.Drawing.Size(224, 303);
        this.panel_left.TabIndex = 4;
        // 
        // button_fixConfig
        // 
        this.button_fixConfig.Enabled = false;
        this.button_fixConfig.Location = new System.Drawing.Point(135, 8);
        this.button_fixConfig.Name = "button_fixConfig";
        this.button_fixConfig.Size = new System.Drawing.Size(75, 23);
        this.button_fixConfig.TabIndex = 11;
        this.button_fixConfig.Text = "Fix config";
        this.button_fixConfig.UseVisualStyleBackColor = true;
        this.button_fixConfig.Visible = false;
        this.button_fixConfig.Click += new System.EventHandler(this.button_fixConfig_Click);
        // 
        // button_validate
        // 
        this.button_validate.Enabled = false;
        this.button_validate.Location = new System.Drawing.Point(120, 79);
        this.button_validate.Name = "button_validate";
        this.button_validate.Size = new System.Drawing.Size(75, 23);
        this.button_validate.TabIndex = 10;
        this.button_validate.Text = "Validate";
        this.button_validate.UseVisualStyleBackColor = true;
        this.button_validate.Visible = false;
        this.button_validate.Click += new System.EventHandler(this.button_validate_Click);
        // 
        // button_delete
        // 
        this.button_delete.ImageIndex = 2;
        this.button_delete.ImageList = this.imageList1;
        this.button_delete.Location = new System.Drawing.Point(104, 8);
        this.button_delete.Name = "button_delete";
        this.button_delete.Size = new System.Drawing.Size(24, 24);
        this.button_delete.TabIndex = 9;
        this.button_delete.Click += new System.EventHandler(this.button_delete_Click);
        // 
        // imageList1
        // 
        this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
        this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
        this.imageList1.Images.SetKeyName(0, "");
        this.imageList1.Images.SetKeyName(1, "");
        this.imageList1.Images.SetKeyName(2, "");
        this.imageList1.Images.SetKeyName(3, "");
        // 
        // button_save
        // 
        this.button_save.Enabled = false;
        this.button_save.Location = new System.Drawing.Point(120, 48);
        this.button_save.Name = "button_save";
        this.button_save.Size = new System.Drawing.Size(75, 24);
        this.button_save.TabIndex = 8;
        this.button_save.Text = "Save";
        this.button_save.Visible = false;
        this.button_save.Click += new System.EventHandler(this.button_save_Click);
        // 
        // textBox_ItemType
        // 
        this.textBox_ItemType.Enabled = false;
        this.textBox_ItemType.Location = new System.Drawing.Point(16, 48);
        this.textBox_ItemType.Name = "textBox_ItemType";
        this.textBox_ItemType.Size = new System.Drawing.Size(100, 20);
        this.textBox_ItemType.TabIndex = 6;
        this.textBox_ItemType.Text = "Permission";
        this.textBox_ItemType.Visible = false;
        // 
        // textBox_typeAlias
        // 
        this.textBox_typeAlias.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
        this.textBox_typeAlias.Location = new System.Drawing.Point(72, 271);
        this.textBox_typeAlias.Name = "textBox_typeAlias";
        this.textBox_typeAlias.Size = new System.Drawing.Size(144, 20);
        this.textBox_typeAlias.TabIndex = 5;
        this.textBox_typeAlias.TextChanged += new System.EventHandler(this.textBox_typeAlias_TextChanged);
        // 
        // label_type_alias
        // 
        this.label_type_alias.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
        this.label_type_alias.Location = new System.Drawing.Point(8, 271);
        this.label_type_alias.Name = "label_type_alias";
        this.label_type_alias.Size = new System.Drawing.Size(64, 23);
        this.label_type_alias.TabIndex = 4;
        this.label_type_alias.Text = "Type Alias :";
        // 
        // button_addToTopLevel
        // 
        this.button_addToTopLevel.ImageIndex = 0;
        this.button_addToTopLevel.ImageList = this.imageList1;
        this.button_addToTopLevel.Location = new System.Drawing.Point(72, 8);
        this.button_addToTopLevel.Name = "button_addToTopLevel";
        this.button_addToTopLevel.Size = new System.Drawing.Size(24, 24);
        this.button_addToTopLevel.TabIndex = 3;
        this.button_addToTopLevel.Click += new System.EventHandler(this.button_addToTopLevel_Click);
        // 
        // label1
        // 
        this.label1.Location = new System.Drawing.Point(8, 16);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(64, 16);
        this.label1.TabIndex = 2;
        this.label1.Text = "Item Types";
        // 
        // innovatorTypesTreeView
        // 
        this.innovatorTypesTreeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
        this.innovatorTypesTreeView.CheckBoxes = true;
        this.innovatorTypesTreeView.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Regular | System.Drawing.FontStyle.Bold))), System.Drawing.GraphicsUnit.Point, ((byte)(204)));
        this.innovatorTypesTreeView.Location = new System.Drawing.Point(8, 40);
        this.innovatorTypesTreeView.Name = "innovatorTypesTreeView";
        this.innovatorTypesTreeView.Size = new System.Drawing.Size(208, 223);
        this.innovatorTypesTreeView.TabIndex = 1;
        this.innovatorTypesTreeView.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.innovatorTypesTreeView_AfterCheck);
        this.innovatorTypesTreeView.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.innovatorTypesTreeView_AfterCollapse);
        this.innovatorTypesTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.innovatorTypesTreeView_AfterSelect);
        this.innovatorTypesTreeView.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.innovatorTypesTreeView_BeforeCheck);
        this.innovatorTypesTreeView.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.innovatorTypesTreeView_AfterExpand);
        // 
        // panel_right
        // 
        this.panel_right.Controls.Add(this.propertiesActionsTabControl);
        this.panel_right.Dock = System.Windows.Forms.DockStyle.Right;
        this.panel_right.Location = new System.Drawing.Point(224, 0);
        this.panel_right.Name = "panel_right";
        this.panel_right.Size = new System.Drawing.Size(352, 303);
        this.panel_right.TabIndex = 5;
        // 
        // propertiesActionsTabControl
        // 
        this.propertiesActionsTabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
        this.propertiesActionsTabControl.Controls.Add(this.propertiesTabPage);
        this.propertiesActionsTabControl.Controls.Add(this.actionsTabPage);
        this.propertiesActionsTabControl.Location = new System.Drawing.Point(0, 8);
        this.propertiesActionsTabControl.Name = "propertiesActionsTabControl";
        this.propertiesActionsTabControl.SelectedIndex = 0;
        this.propertiesActionsTabControl.Size = new System.Drawing.Size(344, 287);
        this.propertiesActionsTabControl.TabIndex = 3;
        // 
        // propertiesTabPage
        // 
        this.propertiesTabPage.BackColor = System.Drawing.SystemColors.Window;
        this.propertiesTabPage.Controls.Add(this.label2);
        this.propertiesTabPage.Controls.Add(this.textBox_propertyAlias);
        this.propertiesTabPage.Controls.Add(this.treeView_properties);
        this.propertiesTabPage.Controls.Add(this.CheckBox_ShowSystemProperties);
        this.propertiesTabPage.Location = new System.Drawing.Point(4, 22);
        this.propertiesTabPage.Name = "propertiesTabPage";
        this.propertiesTabPage.Size = new System.Drawing.Size(336, 261);
        this.propertiesTabPage.TabIndex = 0;
        this.propertiesTabPage.Text = "Properties";
        // 
        // label2
        // 
        this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
        this.label2.AutoSize = true;
        this.label2.Location = new System.Drawing.Point(10, 236);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(77, 13);
        this.label2.TabIndex = 8;
        this.label2.Text = "Property Alias :";
        // 
        // textBox_propertyAlias
        // 
        this.textBox_propertyAlias.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
        this.textBox_propertyAlias.Enabled = false;
        this.textBox_propertyAlias.Location = new System.Drawing.Point(93, 233);
        this.textBox_propertyAlias.Name = "textBox_propertyAlias";
        this.textBox_propertyAlias.Size = new System.Drawing.Size(234, 20);
        this.textBox_propertyAlias.TabIndex = 7;
        this.textBox_propertyAlias.TextChanged += new System.EventHandler(this.textBox_propertyAlias_TextChanged);
        // 
        // treeView_properties
        // 
        this.treeView_properties.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
        this.treeView_properties.CheckBoxes = true;
        this.treeView_properties.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
        this.treeView_properties.Location = new System.Drawing.Point(8, 32);
        this.treeView_properties.Name = "treeView_properties";
        this.treeView_properties.Size = new System.Drawing.Size(320, 191);
        this.treeView_properties.TabIndex = 6;
        this.treeView_properties.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeView_properties_AfterCheck);
        this.treeView_properties.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_properties_AfterSelect);
        this.treeView_properties.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView_properties_BeforeCheck);
        // 
        // CheckBox_ShowSystemProperties
        // 
        this.CheckBox_ShowSystemProperties.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.CheckBox_ShowSystemProperties.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
        this.CheckBox_ShowSystemProperties.Location = new System.Drawing.Point(184, 8);
        this.CheckBox_ShowSystemProperties.Name = "CheckBox_ShowSystemProperties";
        this.CheckBox_ShowSystemProperties.Size = new System.Drawing.Size(144, 24);
        this.CheckBox_ShowSystemProperties.TabIndex = 5;
        this.CheckBox_ShowSystemProperties.Text = "Show System";
        this.CheckBox_ShowSystemProperties.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        this.CheckBox_ShowSystemProperties.CheckedChanged += new System.EventHandler(this.CheckBox_ShowSystemProperties_CheckedChanged);
        // 
        // actionsTabPage
        // 
        this.actionsTabPage.BackColor = System.Drawing.SystemColors.Window;
        this.actionsTabPage.Controls.Add(this.button_AddAction);
        this.actionsTabPage.Controls.Add(this.button_FindCustomAction);
        this.actionsTabPage.Controls.Add(this.textBox_CustomAction);
        this.actionsTabPage.Controls.Add(this.label_AddCustomAction);
        this.actionsTabPage.Controls.Add(this.actionsListBox);
        this.actionsTabPage.Location = new System.Drawing.Point(4, 22);
        this.actionsTabPage.Name = "actionsTabPage";
        this.actionsTabPage.Size = new System.Drawing.Size(336, 261);
        this.actionsTabPage.TabIndex = 1;
        this.actionsTabPage.Text = "Actions";
        // 
        // button_AddAction
        // 
        this.button_AddAction.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.button_AddAction.Location = new System.Drawing.Point(293, 229);
        this.button_AddAction.Name = "button_AddAction";
        this.button_AddAction.Size = new System.Drawing.Size(35, 23);
        this.button_AddAction.TabIndex = 4;
        this.button_AddAction.Text = "Add";
        this.button_AddAction.UseVisualStyleBackColor = true;
        this.button_AddAction.Click += new System.EventHandler(this.button_AddAction_Click);
        // 
        // button_FindCustomAction
        // 
        this.button_FindCustomAction.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.button_FindCustomAction.Location = new System.Drawing.Point(262, 229);
        this.button_FindCustomAction.Name = "button_FindCustomAction";
        this.button_FindCustomAction.Size = new System.Drawing.Size(24, 23);
        this.button_FindCustomAction.TabIndex = 3;
        this.button_FindCustomAction.Text = "...";
        this.button_FindCustomAction.Click += new System.EventHandler(this.button_FindCustomAction_Click);
        // 
        // textBox_CustomAction
        // 
        this.textBox_CustomAction.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
        this.textBox_CustomAction.Location = new System.Drawing.Point(112, 231);
        this.textBox_CustomAction.Name = "textBox_CustomAction";
        this.textBox_CustomAction.Size = new System.Drawing.Size(144, 20);
        this.textBox_CustomAction.TabIndex = 2;
        // 
        // label_AddCustomAction
        // 
        this.label_AddCustomAction.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
        this.label_AddCustomAction.Location = new System.Drawing.Point(8, 234);
        this.label_AddCustomAction.Name = "label_AddCustomAction";
        this.label_AddCustomAction.Size = new System.Drawing.Size(104, 23);
        this.label_AddCustomAction.TabIndex = 1;
        this.label_AddCustomAction.Text = "Add Custom Action:";
        // 
        // actionsListBox
        // 
        this.actionsListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
        this.actionsListBox.Location = new System.Drawing.Point(8, 8);
        this.actionsListBox.Name = "actionsListBox";
        this.actionsListBox.Size = new System.Drawing.Size(320, 199);
        this.actionsListBox.TabIndex = 0;
        this.actionsListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.actionsListBox_ItemCheck);
        // 
        // _errorListPanelMngr
        // 
        this._errorListPanelMngr.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this._errorListPanelMngr.Dock = System.Windows.Forms.DockStyle.Bottom;
        this._errorListPanelMngr.Location = new System.Drawing.Point(0, 303);
        this._errorListPanelMngr.Name = "_errorListPanelMngr";
        this._errorListPanelMngr.Size = new System.Drawing.Size(576, 121);
        this._errorListPanelMngr.TabIndex = 5;
        // 
        // WscEditor
        // 
        this.Controls.Add(this.panel1);
        this.Name = "WscEditor";
        this.Size = new System.Drawing.Size(576, 424);
        this.panel1.ResumeLayout(false);
        this.panel_left.ResumeLayout(false);
        this.panel_left.PerformLayout();
        this.panel_right.ResumeLayout(false);
        this.propertiesActionsTabControl.ResumeLayout(false);
        this.propertiesTabPage.ResumeLayout(false);
        this.propertiesTabPage.PerformLayout();
        this.actionsTabPage.ResumeLayout(false);
        this.actionsTabPage.PerformLayout();
        this.ResumeLayout(false);

		}
	}
	#endregion
}
