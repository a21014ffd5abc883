/*
 * Draws and hit-tests the first column of a tree grid row: indentation by level, connector lines,
 * an expand/collapse cross, an icon, an optional checkbox, then the text. getPreferredWidth,
 * isOpenPoint, GetCrossXY, isCheckBox and Draw all compute x offsets from the shared static
 * iconWidth and identX, so changing one offset means changing the matching arithmetic in the
 * others. Draw clips to the cell, paints the background and tree lines through myDrawLine, then
 * the cross, icon, checkbox, text and border, and finally restores the previous clip. setIcon
 * switches the cell from type-based icon keys to fixed keys.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Aras.Client.Controls
{
	[System.Runtime.InteropServices.Guid("CCB181FD-79F8-4e41-B4D4-2AFF742DCA44")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TreeCell : Cell
	{
		/// <summary>
		/// Stores the value without checking it against the four type constants below.
		/// </summary>
		public void setType(int value)
		{
			type = value;
		}
		/// <summary>
		/// The colors are static, so every new cell reassigns the values shared by all cells.
		/// </summary>
		internal TreeCell(Row parent, string s, int level) : base(parent, s)
		{
			this.column = 0;
			this.level = level;
			this.hor_align = Alignment.Left;
			lineColor = Color.FromArgb(-8355712);
			plusColor = Color.FromArgb(-16777216);
		}

		internal int		level;
		/// <summary>
		/// Only ORDINAL and ROOT_ORDINAL count as having children, so only they get the plus/minus
		/// box.
		/// </summary>
		internal	const	int ROOT_ORDINAL	= 3;
		internal	const	int ROOT_TERMINAL	=	0;
		internal	const	int ORDINAL				=	1;
		internal	const	int TERMINAL			=	2;
		internal	int			type				=	TERMINAL;
		internal bool		expanded;
		
		internal static Color		lineColor;
		internal static Color		plusColor;
		internal static int		iconWidth = 18;
		internal static int		identX		= 20;

		/// <summary>
		/// A selected cell draws its lines in white so they stay visible on the selection
		/// background.
		/// </summary>
		internal virtual Color GetLineColor()
		{
			if(!selected)
				return lineColor;
			else
				return	Color.White;
		}
		/// <summary>
		/// Width is the text plus indent, icon and checkbox. Example with iconWidth 18, identX 20,
		/// level 2 and crosses shown: zlevel 3 gives z + 9 + 60 + 20 - 9 = z + 80, plus
		/// checkbox_width + 4 when a checkbox applies.
		/// </summary>
		internal override int getPreferredWidth()
		{
			if(fm==null)fm = font;
			SizeF a = TextRenderer.MeasureText(CurrentValue,fm);
			int z = (int)a.Width;
			int zlevel = row.grid.showCrosses ? level + 1 : level;
			return z + iconWidth/2 + zlevel * identX + identX - iconWidth/2 + ( checkState > -1 && ((TreeGrid)row.grid).chk_enable ? checkbox_width + 4 :0 );
		}
		/// <summary>
		/// The hit zone is centered on the cross. Example at level 1: the center is 9 + 20 = 29,
		/// and with crosses delta is 5, so only 24 &lt; X &lt; 34 counts.
		/// </summary>
		internal bool isOpenPoint(ref Point p)
		{
			int delta = (row.grid.showCrosses ? 5 : iconWidth/2);
			return p.X > iconWidth/2 + level*identX - delta && p.X < iconWidth/2 + level*identX + delta; 
		}

		internal Point GetCrossXY(Rectangle cellBounds)
		{
			return new Point(iconWidth/2 + level * identX,
				cellBounds.Y + row.height/2);
		}

		/// <summary>
		/// A hit toggles the check state as a side effect. The box starts where getPreferredWidth
		/// puts it. Example at level 0 with crosses: 9 + 20 + 20 - 9 = 40.
		/// </summary>
		internal override bool isCheckBox(ref Point p)
		{
			if(checkState< 0 || !((TreeGrid)row.grid).chk_enable)
			{
				return false;			// no checkbox or checkstate is not applicable
			}
			int zlevel = row.grid.showCrosses ? level + 1 : level;
			if(p.X > iconWidth/2 + zlevel*identX + identX - iconWidth/2 && p.X < iconWidth/2 + zlevel*identX + identX - iconWidth/2 + checkbox_width)
			{
				triggerCheckState();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Coordinates are relative to the cell. treelines 2 gives a solid pen, and any other value
		/// gives a 50% hatch over the background. The pen and brush are disposed in finally.
		/// </summary>
		internal virtual void myDrawLine(Graphics g,
			Rectangle CellBounds,
			int x1,int y1,int x2,int y2)
		{
			Color c = GetLineColor();
			Pen p = null;
			HatchBrush b = null;

			try
			{
				if(((TreeGrid)row.grid).treelines == 2)
				{
					p = new Pen(c);
				}
				else
				{
					b = new HatchBrush(HatchStyle.Percent50, c,BGColor);
					p = new Pen(b);
				}
				g.DrawLine(p,x1 + CellBounds.Left,y1 + CellBounds.Top,x2 + CellBounds.Left,y2 + CellBounds.Top);
			}
			finally
			{
				if(p != null) p.Dispose();
				if(b != null) b.Dispose();
			}
		}

		internal override void Draw(Graphics g,
			Rectangle CellBounds,
			TextRenderHelper txtRender)
		{
      int x;
      RectangleF prevg;

			fm = font;

			// With justify set, the row height is recomputed before anything is drawn.
			if(row.grid.justify)row.SetHeightFromCellDraw(row.grid.DefaultRowHeight,this);

		  Dictionary<string, Image> icons = ((TreeGrid)row.grid).icons;

      Image im;

			int Width = CellBounds.Width;
			int Height = CellBounds.Height;
			
			// Intersecting with the current clip keeps drawing inside the cell. The clip is
			// restored at the end of Draw.
			prevg = g.ClipBounds;
			RectangleF rectf = CellBounds;

			rectf.Intersect(prevg);
			g.SetClip(rectf);

			drawBackground(g,CellBounds);

		    x = iconWidth/2 + level*identX;
			if(row.grid.showCrosses)
			{
				// draw tree

				if(((TreeGrid)row.grid).treelines > 0)
				{
					int	x1,y1,x2,y2,eleft;
					bool	haveplus;
		
					eleft = iconWidth/2 + level*identX;;
					// When a box is present, lines stop 4 pixels from its center so they meet the
					// edge of the 8x8 box.
					haveplus = (type != TERMINAL && type != ROOT_TERMINAL);
					TreeRow row = (TreeRow)this.row;
					// Horizontal stub from the cross toward the icon, skipped for roots when root
					// lines are hidden.
					if(row.i_parent != null || !((TreeGrid)this.row.grid).hideRootLines)
					{
						x1 = eleft + (haveplus ? 4 : 0);
						x2 = eleft + identX - 1;
						y1 = Height/2;
						y2 = y1;
						myDrawLine(g,CellBounds,x1,y1,x2,y2);
					}
					if(row.i_parent != null)
					{
						x1 = eleft;
						x2 = eleft;
						y1 = 0;
						y2 = haveplus ? Height/2 - 4 : Height/2;
						myDrawLine(g,CellBounds,x1,y1,x2,y2);

						if(row.i_next != null)
						{
							y1 = haveplus ? Height/2 + 4 : Height/2;
							y2 = Height;
							myDrawLine(g,CellBounds,x1,y1,x2,y2);
						}
						// Each ancestor that has a next sibling gets a full-height vertical line
						// at its own level, carrying open branches past this row.
						row = (TreeRow)(TreeRow)row.i_parent;
						while(row != null)
						{
						  if(row.i_parent == null && ((TreeGrid)this.row.grid).hideRootLines)break;
							if(row.i_next != null)
							{
								eleft = iconWidth/2 + row.level*identX;
								myDrawLine(g,CellBounds,eleft,0,eleft,Height - 1);
							}
							row = (TreeRow)row.i_parent;
						}
					}
					else if(!((TreeGrid)this.row.grid).hideRootLines)
					{
						// Root rows connect only to neighbouring roots.
						if(row.i_prev != null)
						{
							y1 = 0;
							y2 = haveplus ? Height/2 - 4 : Height/2;
							myDrawLine(g,CellBounds,eleft,y1,eleft,y2);
						}
						if(row.i_next != null)
						{
							y1 = haveplus ? Height/2 + 4 : Height/2;
							y2 = Height;
							myDrawLine(g,CellBounds,eleft,y1,eleft,y2);
						}
					}
				}

				// draw crosses
				if(type != TERMINAL && type != ROOT_TERMINAL)
				{
					using(Pen p = new Pen(GetLineColor()))
					using(Pen pp = new Pen(plusColor))
					{
						// The minus bar is always drawn. The vertical bar is added only when
						// collapsed, which makes a plus.
						g.DrawRectangle(p, x - 4 + CellBounds.Left, Height /2 - 4 + CellBounds.Top, 8, 8);
						g.DrawLine(selected ? p : pp, x - 2 + CellBounds.Left, Height / 2 + CellBounds.Top, x + 2 + CellBounds.Left, Height / 2 + CellBounds.Top);
						if(!expanded)
						{
							g.DrawLine(selected ? p : pp, x + CellBounds.Left, Height / 2 - 2 + CellBounds.Top, x + CellBounds.Left, Height / 2 + 2 + CellBounds.Top);
						}
					}
				}

				x += identX;
			}
			// draw icon
		  im = null;

			// Fixed icons use keys im1 (expanded) and im0 (collapsed). Otherwise ORDINAL uses
			// "1"/"2", TERMINAL uses "3", and both root types use "0". A missing key leaves im
			// null and skips the icon.
			if(fixed_icons)
			{
				if(expanded)
				{
					if(im1 != null)icons.TryGetValue(im1, out im);
				}
				else
				{
					if(im0 != null)icons.TryGetValue(im0, out im);
				}
			}
			else // automatic icons
			{
				if(type == ORDINAL)
				{
					if(expanded)
					{
						icons.TryGetValue("1", out im);
					}
					else
					{
						icons.TryGetValue("2", out im);
					}
				}
				else if(type == TERMINAL)
				{
					icons.TryGetValue("3", out im);
				}
				else
				{
					icons.TryGetValue("0", out im);
				}
			}
			if(im != null)
			{
				g.DrawImage(im,x - iconWidth/2 + CellBounds.Left, (Height - iconWidth)/2 + CellBounds.Top);
				// The text shifts by identX - iconWidth/2, which is 11 pixels.
				x += identX - iconWidth/2;
			}

			// draw checkbox

			if(checkState>-1 && ((TreeGrid)row.grid).chk_enable)
			{
				Image bp = checkState == 0 ? row.grid.props.icon_chk0 : row.grid.props.icon_chk1;
				if(bp != null)
				{
					g.DrawImage(bp,x + CellBounds.Left,Height/2 - checkbox_width/2 + CellBounds.Top);
				}
				x += checkbox_width + 4;
			}
			
			// draw text

			Rectangle textbounds = Rectangle.Empty;
			textbounds.X = CellBounds.X + x;
			textbounds.Y = CellBounds.Y;
			// The text gets whatever width is left after the indent, cross, icon and checkbox.
			textbounds.Width = Width - x;
			textbounds.Height = Height;

			drawText(g,textbounds,txtRender);	
			drawBorder(g,new Rectangle(CellBounds.X,CellBounds.Y,Width,Height));

			g.SetClip(prevg);
		}

		private string im0,im1;
		bool fixed_icons = false;


		/// <summary>
		/// Index 0 sets both icons and any other index sets only the expanded one, so set 0 first.
		/// A null name is ignored until a fixed icon exists.
		/// </summary>
		public void setIcon(int i, string im)
		{
			if(!fixed_icons && im == null)return;
			((TreeGrid)row.grid).AddIcon(im);
			if(i==0)
			{
				im0 = im;
				im1 = im;
			}
			else
			{
				im1 = im;
			}
			fixed_icons = true;
		}

	}
}
