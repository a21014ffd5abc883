/*
 * Holds a chart's display settings (colors, fonts, calendar date format, column titles) and its
 * tree of groups and tasks. Groups made through CreateWbs go into allWbs, and the first one
 * becomes RootWbs. Tasks that groups create are also added to the flat tasks list, which
 * GetTaskByNumber reads by 1-based position. GetMinDate and GetMaxDate combine the date ranges of
 * the top-level groups, each of which recurses into its sub-groups, and Invalidate walks the same
 * tree down to every task.
 */
using System;
using System.Drawing;
using System.Collections;
using Aras.Client.Controls;
using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("991B2ACF-D2E6-473c-93CA-3C67B277400C")]
	[ComVisible(true)]
	public class Project
	{
		// project attributes
		private Color bgcolor = Color.White;
		private Font font = new Font("Helvetica", 10, System.Drawing.FontStyle.Regular);
		private Color color = Color.Black;
		private Color GridColor = Color.DarkGray;
		private Color WeekendColor = Color.LightGray;
		private Color barcolor = Color.DarkGray;  // the bar
		private Color depcolor = Color.Blue;  // the dependency line
		private Color progcolor = Color.Black;
		/// <summary>
		/// The format uses .NET date codes, so "MM" here means month, not minutes.
		/// </summary>
		private string calFormat = "dd-MM-yyyy";
		private Font calFont = new Font("Helvetica", 10, System.Drawing.FontStyle.Bold);
		private Color calColor = Color.Black;
		/// <summary>
		/// Time unit of the chart; the parameterless constructor sets it to Times_Fields.DAY.
		/// </summary>
		internal Times_Fields delta;
		/// <summary>
		/// Set only when allWbs is empty, so later groups never replace it.
		/// </summary>
		internal Wbs RootWbs;
		/// <summary>
		/// Told by each group when one of its tasks changes; the ProjectTree raises OnTaskChanged.
		/// </summary>
		internal OnTaskChangedHandler TaskChanged;
		/// <summary>
		/// Only groups made by CreateWbs are listed here; sub-groups from Wbs.AddSubWbs are reached
		/// through their parents.
		/// </summary>
		private System.Collections.ArrayList allWbs = ArrayList.Synchronized(new ArrayList(10));
		/// <summary>
		/// Filled by Wbs.CreateTask with every group's tasks in creation order; unlike allWbs it is
		/// not wrapped as synchronized.
		/// </summary>
		internal System.Collections.ArrayList tasks = new ArrayList();

		/// <summary>
		/// Comma-separated string kept as given and split only when read.
		/// </summary>
		private string columnTitles;

		/// <summary>
		/// There is no separate calendar background field, so this follows bgcolor and any override
		/// of GetBackgroundColor.
		/// </summary>
		public Color GetCalendarBackground()
		{
			return GetBackgroundColor();
		}

		public void SetFont(Font value)
		{
			font = value;
		}

		public Font GetFont()
		{
			return font;
		}

		public void SetCalendarFont(Font value)
		{
			calFont = value;
		}

		public Font GetCalendarFont()
		{
			return calFont;
		}

		internal void SetDelta(Times_Fields value)
		{
			delta = value;
		}

		internal Times_Fields GetDelta()
		{
			return delta;
		}

		public void SetProgressColor(Color value)
		{
			progcolor = value;
		}

		public Color GetProgressColor()
		{
			return progcolor;
		}

		public void SetCalendarFormat(string value)
		{
			calFormat = value;
		}

		public string GetCalendarFormat()
		{
			return calFormat;
		}

		/// <summary>
		/// Groups with no dated tasks return GanttChart.DateTimeNull and are skipped; if no group
		/// has a date, the result is DateTimeNull itself.
		/// </summary>
		public System.DateTime GetMinDate()
		{
			System.DateTime minDate = GanttChart.DateTimeNull;
			int len = allWbs.Count;
			for (int i = 0; i < len; i++)
			{
				Wbs wbs = (Wbs)allWbs[i];
				System.DateTime tdt = wbs.GetMinDate();
				if (tdt != GanttChart.DateTimeNull)
				{
					// The first real date replaces the sentinel, so the sentinel's own value never
					// takes part in the comparison.
					if (minDate == GanttChart.DateTimeNull || tdt < minDate)
						minDate = tdt;
				}
			}
			return minDate;
		}

		/// <summary>
		/// Works like GetMinDate, taking the latest end date from each group.
		/// </summary>
		public System.DateTime GetMaxDate()
		{
			System.DateTime maxDate = GanttChart.DateTimeNull;
			int len = allWbs.Count;
			for (int i = 0; i < len; i++)
			{
				Wbs wbs = (Wbs)allWbs[i];
				System.DateTime tdt = wbs.GetMaxDate();
				if (tdt != GanttChart.DateTimeNull)
				{
					if (maxDate == GanttChart.DateTimeNull || tdt > maxDate)
						maxDate = tdt;
				}
			}
			return maxDate;
		}

		/// <summary>
		/// Returns the live list, so callers that change it change the project.
		/// </summary>
		public System.Collections.ArrayList GetAllWbs()
		{
			return allWbs;
		}

		internal int GetAllWbsCount()
		{
			return allWbs.Count;
		}

		internal int GetTasksCount()
		{
			return tasks.Count;
		}

		internal Project() : this(Times_Fields.DAY)
		{
		}

		internal Project(Times_Fields delta)
		{
			this.delta = delta;
		}

		public virtual Color GetBackgroundColor()
		{
			return bgcolor;
		}

		public virtual void SetBackgroundColor(ref Color c)
		{
			bgcolor = c;
		}

		public virtual void SetBackgroundColor(string c)
		{
			bgcolor = ParseColor(c);
		}

		public virtual Color GetGridColor()
		{
			return GridColor;
		}

		public virtual void SetGridColor(ref Color c)
		{
			GridColor = c;
		}

		public virtual void SetGridColor(string c)
		{
			GridColor = ParseColor(c);
		}

		public virtual Color GetWeekendColor()
		{
			return WeekendColor;
		}

		public virtual void SetWeekendColor(ref Color c)
		{
			WeekendColor = c;
		}

		public virtual void SetWeekendColor(string c)
		{
			WeekendColor = ParseColor(c);
		}

		public virtual Color GetBarColor()
		{
			return barcolor;
		}

		public virtual void SetBarColor(ref Color c)
		{
			barcolor = c;
		}

		public virtual void SetBarColor(string c)
		{
			barcolor = ParseColor(c);
		}

		public virtual Color GetDependencyColor()
		{
			return depcolor;
		}

		public virtual void SetDependencyColor(ref Color c)
		{
			depcolor = c;
		}

		public virtual void SetDependencyColor(string c)
		{
			depcolor = ParseColor(c);
		}

		public virtual Color GetColor()
		{
			return color;
		}

		public virtual void SetColor(ref Color c)
		{
			color = c;
		}

		/// <summary>
		/// Goes through the ref overload rather than the field, so an override of SetColor(ref
		/// Color) also sees string input.
		/// </summary>
		public virtual void SetColor(string c)
		{
			Color mcolor = ParseColor(c);
			SetColor(ref mcolor);
		}

		public virtual Color GetCalendarColor()
		{
			return calColor;
		}

		public virtual void SetCalendarColor(ref Color c)
		{
			calColor = c;
		}

		public virtual void SetCalendarColor(string c)
		{
			calColor = ParseColor(c);
		}

		public virtual String[] GetColumnTitles()
		{
			// A null value gives an empty array rather than one empty title. Parts are not
			// trimmed, so "Name, Start" yields "Name" and " Start".
			if (columnTitles == null)
				return new String[0];
			return columnTitles.Split(new char[] { ',' });
		}

		public virtual void SetColumnTitles(string s)
		{
			columnTitles = s;
		}

		public string FormatDate(System.DateTime d)
		{
			// Every "a" becomes the AM/PM code "tt" and every "E" the full day name "dddd",
			// literal text included; "dd-MM-yyyy E" becomes "dd-MM-yyyy dddd".
			string ftime = calFormat.Replace("a", "tt").Replace("E", "dddd");
			// Invariant culture keeps day names and designators the same whatever the machine's
			// locale.
			return d.ToString(ftime, System.Globalization.DateTimeFormatInfo.InvariantInfo);
		}

		public virtual Color ParseColor(string color)
		{
			// Uses Task's parser so project and task colors are read the same way.
			return Task.ParseColor(color);
		}

		public virtual Wbs CreateWbs(string id, string label)
		{
			Wbs newWbs = new Wbs(id, label, this);
			if (allWbs.Count == 0)
				RootWbs = newWbs;
			allWbs.Add(newWbs);
			return newWbs;
		}

		internal virtual Task GetTaskByNumber(int pos)
		{
			// Positions start at 1: pos 1 reads tasks[0], and 0 or a value past the count makes
			// the ArrayList throw ArgumentOutOfRangeException.
			return (Task)tasks[pos - 1];
		}

		/// <summary>
		/// Invalidates the group, then each child in subEntities order, recursing into child
		/// groups; items that are neither groups nor tasks are ignored.
		/// </summary>
		private void Invalidate(Wbs wbs)
		{
			wbs.Invalidate();
			foreach (object item in wbs.GetSubEntities())
			{
				Wbs iwbs = item as Wbs;
				Task itask = item as Task;
				if (iwbs != null)
					Invalidate(iwbs);
				else if (itask != null)
					itask.Invalidate();
			}
		}

		internal void Invalidate()
		{
			// Every top-level group is walked, as the chart draws them all.
			foreach (Wbs wbs in allWbs)
				Invalidate(wbs);
		}
	}
}
