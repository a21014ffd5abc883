namespace Aras.Client.Controls
{
	using System;
	using System.Drawing.Drawing2D;
	using System.Drawing;
	using System.Collections;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;

    [ComVisible(true), Guid("5CE5D619-A57E-46ea-B2F6-3269FFE754E4"), ClassInterface(ClassInterfaceType.None)]
	public class Task : IInvaldatingControl, ITaskComIncoming
	{
		Dictionary<Task, Predecessor> predecessors = new Dictionary<Task, Predecessor>();

		internal Task(string name)
		{
			InitInstance("", name, null, null);
		}

		internal Task(string name, Project project, Task parent)
		{
			InitInstance("", name, project, parent);
		}

		internal Task(string id, string name, DateTime sd, DateTime ed, Project project, Task parent)
		{
			InitInstance(id, name, sd, ed, project, parent);
		}

		//Use this function as a proof to be able to do a redraw operation.
		//It becomes necessary as soon as a predecessor tries to make some link drawing
		//before the necessary Bound value is set. For that, you should redraw the current
		//task.
		internal bool RedrawRequires { get; set; }

		/// <summary>
		/// Records the link on both tasks: this one starts after t, and t lists this among the
		/// tasks it must complete before.
		/// </summary>
		public virtual Dependency AddDependency(Task t)
		{
			Dependency dep = new Dependency(this, t);
			startedAfter.Add(dep);
			t.completedBefore.Add(this);
			FireCreated(dep);
			return dep;
		}

        IDependencyComIncoming ITaskComIncoming.AddDependency(ITaskComIncoming t)
        {
            return (IDependencyComIncoming)this.AddDependency((Task)t);
        }

		
		/// <summary>
		/// A task with the null start date is never inside, at start or at end, whatever the end
		/// date.
		/// </summary>
		public virtual bool IsInside(ref DateTime d)
		{
			return startDate != GanttChart.DateTimeNull && (eq(ref d, ref startDate)  || eq(ref d, ref endDate) || (d > startDate && d < endDate));
		}

		public virtual bool IsStart(ref DateTime d)
		{
			return startDate != GanttChart.DateTimeNull && eq(ref d, ref startDate);
		}

		public virtual bool IsEnd(ref DateTime d)
		{
			return startDate != GanttChart.DateTimeNull && eq(ref d, ref endDate);
		}

		/// <summary>
		/// Dates count as equal when they fall within one unit of the project scale: at WEEK, dates
		/// 6 days apart match, 7 do not. MONTH, QUARTER and YEAR use fixed 30, 91 and 365 day
		/// spans, not calendar units.
		/// </summary>
		private bool eq(ref DateTime d1, ref DateTime d2)
		{
			DateTime right, left;
			if(d1 <= d2)
			{
				right = d2;
				left = d1;
			}
			else
			{
				right = d1;
				left = d2;
			}

			TimeSpan span = (right - left);
            if (delta == Times_Fields.DAY)
			{
				return span.Days < 1;
			}
            if (delta == Times_Fields.WEEK)
			{
				return span.Days < 7;
			}
            if (delta == Times_Fields.MONTH)
			{
				return span.Days < 30;
			}
            if (delta == Times_Fields.QUARTER)
			{
				return span.Days < 91;
			}
            if (delta == Times_Fields.YEAR)
			{
				return span.Days < 365;
			}
			// Any other scale needs an exact match, including time of day.
			return d1 == d2;
		}

        /// <summary>
        /// Looks at this task, the tasks that depend on it, then down its child tasks.
        /// </summary>
        public ITaskComIncoming GetTask(int id)
        {
            string sid = id.ToString(CultureInfo.InvariantCulture);
            if (this.id == sid)
                return this;
            foreach (Task t in completedBefore)
                if (t.GetId() == sid)
                    return t;
            foreach (Task t in childs)
            {
                ITaskComIncoming found = t.GetTask(id);
                if (found != null)
                    return found;
            }
            return null;
        }

		/// <summary>
		/// The new task is a sibling sharing this task's project and parent, but it is not added to
		/// the parent's child list here.
		/// </summary>
		public Task AddNextTask(string label)
		{
			Task t = new Task(label, project, parent);
			FireCreated(t);
			return t;
		}

        ITaskComIncoming ITaskComIncoming.AddNextTask(string label)
        {
            return AddNextTask(label);
        }

		/// <summary>
		/// Observers hear of the new child before it is in the child list.
		/// </summary>
		public Task AddChildTask(string label)
		{
			Task t = new Task(label, project, this);
			FireCreated(t);
			AddChildTask(t);
            return t;
		}

		/// <summary>
		/// Reparents t without removing it from any previous parent's list.
		/// </summary>
		public void AddChildTask(Task t)
		{
			childs.Add(t);
			t.parent = this;
			t.project = project;
		}

		public Task GetChildTask(int i)
		{
			return (Task)childs[i];
		}

        ITaskComIncoming ITaskComIncoming.GetChildTask(int i)
        {
            return this.GetChildTask(i);
        }

		/// <summary>
		/// A null argument leaves that property unchanged, but observers still get every value,
		/// Color.Empty or a null font standing for "not given".
		/// </summary>
		public virtual void UpdateProperties(string bgColor,
                                              string selBgColor,
                                              string textColor,
                                              string selTextColor,
                      		                  string font)
		{
			Color barColor = (bgColor == null ? Color.Empty : ParseColor(bgColor));
			Color labelColor = (textColor == null ? Color.Empty : ParseColor(textColor));
			Font labelFont = (font == null ? null : ParseFont(font));

			if (!barColor.IsEmpty)
				SetBarColor(barColor);
			if (!labelColor.IsEmpty)
				SetLabelColor(labelColor);
			if (labelFont != null)
				SetLabelFont(labelFont);

			FireProperties(this, barColor,
                            (selBgColor == null ? Color.Empty : ParseColor(selBgColor)),
							labelColor, 
                            (selTextColor == null ? Color.Empty : ParseColor(selTextColor)), 
                            labelFont);
		}

		public virtual Dependency GetDependency(int id)
		{
			return (Dependency)startedAfter[id];
		}

        IDependencyComIncoming ITaskComIncoming.GetDependency(int id)
        {
            return (IDependencyComIncoming)this.GetDependency(id);
        }

		/// <summary>
		/// Observers must all be Wbs; another type throws InvalidCastException.
		/// </summary>
		private void FireCreated(object what)
		{
			for (int i = 0; i < observer.Count; i++)
			{
				Wbs obj = (Wbs)observer[i];
				obj.ObjectCreated(what);
			}
		}

		private void FireChanged(object what)
		{
			for (int i = 0; i < observer.Count; i++)
			{
				Wbs obj = (Wbs)observer[i];
				obj.ObjectChanged(what);
			}
		}

		private void FireSelected(object what, bool value)
		{
			for (int i = 0; i < observer.Count; i++)
			{
				Wbs obj = (Wbs)observer[i];
				obj.ObjectSelected(what, value);
			}
		}

		public string GetId()
		{
			return id;
		}

		public string GetName() 
		{ 
			return name; 
		}

		public string GetDisplayName() 
		{ 
			if (startDate == GanttChart.DateTimeNull)
				return name;
			return name + " [" + project.FormatDate(startDate) + " - " + project.FormatDate(endDate) + "]";
		}

		/// <summary>
		/// If the new start passes the end, the end moves to keep the old duration; otherwise the
		/// duration is recomputed from the dates. Observers are told in both cases.
		/// </summary>
		public void SetStartDate(DateTime value) 
		{ 
			startDate = value.Date;
			if (endDate < startDate)
				endDate = startDate.AddDays(duration);
			else
				duration = Length(startDate, endDate);
			FireChanged(this);
		}

		public DateTime GetStartDate() 
		{ 
			return startDate; 
		}

		/// <summary>
		/// Mirror of SetStartDate: an end before the start pulls the start back by the old
		/// duration.
		/// </summary>
		public void SetEndDate(DateTime value) 
		{ 
			endDate = value.Date;
			if (endDate < startDate)
				startDate = endDate.AddDays(-duration);
			else
				duration = Length(startDate, endDate);
			FireChanged(this);
		}

		public DateTime GetEndDate() 
		{ 
			return endDate; 
		}

		/// <summary>
		/// Sets both duration and working duration, and always moves the end by plain days
		/// regardless of the scale.
		/// </summary>
		public void SetDuration(int value) 
		{ 
			duration = workingDuration = value;      
			endDate  = startDate.AddDays(value);
			FireChanged(this);
		}

		public int GetDuration() 
		{ 
			return duration; 
		}

		public void SetWorkingDuration(int value) 
		{ 
			workingDuration = value;    
		}

		public int GetWorkingDuration() 
		{ 
			return workingDuration; 
		}

		public Times_Fields GetDelta() 
		{ 
			return delta; 
		}

		public ArrayList GetDependencies() 
		{ 
			return startedAfter;
		}

		public ArrayList GetParentTasks() 
		{ 
			return completedBefore;
		}

		public void SetLabelColor(Color value) 
		{ 
			labelColor = value; 
		}

		public Color GetLabelColor() 
		{ 
			return labelColor; 
		}

		public void SetBarColor(Color value) 
		{ 
			barColor = value; 
		}
		public Color GetBarColor() 
		{ 
			return barColor; 
		}

		public void SetLabelFont(Font value) 
		{ 
			labelFont = value; 
		}

		public Font GetLabelFont() 
		{ 
			return labelFont; 
		}

		public void SetUserData(object value) 
		{ 
			userData = value; 
		}

		public object GetUserData() 
		{ 
			return userData; 
		}

		internal void SetIndex(int value) 
		{ 
			index = value; 
		}

		internal int GetIndex() 
		{ 
			return index; 
		}

		public Task GetParentTask() 
		{ 
			return parent; 
		}

        ITaskComIncoming ITaskComIncoming.GetParentTask()
        {
            return this.parent;
        }

		public int GetChildTaskCount() 
		{ 
			return childs.Count;
		}

		/// <summary>
		/// Observers are notified before the field changes, so during ObjectSelected GetSelected
		/// still returns the old value.
		/// </summary>
		public void SetSelected(bool value) 
		{
			FireSelected(this, value); 
			selected  = value;
		}

		public bool GetSelected() 
		{ 
			return this.selected; 
		}

		/// <summary>
		/// Changes selection without notifying observers.
		/// </summary>
		internal virtual bool SelState { set { this.selected = value; } }

		public int GetIsMilestone()
		{
			return this.is_milestone;
		}

		public string GetPredecessor()
		{
			return this.predecessor;
		}

		public void SetPredecessor(string val)
		{
			this.predecessor = val;
		}

		public string GetAssigned() 
		{ 
			return this.assigned; 
		}

		public void SetAssigned(string val) 
		{ 
			this.assigned = val; 
		}
		public string GetNum() 
		{ 
			return this.num; 
		}

		public void SetNum(string val) 
		{ 
			this.num = val; 
		}

		public void SetIsMilestone(int val)
		{
			this.is_milestone = val;
		}

		/// <summary>
		/// Throws when the task has no dependencies.
		/// </summary>
		public IDependencyComIncoming GetSelectedDependency()
		{
            return (IDependencyComIncoming)this.GetDependency(0);
		}
		
		internal void SetObserver(Wbs value) 
		{ 
			observer.Add(value); 
		}

		public ArrayList GetObserverList() 
		{ 
			return observer; 
		}

		/// <summary>
		/// Clamped to 0 to 100 so the progress fill never exceeds the bar.
		/// </summary>
		public void SetPercent(int value) 
		{ 
			if (value < 0) value = 0;
			if (value > 100) value = 100;
			percent = value; 
		}

		public int GetPercent() 
		{ 
			return percent; 
		}
		
		public void SetProgressColor(Color value) 
		{ 
			progColor = value; 
		}

		public Color GetProgressColor() 
		{
			return progColor; 
		}

		public void SetDeliverable(String value) 
		{ 
			deliverable = value; 
		}

		public String GetDeliverable() 
		{ 
			return deliverable; 
		}

		/// <summary>
		/// With no project the task behaves as on a DAY scale.
		/// </summary>
		private Times_Fields delta
		{
			get
			{
				return (project != null ? project.GetDelta() : Times_Fields.DAY);
			}
		}

		internal Dictionary<Task, Predecessor> GetPredecessors()
		{
			return predecessors;
		}

		/// <summary>
		/// Length is in whole days; warpFactor stays 1 here, so duration is plain days. End before
		/// start gives a negative value.
		/// </summary>
		private int Length(DateTime sd, DateTime ed)
		{
			return (ed - sd).Days / warpFactor;
		}
		
		/// <summary>
		/// Steps d by "days" units of the scale: quadDay days plus quadMonth months, scaled by the
		/// multiplier for the scale. Example at QUARTER: quadMonth is 1 and mulMonths is tripled,
		/// so 2 units adds 2*3 = 6 months.
		/// </summary>
		private DateTime NextDate(ref DateTime d, int days)
		{
			int mulDays = days;
			int mulMonths = days;
            if (delta == Times_Fields.WEEK)
			{
				// At WEEK, quadDay is 1, so multiplying mulDays by 7 gives 7 days per unit;
				// 1 unit from the 1st lands on day 8.
				mulDays *= 7;
			}
			else if (delta == Times_Fields.QUARTER)
			{			
				mulMonths *= 3;
			}
			else if (delta == Times_Fields.YEAR)
			{			
				mulMonths *= 12;
			}
			// Months are added before days, so month-end clamping happens first.
			DateTime ret = d.AddMonths(quadMonth * mulMonths);
            ret = ret.AddDays(quadDay * mulDays);
			return ret;
		}

		private DateTime PrevDate(ref DateTime d, int days)
		{
			return NextDate(ref d, -days);
		}

		private int quadDay = 1;
		private int warpFactor = 1;

		Color barColor    = Color.Empty;
		Color labelColor  = Color.Empty;
		Color progColor   = Color.Empty;

		ArrayList observer = ArrayList.Synchronized(new ArrayList(10));
		ArrayList childs   = ArrayList.Synchronized(new ArrayList(10));
		List<OnDrawEventArgs> pendingDrawList = new List<OnDrawEventArgs>();

		/// <summary>
		/// Default task starts today and ends one scale unit later, with the time stripped.
		/// </summary>
		private void InitInstance(string id, string name, Project project, Task parent) 
		{
			DateTime sd = DateTime.Now;
			DateTime ed = NextDate(ref sd, 1);
			InitInstance(id, name, sd, ed, project, parent); 
		}

		private void InitInstance(string id, string name, DateTime sd, DateTime ed,
			                      Project project, Task parent) 
		{
			this.id      = id;
			this.name    = name;
			sd = sd.Date; ed = ed.Date;
			this.project = project;
			this.parent  = parent;
			startDate    = sd;
			endDate      = ed;
			duration     = workingDuration = Length(sd, ed);

			// The scale is read once here from the project; a later scale change on the project
			// does not update quadDay or quadMonth.
			switch (delta)
			{
                case Times_Fields.DAY:
                    quadDay   = 1;
					quadMonth = 0;
					break;
                case Times_Fields.WEEK:
					quadDay   = 1;
					quadMonth = 0;
					break;
                case Times_Fields.MONTH:
					quadDay   = 0; 
					quadMonth = 1;
					break;
                case Times_Fields.QUARTER:
					quadDay   = 0;
					quadMonth = 1;
					break;
                case Times_Fields.YEAR:
					quadDay   = 0;
					quadMonth = 1;
					break;
                default:
                    quadDay   = 1;
					quadMonth = 0;
					break;
			}

			startedAfter   = ArrayList.Synchronized(new ArrayList(10));
			completedBefore = ArrayList.Synchronized(new ArrayList(10));
		}

        /// <summary>
        /// Adding the same predecessor task twice throws, since it is a dictionary key. Each call
        /// also subscribes a handler, so one link is drawn once per predecessor draw.
        /// </summary>
        internal void appendPredecessor(Predecessor.Type Type, Task PredecessorTask)
        {
            predecessors.Add(PredecessorTask, new Predecessor(Type, PredecessorTask));
            PredecessorTask.onDraw += new OnDrawHandler(PredecessorTask_OnDraw);
        }

		/// <summary>
		/// Accepts only "#" followed by hex digits; anything else is black. The last six digits are
		/// read as RRGGBB, so "#ABC" gives red 0, green 10, blue 188 from "BC". One digit gives
		/// that value as blue.
		/// </summary>
		public static Color ParseColor(string color)
		{
			if (color == null)
				return Color.Black;
			color = color.Trim();
			if (color.Length == 0)
				return Color.Black;
			if (!color.StartsWith("#"))
			    return Color.Black;
			color = color.Substring(1);
			int rr = 0, gg = 0, bb = 0;
			int len = color.Length;
			if (len < 2)
				return Color.FromArgb(0, 0, FromHex(color[0]));
			bb = FromHex(color, len-2, 2);
			gg = FromHex(color, len-4, 2);
			rr = FromHex(color, len-6, 2);
			return Color.FromArgb(rr, gg, bb);
		}

		/// <summary>
		/// Uppercase only: lowercase letters give values outside 0 to 15, cut to four bits by the
		/// caller.
		/// </summary>
		private static int FromHex(char c)
		{
			if (c < 'A')
				return c - '0';
			return 10 + c - 'A';
		}

		private static int FromHex(string s, int pos, int len)
		{
			int sLen = s.Length;
			// An out-of-range pair reads as 0, so short strings leave the upper channels zero.
			if (pos < 0 || pos+len > sLen)
				return 0;
			int l = 0;
			l |= (FromHex(s[pos])   & 0x0f) << 4;
			l |= (FromHex(s[pos+1]) & 0x0f);
			return l;
		}
		
		private void FireProperties(object what,
                        		    Color bgColor, Color selBgColor,
								    Color textColor, Color selTextColor,
								    Font font) 
		{	
			Wbs obj;
		
			for (int i = 0; i < observer.Count; i++)
			{
				obj = (Wbs)observer[i];
				obj.ObjectChanged(what, ref bgColor, ref selBgColor, 
                                   ref textColor, ref selTextColor, font);
			}
		}

		/// <summary>
		/// Parts split on comma or semicolon: "bold" and "italic" add styles, an integer sets the
		/// size, the first other part is the name. Defaults are Helvetica and 11; "Arial;12;bold"
		/// gives Arial 12 bold.
		/// </summary>
		private static Font ParseFont(string s)
		{
			string name = null;
			int size = -1;
			FontStyle style = FontStyle.Regular;

			foreach(string ss in (s == null ? new string[0] : s.Split(',',';')))
			{
				s = ss.Trim();
				if(s.Length == 0) 
					continue;
				if(s.ToLower(CultureInfo.InvariantCulture) == "bold")
					style |= FontStyle.Bold;
				else if(s.ToLower(CultureInfo.InvariantCulture) == "italic")
				    style |= FontStyle.Italic;
				else
				{
					try
					{
						size = Int32.Parse(s);
						continue;
					}
                    catch (Exception) { } //it isn't a number, so it is taken as the font name
					if (name==null) name = s;

				}
			}
			if(name  == null) name = "Helvetica";
			if(size <= 0) size = 11;
			return new Font(name, size, style);
		}

		/// <summary>
		/// True when d falls within the completed share of the span. Example: 10 day task at 30%,
		/// day 2 gives 20 &lt; 30, true; day 3 gives 30, false. A zero-length task is only in
		/// progress at 100%.
		/// </summary>
		public virtual bool IsProgress(DateTime d)
		{
			if (percent == 100)
				return true;
			long ticksDuration = endDate.Ticks - startDate.Ticks;
			if(ticksDuration == 0 || percent == 0) 
				return false;
			long ticks = d.Ticks - startDate.Ticks;
			return (100 * ticks / ticksDuration < percent);
		}
		
		private Project     project;
		private int         percent;
		private string      id;
		private string      name;	
		private DateTime    startDate;
		private DateTime    endDate;
		private int         duration;
		private int         workingDuration;
		private String      deliverable;
		private ArrayList   completedBefore;
		private ArrayList   startedAfter;
		private int         index;
		private int         quadMonth;
		private Font        labelFont;
		private string      predecessor;
		private string      assigned;
		private string      num;
		private int         is_milestone;
		private object	    userData;
		private Task        parent;
		private bool        selected;
		private OnDrawHandler       onDraw;

        internal static Color DependencyColor { get; set; }

		internal void DrawDependanceLink(Graphics g, Rectangle predRect, Task predTask)
		{
			//If the target task of the predecessor doesn't have the Bound value
			//or this should be redrawn, it shouldn't be processed.
			if(predTask.RedrawRequires) return;

			Pen pen = new Pen(DependencyColor);
            Brush brush = new SolidBrush(DependencyColor);

			//The type of link should be stored
			Predecessor pred = predecessors[predTask];
			//This task bound
			Rectangle myRect = Bound;
			//The points of lines that should be drawn, without the arrow.
			Point[] points;

			switch (pred.Precedence)
			{
				//FinishToFinish
				case Predecessor.Type.FinishToFinish:
					//First point every time is a cuting point of both rectangles.
					points = new Point[4];
					points[0].X = predRect.Right;
					points[0].Y = predRect.Top + (predRect.Height / 2);
					
					//Second point is a cuting point of the line which exits
					//the predecessor task rectangle and the X coordinate of
					//this task. If the both tasks have the same end date,
					//the length is 8 px otherwise 5 px.
					if(pred.Task.GetEndDate() == GetEndDate())
						points[1].X = points[0].X + 8;
					else
						points[1].X = points[0].X + 5;
					points[1].Y = points[0].Y;

					//Third point should be a point intersecting the Y coordinate
					//for the middle of the task's rectangle and the X coordinate
					//calculated earlier
					points[2].X = points[1].X;
					points[2].Y = myRect.Top + (myRect.Height / 2);

					//Fourth point is a point from the right edge of the task's
					//rectangle.
					points[3].X = myRect.Right;
					points[3].Y = points[2].Y;
					break;
				
				//StartToStart
				case Predecessor.Type.StartToStart:
					//First point every time is a cuting point of both rectangles.
					points = new Point[4];
					points[0].X = predRect.Left;
					points[0].Y = predRect.Top + (predRect.Height / 2);
					
					//Second point is a cuting point of the line which exits
					//the predecessor task rectangle and the X coordinate of
					//this task. If the both tasks have the same start date,
					//the length is 8 px otherwise 5 px.
					if(pred.Task.GetStartDate() == GetStartDate())
						points[1].X = points[0].X - 8;
					else
						points[1].X = points[0].X - 5;
					points[1].Y = points[0].Y;

					//Third point should be a point intersecting the Y coordinate
					//for the middle of the task's rectangle and the X coordinate
					//calculated earlier
					points[2].X = points[1].X;
					points[2].Y = myRect.Top + (myRect.Height / 2);

					//Fourth point is a point from the left edge of the task's
					//rectangle.
					points[3].X = myRect.Left;
					points[3].Y = points[2].Y;
					break;

				//StartToFinish
				case Predecessor.Type.StartToFinish:
					//First point every time is a cuting point of both rectangles.
					points = new Point[6];
					points[0].X = predRect.Left;
					points[0].Y = predRect.Y + (predRect.Height / 2);
					
					//Second point is a cuting point of the line which exits
					//the predecessor task rectangle, 5 px to the left.
					points[1].X = points[0].X - 5;
					points[1].Y = points[0].Y;

					//Third point should be a point intersecting the calculated
					//X coordinate and the Y coordinate of the pred's task middle
					//plus or minus 8 px
					if(myRect.Y > predRect.Y)
						points[2].Y = points[1].Y + 8;
					else
						points[2].Y = points[1].Y - 8;
					points[2].X = points[1].X;

					//Fourth point should be a cuting point of the Y coordinate
					//from the previous point and X coordinate of the task's
					//right edge plus 8 px
					points[3].X = myRect.Right + 8;
					points[3].Y = points[2].Y;

					//Fifth point should be a point intersecting the X coordinate
					//calculated earlier and the task's rectangle middle
					points[4].X = points[3].X;
					points[4].Y = myRect.Top + (myRect.Height / 2);

					//Sixth point is a point from the right edge of the task's
					//rectangle.
					points[5].X = myRect.Right;
					points[5].Y = points[4].Y;
					break;

				//FinishToStart and Default
				default:
				case Predecessor.Type.FinishToStart:
					//First point every time is a cuting point of both rectangles.
					points = new Point[3];
					points[0].X = predRect.Right;
					points[0].Y = predRect.Top + (predRect.Height / 2);
					
					//Second point is a cuting point of the line which exits
					//the predecessor task rectangle. If the next day is
					//the start date of the current task, the length is
					//5 px, otherwise the line goes to the task's left edge.
					DateTime predEndDate = pred.Task.GetEndDate();
					DateTime predEndDatePlusOne = predEndDate.AddDays(1);
                    // Only an adjacent start (next calendar day) gets the short 5 px stub; any
                    // other gap runs the horizontal line out to this task's left edge before
                    // turning.
                    if (predEndDatePlusOne.Date == GetStartDate().Date)
						points[1].X = points[0].X + 5;
					else
						points[1].X = myRect.Left;
					points[1].Y = points[0].Y;

					//Third point should be a point intersecting the X coordinate
					//calculated earlier and the task's rectangle top or bottom edge
					points[2].X = points[1].X;
					points[2].Y = myRect.Y > predRect.Y ? myRect.Top : myRect.Bottom;
					break;
			}
			g.DrawLines(pen, points);
			Point lastPoint = points[points.Length - 1];
			// FinishToFinish and StartToFinish lines end on the right edge, so the arrow tip
			// points left into the bar. StartToStart ends on the left edge and points right.
			if (pred.Precedence == Predecessor.Type.FinishToFinish || pred.Precedence == Predecessor.Type.StartToFinish)
			{
                g.FillPolygon(brush, new Point[] { new Point(lastPoint.X, lastPoint.Y), 
                                                           new Point(lastPoint.X + 5, lastPoint.Y - 5),  
                                                           new Point(lastPoint.X + 5, lastPoint.Y + 5) });
			}
			else if (pred.Precedence == Predecessor.Type.StartToStart)
				g.FillPolygon(brush, new Point[] { new Point(lastPoint.X, lastPoint.Y), 
                                                           new Point(lastPoint.X - 5, lastPoint.Y + 5),
                                                           new Point(lastPoint.X - 5, lastPoint.Y - 5) });
			else
			{
				// FinishToStart arrow points down onto the top edge when this task sits lower, and
				// up onto the bottom edge otherwise, matching the end point chosen above.
				if(myRect.Y > predRect.Y)
					g.FillPolygon(brush, new Point[] { new Point(lastPoint.X, lastPoint.Y), 
                                                           new Point(lastPoint.X - 5, lastPoint.Y - 5),  
                                                           new Point(lastPoint.X + 5, lastPoint.Y - 5) });
				else
					g.FillPolygon(brush, new Point[] { new Point(lastPoint.X, lastPoint.Y), 
                                                           new Point(lastPoint.X + 5, lastPoint.Y + 5),  
                                                           new Point(lastPoint.X - 5, lastPoint.Y + 5) });
			}
            pen.Dispose();
            brush.Dispose();

		}

        internal Rectangle Bound { get; set; }

		internal void Draw(Graphics g, Point location, int Height, float DayWidth, Color TaskColor, Color ProgressColor)
		{
			//Stores the bound of the object to be used by the dependencies drawing.
			int x1 = location.X; //Left boundary
			int y1 = location.Y + Height / 4; //Upper boundary
			int x2 = location.X; //Right boundary
			int y2 = location.Y + Height - Height / 4; //Lower boundary

            // The bar spans the end day inclusively, so the width counts one extra day. A task
            // from the 1st to the 3rd at DayWidth 10 is 30 px wide, not 20.
            x2 = x2 + (int)(((TimeSpan)(this.GetEndDate().AddDays(1) - this.GetStartDate())).TotalDays * DayWidth);
			Bound = new Rectangle(x1, y1, x2 - x1, y2 - y1);

            Color barColor = this.GetBarColor();
            Color realTaskColor = (barColor.IsEmpty ? TaskColor : this.GetBarColor());
			Brush brush = new HatchBrush(HatchStyle.Percent50, realTaskColor, Color.White);
            Pen outline = new Pen(realTaskColor);
			try
			{
                int rectWidth = (x2 - x1);
                // A zero-width fill would draw nothing, so at least one pixel column is painted.
                // Bound itself keeps the real width.
                if (rectWidth == 0) rectWidth = 1;
                g.FillRectangle(brush, x1, y1, rectWidth, y2 - y1);
				g.DrawRectangle(outline, Bound);
			}
			finally
			{
				brush.Dispose();
				outline.Dispose();
			}

            Color progressColor = (ProgressColor.IsEmpty ? this.GetProgressColor() : ProgressColor);
			Brush br = new SolidBrush(progressColor);
			// Progress fill sits 3 px below the bar top and 2 px above its bottom, so the hatched
			// bar shows around it. Width is truncated: a 101 px bar at 50% gives 50 px, and 0%
			// gives an empty fill.
			try
			{	
				y1 = y1 + 3;
				y2 = y2 - 2;
				int progress_wd = (x2 - x1) * this.GetPercent() / 100;
				g.FillRectangle(br, x1, y1,  progress_wd, y2 - y1);
			}
			finally
			{
				br.Dispose();
			}

			//Now it comes drawing various task dependencies
			//visually as link lines between all tasks.
			//First check is there any pending dependencies
			//for drawing.
			lock(pendingDrawList)
			{
				foreach(OnDrawEventArgs e in pendingDrawList)
					DrawDependanceLink(g, e.Bound, (Task)e.Sender);
                pendingDrawList.Clear();
			}
			//This task is Redrawn already
			this.RedrawRequires = false;
			//Then start drawing
			FireOnDraw(g, Bound);
		}

		public void Invalidate()
		{
			this.RedrawRequires = true;
		}

		private event OnDrawHandler OnDraw
		{
			// Synchronized accessors lock the instance while adding or removing handlers.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add 
			{
				this.onDraw += value; 
			}
		    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove 
			{ 
				this.onDraw -= value;	
			}
		}

		internal void FireOnDraw(Graphics g, Rectangle bound)
		{
			if (onDraw != null)
			{
				OnDrawEventArgs ev = new OnDrawEventArgs();
				ev.Graphics = g;
				ev.Bound = bound;
				ev.Sender = this;
				onDraw(this, ev);
			}
		}

		/// <summary>
		/// Handler on a predecessor's draw event. While this task awaits its own redraw, its Bound
		/// is stale, so the link is deferred to this task's next Draw.
		/// </summary>
		private void PredecessorTask_OnDraw(Task sender, OnDrawEventArgs e)
		{
			if(this.RedrawRequires)
			{
				pendingDrawList.Add(e);
				return;
			}
			this.DrawDependanceLink(e.Graphics, e.Bound, sender);
		}
	}

    [ComVisible(true), Guid("DC76857D-01B3-4bfc-B075-10DB8CC507B6"), ClassInterface(ClassInterfaceType.None)]
    public class Dependency : IDependencyComIncoming
	{
        internal Dependency(object src, object dst)
		{
			this.src = src;
			this.dst = dst;
		}

        internal object Source
        {
            get { return this.src; }
        }

        internal object Target
        {
            get { return this.dst; }
        }

		Color color     = Color.Empty;
		int   thickness = 1;

		public void SetColor(Color value) 
		{ 
			color = value;	
		}

		public Color GetColor() 
		{ 
			return color; 
		}

		public void SetThickness(int value) 
		{ 
			thickness = value; 
		}

		public int GetThickness() 
		{ 
			return thickness; 
		}
		
		private object src;
		private object dst;
	}
}
