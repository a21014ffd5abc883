/*
 * Forms one node of the chart's group tree: it holds its own tasks, its child groups, and
 * subEntities, which keeps both kinds in the order they were added. Tasks made by CreateTask are
 * also registered with the owning project and get this group as their observer. The Object
 * callbacks forward task changes to the project's TaskChanged handler and keep one task selected
 * at a time within the group. GetMinDate and GetMaxDate recurse through child groups to find the
 * span that Draw turns into a summary bar.
 */
using System;
using System.Drawing;
using System.Collections;
using Aras.Client.Controls;

namespace Aras.Client.Controls
{
	public class Wbs : IInvaldatingControl
	{
		private string id;
		private string label;
		private Project project;
		private System.Collections.ArrayList subWbs = ArrayList.Synchronized(new ArrayList(10));
		private System.Collections.ArrayList tasks = ArrayList.Synchronized(new ArrayList(10));
		/// <summary>
		/// Project.Invalidate walks this list, so a child missing from it would never be
		/// invalidated.
		/// </summary>
		private System.Collections.ArrayList subEntities = ArrayList.Synchronized(new ArrayList(10));
		/// <summary>
		/// Set by AddSubWbs; stays null for groups made by Project.CreateWbs.
		/// </summary>
		private Wbs parent;
		
		public Wbs(string id, string label, Project project)
		{
			this.id = id;
			this.label = label;
			this.project = project;
		}

		public void SetParent(Wbs value)
		{
			parent = value;
		}

		public Wbs AddSubWbs(string id, string label)
		{
			// The child shares this group's project but is not added to the project's allWbs.
			Wbs wbs = new Wbs(id, label, project);
			wbs.SetParent(this);
			subWbs.Add(wbs);
			subEntities.Add(wbs);
			return wbs;
		}

		public ArrayList GetSubWbs()
		{
			return subWbs;
		}

		internal ArrayList GetSubEntities()
		{
			return subEntities;
		}

		public string GetId()
		{
			return id;
		}

		public void SetLabel(string value)
		{
			label = value;
		}

		public string GetLabel()
		{
			return label;
		}

		public ArrayList GetTasks()
		{
			return tasks;
		}

		internal int GetTasksCount()
		{
			return tasks.Count;
		}

		public Task CreateTask(string id, string name, ref System.DateTime startDate, ref System.DateTime endDate, int duration)
		{
			// Built with both dates; the duration is applied only when endDate is
			// GanttChart.DateTimeNull and is otherwise ignored.
			Task task = new Task(id, name, startDate, endDate, project, null);
			task.SetObserver(this);
			if (endDate == GanttChart.DateTimeNull)
				task.SetDuration(duration);
			tasks.Add(task);
			// Registering in the project list too is what lets Project.GetTaskByNumber find the
			// task.
			project.tasks.Add(task);
			subEntities.Add(task);
			return task;
		}

		/// <summary>
		/// Linear scan of this group's own tasks by GetIndex, without searching sub-groups; returns
		/// null when none match.
		/// </summary>
		public Task LookupTask(int i)
		{
			for (int j = 0; j < tasks.Count; j++)
			{
				Task task = (Task)tasks[j];
				if (task.GetIndex() == i)
					return task;
			}
			return null;
		}

		public void ObjectCreated(object what)
		{
			if (!(what is Task))
				return;
			// The IndexOf check makes repeated calls harmless. Unlike CreateTask, this path adds
			// nothing to subEntities or the project's task list.
			if (tasks.IndexOf(what) < 0)
			{
				tasks.Add(what);
				((Task) what).SetObserver(this);
			}
		}

		internal void ObjectChanged(object what)
		{
			// Changes are dropped when no handler is attached or the sender is not a Task.
			if (project.TaskChanged != null && what is Task)
				project.TaskChanged((Task)what);
		}

		internal void ObjectDestroyed(object what)
		{
		}

		internal void ObjectSelected(object what, bool state)
		{
			// Only selection is acted on: every other task of this group is cleared, while tasks
			// in other groups keep their state and deselection does nothing.
			if (state)
			{
				for (int i = 0; i < tasks.Count; i++)
				{
					Task task = (Task)tasks[i];
					if (task != what)
						task.SelState = false;
				}
			}
		}

		internal void ObjectChanged(object what, ref Color bgColor, ref Color selBgColor, ref Color textColor, ref Color selTextColor, Font font)
		{
		}

		/// <summary>
		/// Takes the earliest start date of the group's own tasks, then of each sub-group, skipping
		/// DateTimeNull as no date.
		/// </summary>
		public System.DateTime GetMinDate()
		{
			System.DateTime minDate = GanttChart.DateTimeNull;
			int len = tasks.Count;
			for (int i = 0; i < len; i++)
			{
				Task task = (Task)tasks[i];
				System.DateTime tdt = task.GetStartDate();
				if (tdt != GanttChart.DateTimeNull)
				{
					if (minDate == GanttChart.DateTimeNull || tdt < minDate)
						minDate = tdt;
				}
			}
			len = subWbs.Count;
			for (int i = 0; i < len; i++)
			{
				Wbs wbs = (Wbs)subWbs[i];
				System.DateTime tdt = wbs.GetMinDate();
				if (tdt != GanttChart.DateTimeNull)
				{
					if (minDate == GanttChart.DateTimeNull || tdt < minDate)
						minDate = tdt;
				}
			}
			return minDate;
		}

		/// <summary>
		/// Same fold as GetMinDate, using task end dates.
		/// </summary>
		public System.DateTime GetMaxDate()
		{
			System.DateTime maxDate = GanttChart.DateTimeNull;
			int len = tasks.Count;
			for (int i = 0; i < len; i++)
			{
				Task task = (Task)tasks[i];
				System.DateTime tdt = task.GetEndDate();
				if (tdt != GanttChart.DateTimeNull)
				{
					if (maxDate == GanttChart.DateTimeNull || tdt > maxDate)
						maxDate = tdt;
				}
			}
			len = subWbs.Count;
			for (int i = 0; i < len; i++)
			{
				Wbs wbs = (Wbs)subWbs[i];
				System.DateTime tdt = wbs.GetMaxDate();
				if (tdt != GanttChart.DateTimeNull)
				{
					if (maxDate == GanttChart.DateTimeNull || tdt > maxDate)
						maxDate = tdt;
				}
			}
			return maxDate;
		}

		internal void Draw(Graphics g, System.Drawing.Point location, int Height, float DayWidth, Color color)
		{
			using (Brush fillBrush = new SolidBrush(color))
			{
				// Height / 2.5 is a double division truncated to int: with Height 20 the bar runs
				// from Y+8 to Y+12 and its end hooks reach Y+16.
				int upperYPoint = location.Y + (int)(Height / 2.5);
				int Xbegin = location.X;
				// AddDays(1) counts the last day in full: a range of the 1st to the 3rd spans 3
				// days, so with DayWidth 10 the bar is 30 pixels wide.
				int Xend = Xbegin + (int)((GetMaxDate().AddDays(1) - GetMinDate()).TotalDays * DayWidth);
				int lowerYPoint = location.Y + Height - (int)(Height / 2.5);
				int middleHookPoint = lowerYPoint + 4;
				// Each end hook is 6 pixels wide, with its tip in the middle at 3.
				int arrowPointDelta = 6;
				// Traces the top edge, down the right side, a downward tip near the right end,
				// across the bottom, a second tip near the left end, then back up.
				Point[] points = new Point[8]
	{
				new Point(Xbegin ,upperYPoint),
				new Point(Xend, upperYPoint),
				new Point(Xend , lowerYPoint),
				new Point(Xend - arrowPointDelta / 2, middleHookPoint),
				new Point(Xend - arrowPointDelta, lowerYPoint),
				new Point(Xbegin + arrowPointDelta, lowerYPoint),
				new Point(Xbegin + arrowPointDelta / 2, middleHookPoint),
				new Point(Xbegin , lowerYPoint)
	};
				g.FillPolygon(fillBrush, points, System.Drawing.Drawing2D.FillMode.Alternate);
			}
		}

		public void Invalidate()
		{
		}
	}
}
