/*
 * Draws a Gantt chart for a project tree: a header control paints two rows of date labels, and a
 * chart box with its own scroll bars paints gridlines, weekend hatching and bars for the visible
 * WBS items and tasks. SetDelta picks each header row's unit and the pixels per day, then builds
 * one KnotMeter per row. The viewer classes step those shared date cursors across the visible
 * range on every paint. Horizontal scrolling repaints header and body, while vertical scrolling is
 * passed to the tree grid so chart rows stay level with tree rows.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;

using Aras.Client.Controls.Public;

namespace Aras.Client.Controls
{
    class GanttChart : ContainerControl
    {
    	#region GanttChartStyleSetup
    	/// <summary>
    	/// Colors and fonts read from the project in the constructor; the chart body reads them
    	/// from the Setup field, while the header viewers get a copy of the struct passed by value.
    	/// </summary>
    	internal struct StyleSetup
    	{
            #region private-fields
            internal Color WbsColor;
            internal Color TaskColor;
            internal Color DefaultTaskColor;
            internal Color WeekendColor;
            internal Color DefaultTaskProgressColor;
            internal Color BackColor;
            internal Color GridColor;
            internal Color HeaderLabelColor;
            internal Color ProgressColor;
            internal Color DependencyColor;
            internal Font TextFont;
            internal Font HeaderLabelFont;
            #endregion
    	}
        #endregion	
          
        #region ChartBox
        //UserControl Change scrollability settings
        private class ChartBox : Control
        {
            #region Class-members
            /// <summary>
            /// The scroll bars and visiblePart are sized and placed only by RecalcScrollBars;
            /// visiblePart keeps its default top-left position and is the surface the chart body
            /// paints on.
            /// </summary>
            public VScrollBar VScroll;
            public HScrollBar HScroll;
            public UserPaintControl visiblePart;

            /// <summary>
            /// Full scrollable content size in pixels; the bars' Maximum values are taken from it.
            /// </summary>
            private Size innerSpace = new Size(0, 0);
            #endregion

            #region initialization

            /// <summary>
            /// The three children are created without bounds and stay unplaced until
            /// RecalcScrollBars runs, which the InnerSpace setter and GanttChart.UpdateCBox call.
            /// </summary>
            public ChartBox()
            {
                HScroll = new HScrollBar();
                Controls.Add(HScroll);  

                VScroll = new VScrollBar();
                Controls.Add(VScroll);  
             
                visiblePart = new UserPaintControl();
                Controls.Add(visiblePart);  
                
            } // C-tor
            #endregion

            #region Methods
            public Size InnerSpace
            {
                get { return innerSpace; }
                set { innerSpace = value; RecalcScrollBars(); }
            }
            internal bool HScrollbarVisibleIfHidden { get; set; }
            internal bool VScrollbarVisibleIfHidden { get; set; }

            /// <summary>
            /// When both bars show, the square where they meet belongs to neither, so it is filled
            /// with the system control color.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                if (HScroll.Visible && VScroll.Visible)
                    e.Graphics.FillRectangle(SystemBrushes.Control, HScroll.Bounds.Right, VScroll.Bounds.Bottom, VScroll.Width, HScroll.Height);
            }

            /// <summary>
            /// Chooses which bars show, then sizes visiblePart, sets the bar ranges and bounds, and
            /// finally pulls each Value back into range. It reads this control's current Width and
            /// Height, so it must run after any resize.
            /// </summary>
            public void RecalcScrollBars()
            {
                // Room left for content once the other bar takes its strip, so one bar appearing
                // can force the other to appear too.
                int w = this.Width - VScroll.Width;
                int h = this.Height - HScroll.Height;

                // Example with a 300x200 box and 17-pixel bars (w=283, h=183): content 290x190
                // gets both bars, while 290x150 gets neither, because 290 still fits the full 300
                // width when no vertical bar is needed.
                if (InnerSpace.Width > w && InnerSpace.Height > h)
                {
                    HScroll.Visible = true;
                    VScroll.Visible = true;
                }
                else if (InnerSpace.Height > this.Height && InnerSpace.Width <= w)
                {
                    HScroll.Visible = false;
                    VScroll.Visible = true;
                }
                else if (InnerSpace.Width > this.Width && InnerSpace.Height <= h)
                {
                    HScroll.Visible = true;
                    VScroll.Visible = false;
                }
                else
                {
                    HScroll.Visible = false;
                    VScroll.Visible = false;
                }


                if (HScroll.Visible)
                    visiblePart.Height = Height - HScroll.Height;
                else
                    visiblePart.Height = Height;

                if (VScroll.Visible)
                    visiblePart.Width = Width - VScroll.Width;
                else
                    visiblePart.Width = Width;

                // Keeps the sizes from going negative when the box is thinner than a bar.
                if (visiblePart.Width <= 0) visiblePart.Width = 0;
                if (visiblePart.Height <= 0) visiblePart.Height = 0;

                // Maximum is the full content size and LargeChange the visible size, so the thumb
                // covers the visible fraction of the content.
                HScroll.Maximum = InnerSpace.Width;
                VScroll.Maximum = InnerSpace.Height;
                HScroll.LargeChange = visiblePart.Width;
                VScroll.LargeChange = visiblePart.Height;
                HScroll.Minimum = 0;
                VScroll.Minimum = 0;

                
                if (HScroll.Visible && VScroll.Visible)
                {
                    HScroll.SetBounds(0, this.Height - HScroll.Height, 
                                            this.Width - VScroll.Width, HScroll.Height);
                    VScroll.SetBounds(this.Width - VScroll.Width, 0,
                                            VScroll.Width, this.Height - HScroll.Height);
                }
                else if (HScroll.Visible)
                    HScroll.SetBounds(0, this.Height - HScroll.Height, this.Width, HScroll.Height);
                else if (VScroll.Visible)
                    VScroll.SetBounds(this.Width - VScroll.Width, 0, VScroll.Width, this.Height);

                // A hidden bar is reset to 0. A shown one is pulled back so that Value plus the
                // visible size does not pass Maximum: Maximum 1000, visible 400 and Value 700
                // become 600. Changing Value raises ValueChanged, so the chart's scroll handlers
                // can run from inside this method.
                if (!VScroll.Visible)
                    VScroll.Value = 0;
                else if (VScroll.Value + visiblePart.Height > VScroll.Maximum)
                    VScroll.Value = VScroll.Maximum - visiblePart.Height >= 0 ? VScroll.Maximum - visiblePart.Height : 0;

                if (!HScroll.Visible)
                    HScroll.Value = 0;
                else if (HScroll.Value + visiblePart.Width > HScroll.Maximum)
                    HScroll.Value = HScroll.Maximum - visiblePart.Width >= 0 ? HScroll.Maximum - visiblePart.Width : 0;
                
            }
            #endregion
        }
        #endregion

        #region class IntWrapper+KnotMeter
        /// <summary>
        /// Unit of one header cell; SetDelta assigns one to each header row.
        /// </summary>
        private enum IntervalType
        {
            Day = 0,
            Week = 1,
            Month = 2,
            Quarter = 3,
            HalfYear = 4,
            Year = 5
        };


        /// <summary>
        /// A date cursor that moves in fixed steps of days, then months, then years. The viewers
        /// measure x positions from MinDate.
        /// </summary>
        private class KnotMeter  
        {
            private int ShiftDays = 0, 
                        ShiftMonth = 0,
                        ShiftYears = 0;
            public DateTime Date,
                            MinDate,
                            MaxDate;

            public KnotMeter(DateTime SomeDate, int ShiftDays, int ShiftMonth, int ShiftYears)
            {
                this.Date = SomeDate;
                this.ShiftDays = ShiftDays;
                this.ShiftMonth = ShiftMonth;
                this.ShiftYears = ShiftYears;
            }

            /// <summary>
            /// Returns the next knot without moving Date; callers assign the result back. Days are
            /// added first, then months, then years.
            /// </summary>
            public DateTime GetNext()
            {
                DateTime ndate = Date.AddDays(ShiftDays);
                 ndate = ndate.AddMonths(ShiftMonth);
                ndate = ndate.AddYears(ShiftYears);
                return ndate;
                
            }
            public DateTime GetPrev()
            {
                DateTime ndate = Date.AddDays(-ShiftDays);
                ndate = ndate.AddMonths(-ShiftMonth);
                ndate = ndate.AddYears(-ShiftYears);
                return ndate;
            }
            /// <summary>
            /// Leaves Date on the earliest knot strictly after BeaconDate. It steps forward if Date
            /// is at or before the beacon and backward otherwise; each step needs at least one
            /// nonzero shift to make progress.
            /// </summary>
            public void ShiftDateToAfter(DateTime BeaconDate)
            {
                if (Date <= BeaconDate)
                {
                    while (Date <= BeaconDate)
                            Date = GetNext();
                    return;
 
                }
                DateTime tdate = Date;
                // GetPrev reads Date, which was just set to tdate, so the loop walks back one knot
                // per pass and Date keeps the last knot still after the beacon.
                for (; tdate > BeaconDate; tdate = GetPrev())
                    Date = tdate;

            }

            /// <summary>
            /// Mirror of ShiftDateToAfter: leaves Date on the latest knot strictly before
            /// BeaconDate. Example with 7-day steps, Date at day 0 and the beacon at day 9: knots 0
            /// and 7 are kept, day 14 ends the loop, so Date ends at day 7.
            /// </summary>
            public void ShiftDateToBefore(DateTime BeaconDate)
            {
                if (Date >= BeaconDate)
                {
                    while (Date >= BeaconDate)
                            Date = GetPrev();
                    return;

                }
                DateTime tdate = Date;
                for (; tdate < BeaconDate; tdate = GetNext())
                    Date = tdate;
            }
        }

        /// <summary>
        /// Forwards cursor members to a wrapped KnotMeter, so the viewers move the shared meters
        /// held in GridKnotMeters. The base KnotMeter, built with zero shifts, is never stepped.
        /// These members hide KnotMeter's non-virtual ones, so they take effect only when called
        /// through a KnotWrapper-typed reference, as the viewers do.
        /// </summary>
        private abstract class KnotWrapper : KnotMeter
        {
            protected KnotMeter knotMeter;
            
            public KnotWrapper() : base(DateTime.Now, 0, 0, 0) {  }
            public KnotWrapper(KnotMeter knotMeter) : base(DateTime.Now, 0, 0, 0) { this.knotMeter = knotMeter; }
            public virtual DateTime GetNext() { return knotMeter.GetNext(); }
            public virtual DateTime GetPrev() { return knotMeter.GetPrev();}
            public virtual void ShiftDateToAfter(DateTime BeaconeDate)
            {
                knotMeter.ShiftDateToAfter(BeaconeDate);
            }
            public virtual  void ShiftDateToBefore(DateTime BeaconeDate)
            {
                knotMeter.ShiftDateToBefore(BeaconeDate);
            }
            /// <summary>
            /// Hides the base Date field and writes to the wrapped meter, so after a viewer's Draw
            /// that meter's Date lies past the last visible day; the next paint realigns it with
            /// ShiftDateToBefore.
            /// </summary>
            public virtual DateTime Date
            {
                get
                {
                    return knotMeter.Date;
                }
                set
                {
                    knotMeter.Date = value;
                }
            }
            public virtual DateTime MinDate
            {
                get
                {
                    return knotMeter.MinDate;
                }
                set
                {
                    knotMeter.MinDate = value;
                }
            }
            public virtual DateTime MaxDate
            {
                get
                {
                    return knotMeter.MaxDate;
                }
                set
                {
                    knotMeter.MaxDate = value;
                }
            }

        }


        //
        private class LongFormatKnotViewer : KnotWrapper
        {
            public LongFormatKnotViewer(KnotMeter knotMeter):base(knotMeter){}
            /// <summary>
            /// Starts from the latest knot before the first visible day, so a cell that is partly
            /// scrolled off still gets its gridline and label. Each pass draws the line at the knot
            /// and the label in the span up to the next knot, then advances. scrollshift turns
            /// chart x into control x.
            /// </summary>
            public void Draw(Graphics g, Rectangle clipRect, StyleSetup setup, float Width, 
                             DateTime firstVisibleDay, DateTime lastVisibleDay, IntervalType itype, int scrollshift)
            {
                using (Pen gridpen = new Pen(setup.GridColor))
                using (SolidBrush textBrush = new SolidBrush(setup.HeaderLabelColor))
                
                
                {
                    StringFormat format = new StringFormat(StringFormatFlags.NoWrap);
                    format.Alignment = StringAlignment.Near;
                    format.LineAlignment = StringAlignment.Center;
                    
                    ShiftDateToBefore(firstVisibleDay);
                    while (Date <= lastVisibleDay )
                    {
                        int DateX = GetDateX(Date, Width)-scrollshift;
                        int DateY = clipRect.Top;
                        int DateY2 = clipRect.Bottom;

                        g.DrawLine(gridpen, DateX, DateY, DateX, DateY2);
                        
                        int DateX2 = GetDateX(GetNext(), Width)-scrollshift;
                        int shift = 3;
                        // The label is left-aligned 3 pixels right of the gridline and is given
                        // the cell's width as its box, so long text is cut at the box edge.
                        RectangleF textbounds = new RectangleF(DateX + shift, DateY, DateX2-DateX, DateY2-DateY);
                        string datestr = HeaderDateToString(Date, itype);
                        g.DrawString(datestr, setup.HeaderLabelFont, textBrush, textbounds, format);
                        Date = GetNext();

                    } 

                }
            }
            /// <summary>
            /// Pixels from MinDate, read from the wrapped meter, at Width pixels per day,
            /// truncated: 3.5 days at 20 pixels is 70.
            /// </summary>
            private int GetDateX(DateTime Date, float Width)
            {
                return (int)((Date - MinDate).TotalDays * Width);
            }
            /// <summary>
            /// Long labels for the upper header row. Quarter and half numbers come from the month:
            /// month 5 gives (5-1)/3+1 = 2 and (5-1)/6+1 = 1. The quoted apostrophe in the format
            /// strings is emitted as a literal before the two-digit year.
            /// </summary>
            private string HeaderDateToString(DateTime date, IntervalType itype)
            {
                   switch (itype)
                    {
                        case IntervalType.Day:
                             return "" + date.Day ;
                        case IntervalType.Week:
                             return date.ToString("MMM d \"'\"yy");
                        case IntervalType.Month:
                             return date.ToString("MMM \"'\"yy");
                        case IntervalType.Quarter:
                             return "Qtr " + ((date.Month-1)/3+1) + date.ToString("\",\" yyyy");
                        case IntervalType.HalfYear:
                             return "Half " + ((date.Month-1)/6+1) + date.ToString("\",\" yyyy");
                        default:
                             return date.ToString("yyyy");
                    }
                
            }

        }

        //
        private class ShortFormatKnotViewer : KnotWrapper
        {
            public ShortFormatKnotViewer(KnotMeter knotMeter):base(knotMeter){}
            /// <summary>
            /// Same walk as the long viewer, but each label is centered in its whole cell with no
            /// offset.
            /// </summary>
            public void Draw(Graphics g, Rectangle clipRect, StyleSetup setup, float Width, 
                             DateTime firstVisibleDay, DateTime lastVisibleDay, IntervalType itype, int scrollshift)
            {
                using (Pen gridpen = new Pen(setup.GridColor))
                using (SolidBrush textBrush = new SolidBrush(setup.HeaderLabelColor))
                
                
                {
                    StringFormat format = new StringFormat(StringFormatFlags.NoWrap);
                    format.Alignment = StringAlignment.Center;
                    format.LineAlignment = StringAlignment.Center;
                    ShiftDateToBefore(firstVisibleDay);
                    while (Date <= lastVisibleDay )
                    {
                        int DateX = GetDateX(Date, Width)-scrollshift;
                        int DateY = clipRect.Top;
                        int DateY2 = clipRect.Bottom;

                        g.DrawLine(gridpen, DateX, DateY, DateX, DateY2);

                        int DateX2 = GetDateX(GetNext(), Width)-scrollshift;

                        RectangleF textbounds = new RectangleF(DateX, DateY, DateX2-DateX, DateY2-DateY);
                        string datestr = HeaderDateToString(Date, itype);
                        g.DrawString(datestr, setup.HeaderLabelFont, textBrush, textbounds, format);
                        Date = GetNext();
                    } 

                }
            }
            private int GetDateX(DateTime Date, float Width)
            {
                return (int)((Date - MinDate).TotalDays * Width);
            }
            /// <summary>
            /// Short labels for the lower header row; a week cell shows only the day of month of
            /// its first day.
            /// </summary>
            private string HeaderDateToString(DateTime date, IntervalType itype)
            {

                switch (itype)
                {
                    case IntervalType.Day:
                        return "" + date.Day;
                    case IntervalType.Week:
                        return "" + date.Day;
                    case IntervalType.Month:
                        return date.ToString("MMM");
                    case IntervalType.Quarter:
                        return "Q" + ((date.Month - 1) / 3 + 1); 
                    case IntervalType.HalfYear:
                        return "H" + ((date.Month - 1) / 6 + 1);
                    default:
                        return date.ToString("yyyy");
                }
                
            }

        }

        //
        private class ChartFormatKnotViewer : KnotWrapper
        {
            public ChartFormatKnotViewer(KnotMeter knotMeter) : base(knotMeter) { }

            /// <summary>
            /// Draws a vertical gridline at every knot from the top of the content down to the clip
            /// bottom plus the vertical scroll, and in DAY mode hatches each Saturday and Sunday
            /// cell. GetDateX reads MinDate from the wrapped meter, which DrawHeader sets on each
            /// header paint.
            /// </summary>
            public void Draw(Graphics g, Pen pen, Brush brush, Rectangle clipRect, float Width, Times_Fields Delta,
                             DateTime firstVisibleDay, DateTime lastVisibleDay, int scrollShiftX, int scrollShiftY)
            {
                ShiftDateToBefore(firstVisibleDay);
                while (Date <= lastVisibleDay )
                {
                int DateX = GetDateX(Date, Width) - scrollShiftX;
                g.DrawLine(pen, DateX, 0, DateX, clipRect.Bottom + scrollShiftY);

                if (Delta == Times_Fields.DAY)
                {
                    // knotMeter.Date is the same value as Date: the knot at the cell's left edge.
                    // The fill starts one pixel to the right so the gridline stays visible. The
                    // scroll shift cancels in the width, leaving next x minus this x, e.g. 20 at
                    // 20 pixels a day.
                    if (knotMeter.Date.DayOfWeek == DayOfWeek.Saturday || knotMeter.Date.DayOfWeek == DayOfWeek.Sunday)
                    {
                        int width = GetDateX(GetNext(), Width) - scrollShiftX - (GetDateX(Date, Width) - scrollShiftX);
                        g.FillRectangle(brush, DateX + 1, 0, width, clipRect.Bottom + scrollShiftY);
                    }
                }
                Date = GetNext();
            } 

        }
        private int GetDateX(DateTime Date, float Width)
        {
            return (int)((Date - MinDate).TotalDays * Width);
        }

    }
        #endregion

        #region class UserPaintControl
        private class UserPaintControl : Control
        {
            public UserPaintControl()
                : base()
            {
                // Paint handlers draw into an off-screen buffer and the separate background erase
                // is skipped.
                SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            }
        }
        #endregion

        #region members
        
        /// <summary>
        /// Current scroll offsets in pixels, used by the paint handlers; the vertical one holds the
        /// offset the tree grid actually reached.
        /// </summary>
        int scrollVerticalShift = 0;
        int scrollHorizontalShift = 0;
        internal int HeaderHeight;
        Project project;
        ProjectTree projectTree;
        ChartBox CBox;
        Control CHeader;  
        /// <summary>
        /// Unit per header row: index 0 is the upper long-label row and index 1 the lower row,
        /// whose knots also place the chart body's vertical gridlines.
        /// </summary>
        readonly IntervalType[] RowsIntervalTypes = new IntervalType[2];
        /// <summary>
        /// Pixels per day; SetDelta replaces this initial value, and every date-to-x conversion and
        /// the chart's date padding depend on it.
        /// </summary>
        float DayWidth = 40/2;
        /// <summary>
        /// Height of each header row; the header is two rows tall.
        /// </summary>
        int RowHeight = 40/2;
        /// <summary>
        /// Date cursors paired with RowsIntervalTypes; SetDelta rebuilds them and every paint moves
        /// them.
        /// </summary>
        readonly KnotMeter[] GridKnotMeters = new KnotMeter[2];

        StyleSetup Setup;
        Times_Fields Delta;

        #endregion

        #region OOTB definitions

        /// <summary>
        /// Value the project returns for a missing date; the chart range then falls back to today.
        /// </summary>
        internal static DateTime DateTimeNull = DateTime.MinValue;

        #endregion //OOTB definitions


        #region initialization

        /// <summary>
        /// Order matters: Setup is filled before the header and box take its back color, and
        /// SetDelta runs last because it sizes CBox and computes dates from the project.
        /// </summary>
        public GanttChart(ProjectTree tree)
        {
            Application.EnableVisualStyles();

            HeaderHeight = RowHeight * 2;
            
            project = tree.GetProject();
            projectTree = tree;

            // Set default style.
            Setup.BackColor = project.GetBackgroundColor();
            Setup.DefaultTaskColor = project.GetBarColor();
            Setup.DefaultTaskProgressColor = project.GetProgressColor();
            Setup.WbsColor = Color.Black;
            Setup.TaskColor = project.GetBarColor();
            Setup.WeekendColor = project.GetWeekendColor();

            Setup.TextFont = project.GetFont();
            Setup.GridColor = project.GetGridColor();
            Setup.HeaderLabelColor = project.GetCalendarColor();
            Setup.HeaderLabelFont = project.GetCalendarFont();
            Setup.ProgressColor = project.GetProgressColor();
            Setup.DependencyColor = project.GetDependencyColor();
            
            // Create and setup the new header control.
            CHeader = new UserPaintControl();
            Controls.Add(CHeader);
            // The header paints through DrawHeader using the stored scroll offsets.
            CHeader.Paint += this.DrawHeader;

            CHeader.BackColor = this.Setup.BackColor;
            CHeader.Height = RowHeight * 2;

            CHeader.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;


            // Create and setup the chartbox
            CBox = new ChartBox();
            Controls.Add(CBox);

            CBox.BackColor = Setup.BackColor;
            // The body paints on visiblePart, the part of the box not covered by scroll bars.
            CBox.visiblePart.Paint += this.DrawChart;
            //Binds actions on scroll changed
            CBox.HScroll.ValueChanged += HScroll_ValueChanged;
            CBox.VScroll.ValueChanged += VScroll_ValueChanged;

            // Setup task markers.
            SetDelta(project.GetDelta());
  
        } // C-tor

        /// <summary>
        /// Horizontal scrollbar
        /// </summary>
        internal HScrollBar HScrollBar
        {
            get { return CBox.HScroll; }
        }

        /// <summary>
        /// Vertical scrollbar
        /// </summary>
        internal VScrollBar VScrollBar
        {
            get { return CBox.VScroll; }
        }

        #endregion


        #region date calculations

        /// <summary>
        /// Last chart date: the project's latest date, or today if it has none, plus enough whole
        /// days for about 40 pixels of margin, e.g. 2 days at 20 pixels a day or 41 days at
        /// 0.98630136.
        /// </summary>
        private DateTime GetMaxChartDate()
        {
            DateTime MaxProjectDate = project.GetMaxDate();
            
            if (MaxProjectDate == DateTimeNull) 
                MaxProjectDate = DateTime.Today;
            
            int deltaPixels = 40;
            return MaxProjectDate.AddDays(Math.Ceiling(deltaPixels / DayWidth));
        }

        /// <summary>
        /// First chart date and the origin of every x position; padded the same way on the left.
        /// </summary>
        private DateTime GetMinChartDate()
        {
            DateTime MinProjectDate = project.GetMinDate();

            if (MinProjectDate == DateTimeNull)
                MinProjectDate = DateTime.Today;

            int deltaPixels = 40;
            return MinProjectDate.AddDays(-Math.Ceiling(deltaPixels / DayWidth));
        }

        /// <summary>
        /// Converts a content x to a date: 100 pixels at 20 pixels a day is 5 days after the
        /// chart's first date.
        /// </summary>
        private DateTime GetMaxVisibleDate(int maxVisibleX)
        {
            return GetMinChartDate().AddDays(maxVisibleX / DayWidth);
        }

        private DateTime GetMinVisibleDate(int minVisibleX)
        {
            return GetMinChartDate().AddDays(minVisibleX / DayWidth);
        }

        /// <summary>
        /// Sums the heights of the tree grid's expanded rows so the scrollable height matches the
        /// tree; an empty tree gives 0.
        /// </summary>
        private int GetChartHeight()
        {
            ReadOnlyCollection<Row> ExpandedItems = projectTree.TreeGrid.GetAllExpandedItems();
            int RealHeight = 0;
            foreach (Row row in ExpandedItems)
            {
                RealHeight += row.Height;
            }
            return RealHeight;
        }

        /// <summary>
        /// Whole chart span in pixels, truncated.
        /// </summary>
        private int GetChartWidth()
        {
            return (int)((GetMaxChartDate() - GetMinChartDate()).TotalDays * DayWidth);
        }

        #endregion
		
        #region event implemented

        /// <summary>
        /// Layout can be raised before the constructor has created CBox, for example when CHeader
        /// is added; the guard skips that pass.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            if (CBox == null)
                return;
            UpdateCBox();
            base.OnLayout(levent);
        }

        #endregion //event implemented


 #region public methods

        /// <summary>
        /// Sets the time scale: header units and pixels per day for each delta. DAY gives 20-pixel
        /// day cells, WEEK's 40/14 gives 20-pixel weeks, and MONTH's 0.98630136 gives 360 pixels
        /// for 365 days. A delta not in the switch keeps the previous units and width.
        /// </summary>
        internal void SetDelta(Times_Fields idelta)
        {
            Delta = idelta;
            // Adjust intervals and initial sizes to align default rule with selected delta.
            switch (this.Delta)
            {
                case Times_Fields.DAY:
                    RowsIntervalTypes[0] = IntervalType.Week;
                    RowsIntervalTypes[1] = IntervalType.Day;
                    DayWidth = 20f;
                    break;
                case Times_Fields.WEEK:
                    RowsIntervalTypes[0] = IntervalType.Month;
                    RowsIntervalTypes[1] = IntervalType.Week;
                    DayWidth = 40f / 14;
                    break;
                case Times_Fields.MONTH:
                    RowsIntervalTypes[0] = IntervalType.Quarter;
                    RowsIntervalTypes[1] = IntervalType.Month;
                    DayWidth = 0.98630136f;
                    break;
                case Times_Fields.QUARTER:
                    RowsIntervalTypes[0] = IntervalType.Year;
                    RowsIntervalTypes[1] = IntervalType.Quarter;
                    DayWidth = 0.21978022f;
                    break;
                case Times_Fields.YEAR:
                    RowsIntervalTypes[0] = IntervalType.Year;
                    RowsIntervalTypes[1] = IntervalType.HalfYear;
                    DayWidth = 0.10989011f;
                    break;
            }
            // Create new row knots to align ticks with new delta.
            GridKnotMeters[0] = GetKnotMeter(RowsIntervalTypes[0]);
            GridKnotMeters[1] = GetKnotMeter(RowsIntervalTypes[1]);

            // Recomputes the scrollable size for the new scale, then repaints.
            OnChartSizeChanged();
            base.Refresh();
        }

        /// <summary>
        /// Places the chart box below the header across the full width, then recalculates its bars
        /// for the new size.
        /// </summary>
        private void UpdateCBox()
        {
            CBox.SetBounds(0, CHeader.Height, this.Width, this.Height - CHeader.Height);
            CBox.RecalcScrollBars();
        }

        internal void OnChartSizeChanged()
        {
            CBox.InnerSpace = new Size(GetChartWidth(), GetChartHeight());
            UpdateCBox();
            // Mono's Refresh repaints the box but not the bars' part inside it.
            CBox.visiblePart.Invalidate();
        }

        internal Size ChartSize
        {
            get { return CBox.InnerSpace; }
        }
        /// <summary>
        /// Scrolls the chart to a vertical offset, but only while the bar is shown and the value
        /// does not pass Maximum. Setting Value raises ValueChanged, whose handler replaces
        /// scrollVerticalShift with the offset the tree grid reached. A negative value makes
        /// ScrollBar.Value throw.
        /// </summary>
        internal int VerticalShift
        {
            set {
                if (CBox.VScroll.Maximum >= value && CBox.VScroll.Visible)
                {
                    scrollVerticalShift = value;
                    CBox.VScroll.Value = value;
                    UpdateCBox();
                }
            }
        }

#endregion //public methods


#region knot meters setup

        /// <summary>
        /// Builds a cursor for one unit, anchored near the chart's first date. ShiftDateToBefore
        /// aligns it to the visible range later, so the anchor only fixes where the knots fall.
        /// </summary>
        private KnotMeter GetKnotMeter(IntervalType interval)
        {
            DateTime MinDate = GetMinChartDate();
            switch (interval)
            {
                case IntervalType.Day:
                    return new KnotMeter(MinDate, 1, 0, 0);
                case IntervalType.Week:
                    // align to date next to MinDate, matching first day in week
                    DayOfWeek firstDay = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
                    int shiftDays;
                    // shiftDays is how many days the culture's first weekday falls after Monday.
                    switch (firstDay)
                    {
                        case DayOfWeek.Tuesday:
                            shiftDays = 1;
                            break;
                        case DayOfWeek.Wednesday:
                            shiftDays = 2;
                            break;
                        case DayOfWeek.Thursday:
                            shiftDays = 3;
                            break;
                        case DayOfWeek.Friday:
                            shiftDays = 4;
                            break;
                        case DayOfWeek.Saturday:
                            shiftDays = 5;
                            break;
                        case DayOfWeek.Sunday:
                            shiftDays = 6;
                            break;
                        case DayOfWeek.Monday:
                        default: 
                            shiftDays = 0;
                            break;
                    }
                    // Goes back to the Monday of MinDate's week, then forward shiftDays. With
                    // Sunday first (6) and MinDate on a Wednesday, this gives +4, the Sunday
                    // after. With Monday first and MinDate on a Thursday, it gives -3.
                    switch (MinDate.DayOfWeek)
                    {
                        case DayOfWeek.Monday: return  new KnotMeter(MinDate.AddDays(shiftDays - 0), 7, 0, 0);
                        case DayOfWeek.Tuesday: return new KnotMeter(MinDate.AddDays(shiftDays - 1), 7, 0, 0);
                        case DayOfWeek.Wednesday: return new KnotMeter(MinDate.AddDays(shiftDays - 2), 7, 0, 0);
                        case DayOfWeek.Thursday: return new KnotMeter(MinDate.AddDays(shiftDays - 3), 7, 0, 0);
                        case DayOfWeek.Friday: return new KnotMeter(MinDate.AddDays(shiftDays - 4), 7, 0, 0);
                        case DayOfWeek.Saturday: return new KnotMeter(MinDate.AddDays(shiftDays - 5), 7, 0, 0);
                        case DayOfWeek.Sunday: return new KnotMeter(MinDate.AddDays(shiftDays - 6), 7, 0, 0);
                        default: return new KnotMeter(MinDate, 7, 0, 0);
                    }
                case IntervalType.Month:
                    // Month, quarter, half-year and year knots start on January 1 of the first
                    // date's year, so quarters fall on months 1, 4, 7 and 10.
                    return new KnotMeter(new DateTime(MinDate.Year, 1, 1), 0, 1, 0);
                case IntervalType.Quarter:
                    return new KnotMeter(new DateTime(MinDate.Year, 1, 1), 0, 3, 0);
                case IntervalType.HalfYear:
                    return new KnotMeter(new DateTime(MinDate.Year, 1, 1), 0, 6, 0);
                case IntervalType.Year:
                default:
                    return new KnotMeter(new DateTime(MinDate.Year, 1, 1), 0, 0, 1);
            }
        }

#endregion


#region painting the Chart

        private void DrawChart(Object sender, PaintEventArgs e)
        {
            DrawChart(e, new Point(scrollHorizontalShift, scrollVerticalShift));
        }

        /// <summary>
        /// Paints the body for a given scroll position. Gridlines and weekend hatching for the
        /// clip's date range come first, then a dotted row separator and a bar for each entity, so
        /// bars draw over the grid.
        /// </summary>
        internal void DrawChart(PaintEventArgs e, Point scrollPosition) 
        {
            project.Invalidate();

            Graphics g = e.Graphics;
            Rectangle clipRect = e.ClipRectangle;

            ReadOnlyCollection<Row> ExpandedItems = projectTree.TreeGrid.GetAllExpandedItems();

            string visibleItemsIds = projectTree.GetVisibleItemsIds();
            // Drawing both chart borders and dashed grid lines (if necessary).
            using (Pen gridpen = new Pen(Setup.GridColor))
            {
            	gridpen.DashStyle = DashStyle.Dot;  

                using (Brush weekendBrush = new HatchBrush(HatchStyle.Percent50, Setup.WeekendColor, Color.White))
                {     
                    // Clip edges are in visiblePart coordinates; adding the horizontal scroll
                    // gives content x before converting to dates.
                    DateTime firstVisibleDate = GetMinVisibleDate(clipRect.Left + scrollPosition.X); 
                    DateTime lastVisibleDate = GetMaxVisibleDate(clipRect.Right + scrollPosition.X);

                    // The lower header row's meter, so body gridlines line up with the lower
                    // header ticks.
                    KnotMeter km = GridKnotMeters[1];
                    ChartFormatKnotViewer kview = new ChartFormatKnotViewer(km);
                    kview.Draw(g, gridpen, weekendBrush, clipRect, DayWidth, Delta,
                               firstVisibleDate, lastVisibleDate, scrollPosition.X, scrollPosition.Y);
                }

                // Collect the list of WBSs and tasks and draw it.
                ArrayList WbSlist = ArrayList.Synchronized(new ArrayList(10));
                // Builds the rows in tree order, every top-level WBS in turn; index i must match
                // ExpandedItems[i] for bars to sit on the right rows.
                foreach (Wbs wbs in project.GetAllWbs())
                    FillDrawWbsList(wbs, visibleItemsIds, WbSlist);


                Task.DependencyColor = Setup.DependencyColor;

                // y sums the heights of the rows above, in content coordinates; every row is
                // walked, not only those inside the clip.
                for (int i = 0, y = 0; i < WbSlist.Count; i++)
                {
                    // Row i of the tree grid supplies the height for entity i, so ExpandedItems
                    // needs at least as many rows as WbSlist has entries.
                    Row cuurentRow = ExpandedItems[i];
                    // Compute boundings.
                    int realY = GetRealY(y, scrollPosition.Y)-1;
                    // The separator sits one pixel above each row's top except the first; after
                    // the last row a closing line is drawn at its bottom.
                    if (i != 0)
                        g.DrawLine(gridpen, clipRect.Left,
                                   realY, clipRect.Right, realY);
                    if (i + 1 == WbSlist.Count)
                        g.DrawLine(gridpen, clipRect.Left,
                                   realY + cuurentRow.Height, clipRect.Right, realY + cuurentRow.Height);



                    // A WBS bar starts at its earliest date and a task bar at its start date; both
                    // get the row height and pixels per day to size themselves.
                    if (WbSlist[i] is Wbs)
                    { Wbs t = WbSlist[i] as Wbs;
                      Point start = new Point(GetDateX(t.GetMinDate(), scrollPosition.X), realY);

                        t.Draw(g, start, cuurentRow.Height, DayWidth, Setup.WbsColor);
                    }
                    else if (WbSlist[i] is Task)
                    {
                        Task t = WbSlist[i] as Task;
                        Point start = new Point(GetDateX(t.GetStartDate(), scrollPosition.X), realY);
                        
                        t.Draw(g, start, cuurentRow.Height, DayWidth, Setup.TaskColor, Setup.ProgressColor);
                    }
                   y += cuurentRow.Height;
                }//End of drawing
            }
        }

        /// <summary>
        /// Depth-first, with each parent before its children, in GetSubEntities order. A hidden WBS
        /// drops its whole subtree, and entities that are neither Wbs nor Task are skipped.
        /// </summary>
        private void FillDrawWbsList(Wbs wbs, string visibleItems, ArrayList entityList)
        {
            if (!projectTree.IsWbsVisible(visibleItems, wbs))
                return;
            entityList.Add(wbs);

            foreach (object entity in wbs.GetSubEntities())
            {
                Wbs w = entity as Wbs;
                Task t = entity as Task;
                if (w != null)
                {
                    if (projectTree.IsWbsVisible(visibleItems, w))
                        FillDrawWbsList(w, visibleItems, entityList);
                }
                else if (t != null && projectTree.IsTaskVisible(visibleItems, t))
                    entityList.Add(entity);
            }
        }
        
        /// <summary>
        /// Screen x of a date in the chart body, the given scroll taken off.
        /// </summary>
        private int GetDateX(DateTime Date, int scrollX)
        {
            // Example: at 20 pixels a day, a date 3 days after the chart's first date with 25
            // pixels of scroll gives 60 - 25 = 35.
            return (int)((Date - GetMinChartDate()).TotalDays * DayWidth) - scrollX;
        }

        private int GetRealY(int y, int scrollY)
        {
            
            // Content y to visiblePart y.
            return y - scrollY;
        }

#endregion //DrawChart


#region painting the Header

        private void DrawHeader(Object sender, PaintEventArgs e)
        {
            DrawHeader(e, new Point(scrollHorizontalShift, scrollVerticalShift));
        }

        /// <summary>
        /// Paints both header rows for a given scroll position. Each row's meter first gets the
        /// chart's date range; row 1's MinDate is also what the body's gridlines measure from.
        /// </summary>
        internal void DrawHeader(PaintEventArgs e, Point scrollPosition)
        {
            Graphics g = e.Graphics;

            using (Pen gridpen = new Pen(Setup.GridColor))
            using (SolidBrush textBrush = new SolidBrush(Setup.HeaderLabelColor))
            {
                Rectangle clipRect = e.ClipRectangle;
                for (int i = 0; i < 2; i++)
                {
                    DateTime firstVisibleDate = GetMinVisibleDate(clipRect.Left + scrollPosition.X);
                    DateTime lastVisibleDate = GetMaxVisibleDate(clipRect.Right + scrollPosition.X);

                    KnotMeter kmeter = GridKnotMeters[i];
                    kmeter.MinDate = GetMinChartDate();
                    kmeter.MaxDate = GetMaxChartDate();

                    // Row i spans from y = i*RowHeight across the clip's width; the upper row uses
                    // long left-aligned labels and the lower row short centered ones.
                    Rectangle rect = new Rectangle(clipRect.Left, i*RowHeight, clipRect.Width, RowHeight);
                    if (i == 0)
                    {
                        LongFormatKnotViewer kview = new LongFormatKnotViewer(kmeter);
                        kview.Draw(g, rect, Setup, DayWidth, firstVisibleDate, lastVisibleDate, RowsIntervalTypes[i], scrollPosition.X);
                    }
                    else
                    {
                        ShortFormatKnotViewer kview = new ShortFormatKnotViewer(kmeter);
                        kview.Draw(g, rect, Setup, DayWidth, firstVisibleDate, lastVisibleDate, RowsIntervalTypes[i], scrollPosition.X);
                  }
                    // Line across the top of each row, at y 0 and RowHeight.
                    int DateY = RowHeight * i;
                    g.DrawLine(gridpen, clipRect.Left, DateY, clipRect.Right, DateY);

                   
                }
                // Draw bottom border
                int borderY = CHeader.Height - 1;
                g.DrawLine(gridpen, clipRect.Left, borderY, clipRect.Right, borderY);
            }
          
        } // DrawHeader()

#endregion


    #region control panel events
        /// <summary>
        /// Header and body both depend on the horizontal offset, so both repaint at once.
        /// </summary>
        void HScroll_ValueChanged(object CBoxHScroll, EventArgs e)
        {
            scrollHorizontalShift = ((HScrollBar)CBoxHScroll).Value;
            CHeader.Refresh();
            CBox.visiblePart.Refresh();
        }
        /// <summary>
        /// Moves the tree grid by the same offset to keep its rows in line with the bars. The grid
        /// stops short of the chart's end when only the chart has a horizontal bar, so the chart
        /// takes the offset that the grid reached.
        /// </summary>
        void VScroll_ValueChanged(object CBoxVScroll, EventArgs e)
        {
            // The bar value is negated before it goes to the grid and the result negated back.
            // Writing the reached offset to Value raises ValueChanged again when it differs.
            scrollVerticalShift = -projectTree.VScrollTo(-((VScrollBar)CBoxVScroll).Value);
            ((VScrollBar)CBoxVScroll).Value = scrollVerticalShift;
            // Only the body repaints; the header does not depend on the vertical offset.
            CBox.visiblePart.Refresh();
            
        }
    #endregion
    }// GanttChart.cs
}
