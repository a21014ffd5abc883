/*
 * Loads a project schedule from XML, either inline or from a URI, into a Project model of nested
 * WBS groups and tasks, and shows it as a tree grid, a splitter and a Gantt chart side by side.
 * Load drives everything in a fixed order: root-level display settings, then WBS nodes and tasks
 * recursively, then predecessor links, then the grid from the table element, and only then the
 * chart and the layout. Grid clicks, cell edits and menu events are forwarded to COM-visible
 * events. Grid scrolling and node expand/collapse keep the chart aligned with the grid rows.
 * Printing tiles the combined grid, splitter and chart image across pages, with the page grid
 * worked out in BeginPrint and each tile drawn in PrintPage.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using Aras.Printing;
using Aras.Net;

namespace Aras.Client.Controls
{
	using GridMenuClickDelegate = GridContainer.GridMenuClickDelegate;
	using GridClickDelegate = GridContainer.GridClickDelegate;
	using GridEditCellDelegate = GridContainer.GridEditCellDelegate;
	using GridMenuInitDelegate = GridContainer.GridMenuInitDelegate;

    /// <summary>
    /// The COM attributes let COM hosts receive this control's events through
    /// IProjectTreeComEvents; ClassInterfaceType.None means COM clients see only the explicitly
    /// implemented interfaces, not a generated class interface.
    /// </summary>
    [ComVisible(true), ComSourceInterfaces(typeof(IProjectTreeComEvents)), ClassInterface(ClassInterfaceType.None)]
	public class ProjectTree : UserControl, IProjectTreeComIncoming, IPrintable
	{
		
		/// <summary>
		/// Format used to parse task start and end dates; Load resets it on every call and replaces
		/// it with the root's input-date-format value when one is present.
		/// </summary>
		private const string default_input_date_format = "MM/dd/yy";		
		private const string default_display_date_format = "MM/dd/yy";
		/// <summary>
		/// Eight comma-separated titles, matching the eight cells PopulateSubTasks builds per task
		/// row.
		/// </summary>
		private const string default_column_titles = "Task,N,Pred,Assigned,Start Date,End Date,Duration,Progress";
		/// <summary>
		/// When the titles set from the XML report a GetColumnTitles().Length other than this, Load
		/// restores default_column_titles.
		/// </summary>
		private const int default_column_titles_size = 8;
		private const string icon_wbs = "icons/Project/16x16_WBS.gif";
		private const string icon_activity = "icons/Project/16x16_Activity.gif";
		private const string icon_milestone = "icons/Project/16x16_Milestone.gif";
		/// <summary>
		/// Width in pixels of the splitter; the print code uses the literal 9 for the same band.
		/// </summary>
		private const int splitterWidth = 9;

		/// <summary>
		/// Backing delegates for the public events; each stays null until something subscribes, and
		/// the forwarding handlers check for null before invoking.
		/// </summary>
		private OnStartHandler OnStartVar;
		private OnTaskChangedHandler OnTaskChangedVar;
		private GridClickDelegate GridClickVar;
		private GridEditCellDelegate GridEditCellVar;		
		private GridMenuClickDelegate GridMenuClickVar;
		private GridMenuInitDelegate GridMenuInitVar;

		private Project project;
		private TreeContainer tree_container;
		private TreeGridContainer treegrid;
		private GanttChart ganttchart;
		private ProjectSplitter splitter;
		/// <summary>
		/// Row counter that CreateTree resets and PopulateTree/PopulateSubTasks increment.
		/// </summary>
		private int RowsCount;

        public event OnStartHandler OnStart
        {
            // Synchronized accessors lock on the instance, so concurrent subscribe and unsubscribe
            // calls cannot lose a handler in the delegate combine.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { OnStartVar += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { OnStartVar -= value; }
        }

        public event OnTaskChangedHandler OnTaskChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { OnTaskChangedVar += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { OnTaskChangedVar -= value; }
        }
		#region IProjectTreeComIncoming Members

        public event GridClickDelegate GridClick
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { GridClickVar += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { GridClickVar -= value; }
        }

        public event GridEditCellDelegate GridEditCell
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { GridEditCellVar += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { GridEditCellVar -= value; }
        }

        public event GridMenuClickDelegate GridMenuClick
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { GridMenuClickVar += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { GridMenuClickVar -= value; }
        }

        public event GridMenuInitDelegate GridMenuInit
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { GridMenuInitVar += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { GridMenuInitVar -= value; }
        }

		/// <summary>
		/// Source passed to Load from OnLoad, so it must be set before the control is loaded;
		/// setting it later has no effect until Load is called again.
		/// </summary>
		private string XMLVar;
        public string XML
        {
            get { return XMLVar; }
            set { XMLVar = value; }
        }

		/// <summary>
		/// Separator placed between the cells of a task row in PopulateSubTasks.
		/// </summary>
		private string DELIMVar = "|";
		public string DELIM
		{
			get { return DELIMVar; }
			set { DELIMVar = value; }
		}

		private string input_date_format = default_input_date_format;
		/// <summary>
		/// Separator for row IDs; its first character is also what GetVisibleItemsCount splits on.
		/// </summary>
		private string id_delim = ",";

        /// <summary>
        /// Discards the previous project, chart, grid and all child controls before parsing, so
        /// calling it again fully rebuilds the control.
        /// </summary>
        public void Load(string xml)
		{
			project = null;
			ganttchart = null;
			treegrid = null;
			input_date_format = default_input_date_format;
			this.Controls.Clear();
			
			// Null or empty input leaves an empty control with project, treegrid and ganttchart
			// all null.
			if ( xml == null || xml.Length == 0 ) return;

			XmlDocument doc = WindowsAuthenticationHelper.CreateXmlDocument();
			// Text starting with '<' is parsed as inline XML; anything else is treated as a URI
			// relative to the application base and downloaded.
			if ( xml.StartsWith("<") )
				doc.LoadXml(xml);
			else
			{
				String s = (new Uri(InternalUtils.ApplicationBaseUri, xml)).AbsoluteUri;
					doc.Load(s);
			}

			XmlNode root = doc.SelectSingleNode("/project");

			// Without a project root element the method stops here, leaving project null.
			if ( root == null )	return;

			// Read before any task is loaded because GetDateTimeNodeValue parses dates with
			// input_date_format.
			input_date_format = GetNodeValue(root, "input-date-format", 
				default_input_date_format);
			project = new Project();
						
			// ganttchart is still null at this point, so only the project receives the delta and
			// SetupHeaderHeight returns early.
			SetDelta(GetNodeValue(root,"delta"));
			Color c = GetColorNodeValue(root,"bg-color", Color.White);
			project.SetBackgroundColor(ref c);

			c = GetColorNodeValue(root,"color", Color.DarkGray);
			project.SetColor(ref c);

			c = GetColorNodeValue(root,"grid-color", Color.DarkGray);
			project.SetGridColor(ref c);

			c = GetColorNodeValue(root,"week-color", Color.LightGray);
			project.SetWeekendColor(ref c);

			c = GetColorNodeValue(root,"dependency-color", Color.Blue);
			project.SetDependencyColor(ref c);

			c = GetColorNodeValue(root,"bar-color", Color.DarkGray);
			project.SetBarColor(ref c);

			c = GetColorNodeValue(root,"progress-color", Color.Blue);
			project.SetProgressColor(c);
			
			project.SetFont(GetFontNodeValue(root,"font"));
			this.BackColor = project.GetBackgroundColor();

			project.SetCalendarFont(GetFontNodeValue(root,"calendar-font"));
			String display_date_format = GetNodeValue(root,"display-date-format", 
				default_display_date_format);			
			project.SetCalendarFormat(display_date_format);

			c = GetColorNodeValue(root,"calendar-color", Color.Black);
			project.SetCalendarColor(ref c);

			String _column_titles = GetNodeValue(root,"column-titles",
				default_column_titles);
			project.SetColumnTitles(_column_titles);
			
			// If the column-titles value doesn't yield the expected count, the defaults replace it
			// instead of leaving a mismatched header.
			if ( project.GetColumnTitles().Length != default_column_titles_size )
				project.SetColumnTitles(default_column_titles);

			// Every task must exist before predecessors are resolved, because LoadPredecessors
			// looks tasks up by number across the whole project.
			LoadSubWbs(root, null);
			LoadPredecessors(project.GetAllWbs());
			// Changes made while loading are not reported; later ones raise OnTaskChanged.
			project.TaskChanged = new OnTaskChangedHandler(project_TaskChanged);

			// The grid must exist before the chart and InitializeComponent, which hands treegrid
			// to TreeContainer and reads its header height; a missing table element gives a null
			// here and CreateTree throws on OuterXml.
			CreateTree((XmlElement)root.SelectSingleNode("table"));

			ganttchart = new GanttChart(this);
			InitializeComponent();
		}

		// returns string of format: ,id,id,...,id, with leading and trailing delimiter
		public string GetVisibleItemsIds() 
		{
			return id_delim + ((GridContainer)treegrid).GetVisibleItemIDs(id_delim) + id_delim;
		}

		internal TreeGridContainer TreeGrid { get {return treegrid;} }

		internal GanttChart GanttChart { get {return ganttchart; } }

		/// <summary>
		/// For grid IDs "a,b", the wrapped string ",a,b," splits into four parts, and subtracting
		/// the two empty ends gives 2.
		/// </summary>
		internal int GetVisibleItemsCount()
		{
			String ids = GetVisibleItemsIds();
			return ids.Split(new char[] {id_delim[0]}).Length - 2;
		}

		/// <summary>
		/// Wrapping the ID in delimiters prevents partial matches: ",1," is not found in ",12,3,",
		/// although a bare "1" would be.
		/// </summary>
		public bool IsWbsVisible(String visibleItems, Wbs wbs)
		{
			String uid = id_delim + rowId4Wbs(wbs) + id_delim;
			return ( visibleItems.IndexOf( uid ) > -1 );			
		}

		public bool IsTaskVisible(String visibleItems, Task t)
		{
			String uid = id_delim + rowId4Task(t) + id_delim;
			return ( visibleItems.IndexOf( uid ) > -1 );			
		}
		#endregion

		/// <summary>
		/// Maps the case-insensitive names day, week, month, quarter and year to Times_Fields;
		/// null, blank or any other value (e.g. "hour") becomes DAY, and unknown names are also
		/// reported on standard error.
		/// </summary>
		public void SetDelta(String value) 
		{ 
			if ( value == null || value.Trim().Length == 0 ) value = "day";

			value = value.Trim().ToLower(System.Globalization.CultureInfo.InvariantCulture);

            Times_Fields fld = Times_Fields.DAY;
			if ( value == "day" )
				fld = Times_Fields.DAY;
			else if ( value == "week" )
			    fld= Times_Fields.WEEK;
			else if ( value == "month" )
				fld = Times_Fields.MONTH;
			else if ( value == "quarter" )
                fld = Times_Fields.QUARTER;
			else if ( value == "year" )
                fld = Times_Fields.YEAR;
			else
			{
			    fld = Times_Fields.DAY;

				Console.Error.WriteLine("setDelta: \"" + value 
					+ "\" is not supported. Defaults to \"day\".");
			}

			// The null checks allow calls before Load or after a Load that built nothing;
			// SetupHeaderHeight then re-aligns the tree header with the chart header.
			if(project  != null) project.SetDelta( fld);
			if(ganttchart  != null) ganttchart.SetDelta( fld);

			SetupHeaderHeight();
		}		

		public Project GetProject() { return project; }

		/// <summary>
		/// Sizes the spacer above the tree grid so grid rows line up with chart rows: a chart
		/// header of 40 and a grid header of 25 give a spacer of 15, and a negative difference is
		/// clamped to 0.
		/// </summary>
		void SetupHeaderHeight()
		{		
			if(ganttchart == null) return;
			int h = ganttchart.HeaderHeight - ((GridContainer)treegrid).HeaderHeight; 

			if(h<0) h = 0;
			tree_container.SetHeaderHeight(h);
		}

		/// <summary>
		/// Controls added later are docked first, so the tree container takes the left edge, the
		/// splitter sits to its right, and the Fill-docked chart takes the rest. The tree starts at
		/// half the control's current width, and SetupHeaderHeight runs only after tree_container
		/// exists because it writes to it.
		/// </summary>
		void InitializeComponent()
		{
			SuspendLayout();
			splitter = new ProjectSplitter();

			ganttchart.Dock = DockStyle.Fill;
			Controls.Add(ganttchart);

			splitter.Dock = DockStyle.Left;
			Controls.Add(splitter);

			tree_container = new TreeContainer(treegrid);
			Controls.Add(tree_container);

			tree_container.Width = this.Width/2;	

			SetupHeaderHeight();

			SetStyle(ControlStyles.Opaque, true);
			
			ResumeLayout();
		}

		void CreateTree(XmlElement tableElement)
		{
			// Builds the grid from the table element's markup and wires its events; the open/close
			// and scroll handlers keep the chart in step, and the rest forward to this control's
			// events.
			treegrid = new TreeGridContainer();
			((GridContainer)treegrid).InitXML(tableElement.OuterXml);		

			 
			((GridContainer)treegrid).GridClick += new GridClickDelegate(treegrid_GridClick);
			((GridContainer)treegrid).GridEditCell += new GridEditCellDelegate(treegrid_GridEditCell);
			((GridContainer)treegrid).GridMenuClick += new GridMenuClickDelegate(treegrid_GridMenuClick);
			((GridContainer)treegrid).GridMenuInit += new GridMenuInitDelegate(treegrid_GridMenuInit);
			treegrid.TreeGridOpenNode += new TreeGridContainer.TreeGridOpenNodeDelegate(treegrid_TreeGridOpenCloseNode);
			treegrid.TreeGridCloseNode += new TreeGridContainer.TreeGridCloseNodeDelegate(treegrid_TreeGridOpenCloseNode); 

			((GridContainer)treegrid).GridVScroll += new GridContainer.GridVScrollDelegate(treegrid_GridVScroll);

			// Reset here so a reload does not add to the previous project's row count.
			RowsCount = 0;
		}
		/// <summary>
		/// Shifts the chart by the negated grid offset so the chart rows scroll together with the
		/// grid rows.
		/// </summary>
		private void treegrid_GridVScroll(int y)
		{
			ganttchart.VerticalShift = -y;
		}


		/// <summary>
		/// XPath relative to CurrentNode; returns the InnerText of the first match, or null when
		/// nothing matches.
		/// </summary>
		String GetNodeValue(XmlNode CurrentNode, string NodeName)
		{
			XmlNode node = CurrentNode.SelectSingleNode(NodeName);

			if(node == null)  return null;
			return node.InnerText;
		}

		/// <summary>
		/// An element that is present but empty also falls back to DefaultValue.
		/// </summary>
		String GetNodeValue(XmlNode CurerntNode, string NodeName, string DefaultValue)
		{
			string s = GetNodeValue(CurerntNode, NodeName);
			if(s == null || s.Length == 0) s = DefaultValue;
			return s;
		}

		/// <summary>
		/// Missing, empty or whitespace-only values return DefaultColor; anything else goes to
		/// InternalUtils.StringToColor.
		/// </summary>
		Color GetColorNodeValue(XmlNode CurerntNode, string NodeName, Color DefaultColor)
		{
			string s = GetNodeValue(CurerntNode, NodeName);
			if(s == null || s.Trim().Length == 0) return DefaultColor;
			return InternalUtils.StringToColor(s);
		}

		/// <summary>
		/// With no node present the font is Helvetica, size 8, regular; each property can be given
		/// either as an attribute or as a child element.
		/// </summary>
		Font GetFontNodeValue(XmlNode CurrentNode, string NodeName)
		{
			String family = "Helvetica";
            int size= 8;
            FontStyle style = FontStyle.Regular;
			
			XmlNode node = CurrentNode.SelectSingleNode(NodeName);
			if(node != null) 
			{
				// The XPath union matches both forms; SelectSingleNode returns the first in
				// document order, and attributes come before children, so the attribute wins when
				// both exist.
				family = GetNodeValue(node, "@family | family", "Helvetica");
				String s = GetNodeValue(node, "@size | size", (8).ToString());
				// int.Parse throws on a non-integer size such as "8.5".
				size = int.Parse(s);

				// Only the exact text "1" turns a style on; "true" or "yes" leaves it off.
				s = GetNodeValue(node, "@bold | bold", "0" );
				if(s == "1") style |= FontStyle.Bold;

				s = GetNodeValue(node, "@italic | italic", "0" );
				if(s == "1") style |= FontStyle.Italic;

			}
			
			return new Font(family, size, style);
		}

		/// <summary>
		/// A missing node passes null to String2DateTimeJ, so callers check for text first, as
		/// LoadSubTask does.
		/// </summary>
		DateTime GetDateTimeNodeValue(XmlNode CurrentNode, string NodeName)
		{
            string strvalue = GetNodeValue(CurrentNode, NodeName);
			return InternalUtils.String2DateTimeJ(strvalue, input_date_format);
		}

		/// <summary>
		/// Counts rows depth-first: one per WBS, then its root tasks with their subtrees, then its
		/// sub-WBS. A WBS holding task A with children B and C, where A has a deliverable, counts 1
		/// + 1 (A) + 1 (deliverable) + 2 = 5.
		/// </summary>
		void PopulateTree(ArrayList allWbs, string pid)
		
		{	
			int count = allWbs.Count;
			for (int i = 0; i < count; ++i) 
			{
				Wbs wbs = (Wbs)allWbs[i];
				string id = rowId4Wbs(wbs);

				RowsCount ++;

				ArrayList tasks = wbs.GetTasks();
				int ntask = tasks.Count;
				for(int j = 0; j < ntask; j ++ )
				{
					Task x = (Task)tasks[j];
					// Only tasks without a parent task start a recursion, because child tasks are
					// reached through PopulateSubTasks and would otherwise be counted twice.
					if(x.GetParentTask() == null) PopulateSubTasks(x, id);
				}
				PopulateTree(wbs.GetSubWbs(), id);
			}
		}

		string rowId4Wbs(Wbs wbs) { return wbs.GetId(); }
		string rowId4Task(Task t) { return t.GetId(); }
		/// <summary>
		/// The "D:" prefix keeps a deliverable row's ID from equaling its task's ID: task "42"
		/// gives "D:42".
		/// </summary>
		string rowId4TaskDeliverable(Task t) { return "D:" + rowId4Task(t); }

		/// <summary>
		/// Replaces a null or empty cell value with the single-space literal, so every row keeps
		/// eight cells.
		/// </summary>
		string sp(String val)
		{
			if(val == null || val.Length == 0) return " "; // html space
			return val;
		}

		/// <summary>
		/// Builds the task's delimited row text in the order of the default column titles, showing
		/// " " for dates equal to GanttChart.DateTimeNull, then counts this task and recurses into
		/// its children.
		/// </summary>
		void PopulateSubTasks(Task x, string pid)
		{		
			string th = x.GetName() + DELIMVar;
			th += sp(x.GetNum()) + DELIMVar;
			th += sp(x.GetPredecessor()) + DELIMVar;
			th += sp(x.GetAssigned()) + DELIMVar;
			th += (x.GetStartDate() == GanttChart.DateTimeNull ? " " :  project.FormatDate(x.GetStartDate()))
				+ DELIMVar;
			th += (x.GetEndDate() == GanttChart.DateTimeNull ? " " :  project.FormatDate(x.GetEndDate() ))
				+ DELIMVar;
			th += x.GetWorkingDuration() + DELIMVar;
			th += x.GetPercent();

			string id = rowId4Task(x);			

			RowsCount ++;

			String d = x.GetDeliverable();
			// A task with a deliverable takes a second row.
			if(d != null) RowsCount ++;

			int n = x.GetChildTaskCount();
			for(int i = 0; i < n; i++)
			{
				Task child = x.GetChildTask(i);
				PopulateSubTasks(child, id);
			}			
		}

		/// <summary>
		/// Walks the XML recursively: each wbs element becomes a top-level WBS when ParentWbs is
		/// null, otherwise a sub-WBS, and its own children are loaded into it. Elements other than
		/// wbs and task are ignored.
		/// </summary>
		void LoadSubWbs(XmlNode CurrentNode, Wbs ParentWbs)
		{
			foreach (XmlNode wbsOrTaskNode in CurrentNode.ChildNodes)
			{
				if (wbsOrTaskNode.Name == "wbs")
				{
					String id = ((XmlElement)wbsOrTaskNode).GetAttribute("id");
					String name = GetNodeValue(wbsOrTaskNode, "label");
					Wbs wbs = (ParentWbs == null) 
						?
						project.CreateWbs(id, name)
						:
						ParentWbs.AddSubWbs(id, name);

					LoadSubWbs(wbsOrTaskNode, wbs);
				}
			    else if (wbsOrTaskNode.Name == "task")
				{
					// A task directly under the root has no WBS and is skipped.
					if (ParentWbs != null) LoadSubTask(ParentWbs, wbsOrTaskNode);
				}			
			}	
		}
			
		/// <summary>
		/// Reads one task element into wbs. Missing numeric fields default to 0, and int.Parse
		/// throws on non-integer text in duration, working-duration, progress or is_milestone.
		/// </summary>
		void LoadSubTask(Wbs wbs, XmlNode TaskNode)
		{
			int count = 0;
			String id = ((XmlElement)TaskNode).GetAttribute("id");

			// Empty or whitespace-only dates leave GanttChart.DateTimeNull, which PopulateSubTasks
			// shows as a blank cell.
			DateTime sd = GanttChart.DateTimeNull;
			String s = GetNodeValue(TaskNode, "start-date");
			if(s != null && s.Trim().Length > 0)
				sd = GetDateTimeNodeValue(TaskNode, "start-date");

			DateTime ed = GanttChart.DateTimeNull;
			s = GetNodeValue(TaskNode, "end-date");
			if(s != null && s.Trim().Length > 0) 
				ed = GetDateTimeNodeValue(TaskNode, "end-date");

			s = GetNodeValue(TaskNode, "duration", "0");
			int duration = int.Parse(s);
			// Only duration is range-checked; a negative value aborts the whole Load.
			if (duration < 0)
				throw new ArgumentException("Invalid value is specified for Task \"" + id + "\"", "duration");
			s = GetNodeValue(TaskNode, "working-duration", "0");
			int work_duration = int.Parse(s);
			// count is 0 at this point, so an unlabeled task is named "Task 0".
			String name = GetNodeValue(TaskNode, "label", "Task " + count);
			
			s = GetNodeValue(TaskNode, "progress", "0");
			int progress = int.Parse(s);

			s = GetNodeValue(TaskNode, "is_milestone", "0");
			int is_milestone = int.Parse(s);
			

			String predecessor = GetNodeValue(TaskNode, "predecessor", "");
			String assigned  = GetNodeValue(TaskNode, "assigned", " "); // html space
			String num  = GetNodeValue(TaskNode, "num", " "); // html space

			// Per-task colors default to Color.Empty when absent; the label font is always set,
			// Helvetica 8 if not given.
			Font label_font = GetFontNodeValue(TaskNode, "label-font");
			Color label_color = GetColorNodeValue(TaskNode, "label-color", Color.Empty);
			Color bar_color = GetColorNodeValue(TaskNode, "bar-color", Color.Empty);
			Color progress_color = GetColorNodeValue(TaskNode, "progress-color", Color.Empty);

			Task task = wbs.CreateTask(id, name, 
				ref sd, 
				ref ed, 
				duration);
			task.SetIndex(-1);
			task.SetLabelFont(label_font);
			task.SetLabelColor(label_color);
			task.SetBarColor(bar_color);
			task.SetProgressColor(progress_color);
			task.SetPercent(progress);
			// A negative working-duration is not passed on, so the task keeps whatever working
			// duration CreateTask gave it.
			if(work_duration >= 0) task.SetWorkingDuration(work_duration);
			task.SetPredecessor(predecessor);
			task.SetNum(num);
			task.SetAssigned(assigned);

			task.SetIsMilestone(is_milestone);
			++count;
		}

		/// <summary>
		/// Resolves each task's predecessor text into links, WBS by WBS, then recurses into
		/// sub-WBS. A format error throws InvalidPredecessorException and aborts Load.
		/// </summary>
		void LoadPredecessors(ArrayList Wbses)
		{
			foreach (Wbs wbs in Wbses)
			{
				foreach (Task task in wbs.GetTasks())
				{
					String s = task.GetPredecessor();
					if (String.IsNullOrEmpty(s)) continue;
					// Each entry is a task number, an optional link type and an optional signed
					// offset: "3FS+2" matches with number 3 and type FS. Only the number and type
					// groups are read below.
					System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"^([0-9]+)(SS|SF|FS|FF)?((\+|\-)[0-9]+)?$");
					// Entries are split on bare commas, so "3, 5" yields " 5", which fails the
					// anchored pattern and throws.
					foreach (String pred_s in s.Split(','))
					{
						System.Text.RegularExpressions.Match m = reg.Match(pred_s);
						if (m.Success)
						{
							int i = System.Convert.ToInt32(m.Groups[1].Value);
							Task t = project.GetTaskByNumber(i);							
							String t_t = m.Groups[2].Value;
							switch (t_t)
							{
								case "FS":
								// A number with no type, like "5", is linked as finish-to-start.
								case "":
									task.appendPredecessor(Predecessor.Type.FinishToStart, t); break;
								case "SS":
									task.appendPredecessor(Predecessor.Type.StartToStart, t); break;
								case "SF":
									task.appendPredecessor(Predecessor.Type.StartToFinish, t); break;
								case "FF":
									task.appendPredecessor(Predecessor.Type.FinishToFinish, t); break;
							}							
						}
						else throw new InvalidPredecessorException("Invalid predecessor format: \""
							+ pred_s + "\"");
					}
				}
				// Sub-WBS are handled after this WBS's own tasks, so the whole tree is covered.
				LoadPredecessors(wbs.GetSubWbs());
			}
		}
		#region Events forwarding
		
		/// <summary>
		/// Expanding or collapsing changes which rows are visible, so the chart is resized and
		/// redrawn to match.
		/// </summary>
		void treegrid_TreeGridOpenCloseNode(String rowID)
		{
			GridChanged();
		}
		#endregion
		#region Events forwarding

		void treegrid_GridClick(String rowID, Int32 column)
		{
			if (GridClickVar != null) 
			{
				// The UnmanagedCode assert lets the call into COM subscribers proceed under code
				// access security even when callers further up the stack lack that permission.
				new System.Security.Permissions.SecurityPermission(
					System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode).Assert();
				GridClickVar(rowID, column);
			}
	
		}

		object treegrid_GridEditCell(int type, String rowID, Int32 column)
		{
			if (GridEditCellVar != null) 
			{
				new System.Security.Permissions.SecurityPermission(
					System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode).Assert();
				return GridEditCellVar(type, rowID, column);
			}
			// With no subscriber, an edit request yields null and a menu init yields false.
			return null;
		}

		void treegrid_GridMenuClick(String menuItem, String menuRowID, Int32 menuColumnPosition)
		{
			if (GridMenuClickVar != null) 
			{
				new System.Security.Permissions.SecurityPermission(
					System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode).Assert();
				GridMenuClickVar(menuItem, menuRowID, menuColumnPosition);
			}

		}

		bool treegrid_GridMenuInit(String menuRowID, Int32 menuColumnPosition, IPointWrapperComIncoming p)
		{
			if (GridMenuInitVar != null) 
			{
				new System.Security.Permissions.SecurityPermission(
					System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode).Assert();
				return GridMenuInitVar(menuRowID, menuColumnPosition, p);
			}
			return false;
		}

		/// <summary>
		/// Set only after loading finishes, so just later task changes reach OnTaskChanged.
		/// </summary>
		void project_TaskChanged(Task t)
		{
			if (OnTaskChangedVar != null) OnTaskChangedVar(t);
		}
		#endregion
		/// <summary>
		/// Loads from the XML property and raises OnStart only after Load returns, so OnStart
		/// handlers see the built project.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Load(XMLVar);
			if(OnStartVar != null) OnStartVar();
		}

		#region GridChangedListeners 
		/// <summary>
		/// Does nothing before a chart exists; otherwise recomputes the chart size and repaints it.
		/// </summary>
		virtual internal void GridChanged()
		{
			if(ganttchart!=null) 
			{
				ganttchart.OnChartSizeChanged();
				ganttchart.Refresh();
			}
		}
		#endregion

		#region Programmatic scrolling

		/// <returns>The offset that the grid reached, which may fall short of pos.</returns>
		internal Int32 VScrollTo(Int32 pos)
		{
			((GridContainer)treegrid).VScrollTo(pos);
			// WinForms reports AutoScrollPosition as zero or negative, so the value comes back
			// with that sign.
			return ((GridContainer)treegrid).grid.AutoScrollPosition.Y;
		}
		#endregion

		#region IPrintable Members

		/// <summary>
		/// Each call builds a new document; BeginPrint lays out the page grid, and PrintPage draws
		/// one tile per call.
		/// </summary>
		public System.Drawing.Printing.PrintDocument GetPrintDocument(PageSettings pageSettings)
		{
			System.Drawing.Printing.PrintDocument printDocument = new System.Drawing.Printing.PrintDocument();
			printDocument.DefaultPageSettings = pageSettings;
			printDocument.PrinterSettings = pageSettings.PrinterSettings;
			printDocument.DocumentName = this.GetType().Name;

			printDocument.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(printDocument_PrintPage);
			printDocument.BeginPrint += new System.Drawing.Printing.PrintEventHandler(printDocument_BeginPrint);
			return printDocument;
		}

		private int pagesToPrint;
		private int currentPage;

		private RectangleF printableArea;
		private Rectangle contentArea;

		private int pagesYCount;
		private int pagesXCount;

		private int gridWidth;

		/// <summary>
		/// Recomputes all paging state on each print run, so a document can be printed again after
		/// the chart changes.
		/// </summary>
		private void printDocument_BeginPrint(object sender, System.Drawing.Printing.PrintEventArgs e)
		{
			pagesToPrint = 0;
			currentPage = 0;
			pagesYCount = 0;
			pagesXCount = 0;

			System.Drawing.Printing.PrintDocument printDocument = (System.Drawing.Printing.PrintDocument)sender; 
			PageSettings pageSettings = (PageSettings)printDocument.DefaultPageSettings;

            printableArea = pageSettings.PrintableAreaI;

			// Apply safety margins to the content area
			RectangleF contentAreaI = pageSettings.ContentAreaI;
			// Rounding the origin up and the size down keeps the whole-pixel area inside the
			// fractional content area.
			contentArea = new Rectangle();
			contentArea.X = (int)Math.Ceiling(contentAreaI.X);
			contentArea.Y = (int)Math.Ceiling(contentAreaI.Y);
			contentArea.Width = (int)Math.Floor(contentAreaI.Width);
			contentArea.Height = (int)Math.Floor(contentAreaI.Height);

			if (contentArea.Height <= 0 || contentArea.Width <= 0)
				throw new Exception("Print margins are too wide");

            Size chartArea = ganttchart.ChartSize;
			// The printed grid is the narrower of its on-screen width and its scrollable content
			// width.
			gridWidth = Math.Min(treegrid.Width, ((ScrollableControl)treegrid.Controls[0]).AutoScrollMinSize.Width);
			chartArea.Width += gridWidth;
            
            
            // Pages are counted with ceiling division: a 1000-pixel-high image on 400-pixel pages
            // needs ceil(2.5) = 3 rows.
            pagesYCount = (int)Math.Ceiling((float)chartArea.Height / (float)contentArea.Height);
            pagesXCount = (int)Math.Ceiling((float)chartArea.Width / (float)contentArea.Width);

			pagesToPrint = pagesYCount * pagesXCount;
		}

		private void printDocument_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
		{
			// Pages run left to right, then down. With 3 pages across, page 3 gives x = 0, which
			// becomes column 3 of row 1, and page 4 gives column 1 of row 2.
			currentPage++;

            int x, y;
            x = currentPage % pagesXCount;
            y = currentPage / pagesXCount + 1;

			if (x == 0)
			{
				x = pagesXCount;
				y--;
			}

            Graphics g = e.Graphics;
            g.TranslateTransform(contentArea.X, contentArea.Y);

            // px and py place this page's clip within the full grid-plus-chart image.
            int px = (x - 1) * contentArea.Width;
			int py = (y - 1) * contentArea.Height;
			
			Rectangle clip = new Rectangle(new Point(px, py), contentArea.Size);

			// Offset of grid from top of the control
			int gridYOffset = ganttchart.Controls[0].Height; ;
			// Offset of chart from top of the control
			int chartBottom = gridYOffset + ganttchart.ChartSize.Height;

			// Draw Grid
			if (clip.X <= gridWidth)
			{
				// Offset of chart from top of the grid
				int chartYOffset = gridYOffset - treegrid.HeaderHeight;
				// chartYOffset is the spacer above the grid header. diff is how much of it shows
				// on this page: with a spacer of 15, the first page row gets 15 pixels painted in
				// the grid's background color, and lower page rows get 0.
				int diff = chartYOffset - clip.Y;
				if (diff < 0) diff = 0;

				// The grid is clipped at its printed width and at the page width, and shortened by
				// the spacer band drawn above it.
				Rectangle gridClip = new Rectangle(0, 0, gridWidth - clip.X, contentArea.Height - diff);
				if (gridClip.Width > contentArea.Width) gridClip.Width = contentArea.Width;
				
				if (diff > 0)
				{
					using (SolidBrush bgBrush = new SolidBrush(treegrid.BackColor))
					{
						g.FillRectangle(bgBrush, 0, 0, gridClip.Width, diff);
					}
				}
					
				g.TranslateTransform(0, diff);
				g.SetClip(gridClip);

				// Converts the page's clip into grid coordinates; the translate pair around
				// DoPaint keeps the later drawing in page coordinates.
				gridClip = new Rectangle(clip.X, clip.Y - chartYOffset, gridClip.Width, gridClip.Height);
				if (gridClip.Y < 0) gridClip.Y = 0;
				PaintEventArgs ppe = new PaintEventArgs(g, gridClip);
				g.TranslateTransform(-gridClip.X, -gridClip.Y);
				Grid grid = (Grid)treegrid.Controls[0];
				grid.DoPaint(ppe, new Point(0, 0), grid.AutoScrollMinSize);
				g.TranslateTransform(gridClip.X, gridClip.Y);
				g.TranslateTransform(0, -diff);
			}

			// Draw Splitter
			if (gridWidth <= clip.Right && gridWidth + 9 >= clip.Left)
			{
				// Drawn when the 9-pixel band starting at gridWidth touches this page. With
				// gridWidth 500 and clip.Left 495, offset is 5 and the band starts 5 pixels into
				// the page.
				int offset = gridWidth - clip.Left;
				int tosplitter = offset;

				g.TranslateTransform(tosplitter, 0);
                Rectangle splitterArea = new Rectangle(0, clip.Y, 9, contentArea.Height);

				// Trims the band so it stops at the bottom of the chart instead of running to the
				// page bottom.
				int diff = splitterArea.Height - (chartBottom - clip.Top);
				if (diff > 0)
                {
                    splitterArea.Height -= diff;
                }

				// Trims the band where it runs past the page's right edge.
				diff = offset + 9 - contentArea.Width;
				if (diff > 0)
                {
                    splitterArea.Width -= diff;
                }
				diff = offset;
				// A negative offset means the band started on the previous page, so its left part
				// is skipped and only the rest is drawn.
				if (diff < 0)
				{
                    splitterArea.Width += diff;
					splitterArea.X -= diff;
				}

				g.SetClip(new Rectangle(0, 0, splitterArea.Width, splitterArea.Height));
				PaintEventArgs ppe = new PaintEventArgs(g, splitterArea);
				g.TranslateTransform(-splitterArea.X, -splitterArea.Y);
				splitter.DoPaint(ppe);
				g.TranslateTransform(splitterArea.X, splitterArea.Y);
				g.TranslateTransform(-tosplitter, 0);
			}

			// Draw Chart
			if (gridWidth + 9 < clip.Right)
			{
				// Page-local area for the chart, trimmed on the right past the chart end, on the
				// left by any grid and splitter on this page, and at the bottom below chartBottom.
				Rectangle topRight = new Rectangle(new Point(0, 0), contentArea.Size);

				int diff = clip.Right - ganttchart.ChartSize.Width - gridWidth - 9;
				if (diff > 0)
					topRight.Width -= diff;

				diff = gridWidth + 9 - clip.Left;
				if (diff > 0)
				{
					topRight.X += diff;
					topRight.Width -= diff;
				}

				diff = clip.Bottom - chartBottom;
                if (diff > 0)
                {
                    topRight.Height -= diff;
                }

				g.SetClip(topRight);

				// Top-Right
                diff = gridWidth + 9 - clip.Left;
                // The header is drawn only on pages whose top is above where the chart rows begin.
                if (gridYOffset > clip.Top) // header
				{
                    
                    int tex = diff;
                    int tey = - clip.Top;
					g.TranslateTransform(tex, tey);
                    Rectangle headerClip = new Rectangle(clip.Left - gridWidth - 9, clip.Top, topRight.Width, gridYOffset - clip.Top);
					if (headerClip.X < 0) headerClip.X = 0;
					PaintEventArgs ppe = new PaintEventArgs(g, headerClip);
					ganttchart.DrawHeader(ppe, new Point(0, 0));
					g.TranslateTransform(-tex, -tey);
				}

				// Bottom-Right
				if (clip.Bottom > gridYOffset)
				{
                    // change _y and _x to positive
					int tex = gridWidth + 9 - clip.Left;
					// Rows start below the header on the first page row (tey > 0) and at the page
					// top on later ones (tey clamped to 0); tex does the same horizontally for the
					// grid and splitter.
					int tey = gridYOffset - clip.Top;
					if (tex < 0) tex = 0;
					if (tey < 0) tey = 0;
					g.TranslateTransform(tex, tey);
					Rectangle chartClip = new Rectangle(clip.Left - gridWidth - 9, clip.Top - gridYOffset, topRight.Width, topRight.Height - tey);
					if (chartClip.X < 0) chartClip.X = 0;
					if (chartClip.Y < 0) chartClip.Y = 0;
					PaintEventArgs ppe = new PaintEventArgs(g, chartClip);
					g.TranslateTransform(-chartClip.X, -chartClip.Y);
					ganttchart.DrawChart(ppe, new Point(0, 0));
					g.TranslateTransform(chartClip.X, chartClip.Y);
					g.TranslateTransform(-tex, -tey);
				}
			}

			// The page counter set up in BeginPrint decides when printing stops.
			e.HasMorePages = currentPage < pagesToPrint;
		} 
		#endregion

		/// <summary>
		/// treegrid exists only after a Load that built a tree; before that this call throws.
		/// </summary>
		public void ExpandAll()
		{
			treegrid.ExpandAll();
		}

		public void CollapseAll()
		{
			treegrid.CollapseAll();
		}


		/// <summary> 
		/// Class which implement protecting HEADER region for ProjectTree - it
		/// holds it from paining. Look at ProjectTree.TreeContainer.
		/// </summary>
		class ProjectHeader:Control
		{
			private new System.Drawing.Pen pen;
			/// <summary>
			/// Double-buffered, user-painted filler that covers the gap above the tree grid so the
			/// tree's rows line up with the chart's rows.
			/// </summary>
			internal ProjectHeader()
			{	
				this.SetStyle( ControlStyles.UserPaint | 					
					ControlStyles.AllPaintingInWmPaint |
					ControlStyles.DoubleBuffer, true );
				
				pen = new Pen(Color.White);
			}

			/// <summary>
			/// The white edge lines are drawn only when the invalidated area reaches the top or
			/// left edge.
			/// </summary>
			protected override void OnPaint(PaintEventArgs e)
			{
				base.OnPaint (e);
				int l = e.ClipRectangle.Left;
				int r = e.ClipRectangle.Right;
				int t = e.ClipRectangle.Top;
				int b = e.ClipRectangle.Bottom;
				if(t == 0) e.Graphics.DrawLine(pen, l, 0, r, 0);
				if(l == 0) e.Graphics.DrawLine(pen, 0, t, 0, b);
			}
		}

		/// <summary>
		/// Holds the tree grid below the header filler; positions are set by hand in OnLayout, not
		/// by docking.
		/// </summary>
		class TreeContainer:ContainerControl
		{
			ProjectHeader header;

			internal TreeGridContainer TreeGrid;

			internal TreeContainer(TreeGridContainer treegrid)
			{
			
			
				TreeGrid = treegrid;
				this.BackColor =  treegrid.HeaderBackColor;
				header = new ProjectHeader();
				header.BackColor = this.BackColor;	
				
				SuspendLayout();

				this.Dock = DockStyle.Left;

				this.Controls.Add(TreeGrid);
				this.Controls.Add(header);
			
				SetStyle(ControlStyles.Opaque, true);
			
				ResumeLayout();

			}
			/// <summary>
			/// Called by SetupHeaderHeight; changing the height shifts the grid down at the next
			/// layout pass.
			/// </summary>
			internal void SetHeaderHeight(int height)
			{
				header.Height = height;
			}
		
			/// <summary>
			/// Stacks the header above the grid at full width; a negative remaining height (control
			/// shorter than the header) leaves the grid height unchanged.
			/// </summary>
			protected override void OnLayout(LayoutEventArgs levent)
			{		
				base.OnLayout (levent);
				SuspendLayout();
		
				int w = this.Width;
				int h = header.Height;
				int zh = this.Height - h;

				if(w != header.Width)  header.Width = w;
				if(w != TreeGrid.Width)   TreeGrid.Width = w;
				if(h != TreeGrid.Top) TreeGrid.Top = h;
				if(zh >= 0 && zh != TreeGrid.Height) TreeGrid.Height = zh;

				ResumeLayout();
			}
		}

		/// <summary>
		/// Nine-pixel splitter between the tree and the chart; MinSize 1 lets the user drag either
		/// side down to one pixel.
		/// </summary>
		class ProjectSplitter:Splitter
		{
			internal ProjectSplitter()
			{
				MinSize = 1;
				Width = splitterWidth;
				Color c = SystemColors.Control;
				this.BackColor = c;
			}

			protected override void OnPaint(PaintEventArgs e)
			{			
				this.DoPaint(e);	
			}
						
			/// <summary>
			/// Shared by on-screen painting and printing: fills the clip with the back color, then
			/// draws three single-pixel lines in different shades at x = 3, 4 and 5, each only if
			/// the clip covers that column.
			/// </summary>
			internal void DoPaint(PaintEventArgs e)
			{			
				base.OnPaint (e);
				Graphics g = e.Graphics;
				Rectangle r = e.ClipRectangle; 
				int l = r.Left;
				int right_margin = r.Right;
				int t = r.Top;
				int b = r.Bottom;

				using (SolidBrush brush = new SolidBrush(this.BackColor))
				{
					g.FillRectangle(brush, r.Left, r.Top, r.Width, r.Height);
				}
				if(l <= 3 && right_margin >= 3)
				{
					using( Pen pen = new Pen(Color.FromArgb(0xc9, 0xff, 0xff)) ) g.DrawLine(pen, 3, t, 3, b);
				}
				if(l <= 4 && right_margin >= 4)
				{
					using (Pen pen = new Pen(Color.FromArgb(0x8d, 0xb6, 0xcd))) g.DrawLine(pen, 4, t, 4, b);
				}
				if(l <= 5 && right_margin >= 5)
				{
					using(Pen pen = new Pen(Color.FromArgb(0x62, 0x7f, 0x8f))) g.DrawLine(pen, 5, t, 5, b);
				}

			}
		}
		
		/// <summary>
		/// Thrown by LoadPredecessors when an entry does not match the predecessor pattern.
		/// </summary>
		class InvalidPredecessorException:Exception
		{
		    public InvalidPredecessorException(string messsage):base(messsage) {}		
		}
	}
}
