/*
 * Wraps a drag event's data so COM callers can read its formats and payload and ask which grid row
 * and column lie under the pointer. The container constructor keeps the event's screen point.
 * RowId and Column convert that point to client coordinates on first use, cache it, add the grid's
 * scroll offset, and query the container. Any error is logged through UnhandledErrorHandler and
 * rethrown.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using Aras.Diagnostics;

namespace Aras.Client.Controls
{
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("F80419B1-C46C-4edd-B042-8FD4F1493573")]
	public class DataObjectWrapper : DataObject, IDataObjectWrapperComIncoming
	{
		// grid container for callback calls
		private GridContainer gridContainer;

		// drag and drop handler screen point
		private Point screenPoint;

		// drag and drop handler client point
		private Point clientPoint = Point.Empty;

		public DataObjectWrapper(DragEventArgs drgevent)
			: base(drgevent.Data)
		{
		}

		public DataObjectWrapper(DragEventArgs drgevent, GridContainer gridContainer)
			: base(drgevent.Data)
		{
			if (drgevent == null)
			{
				throw new ArgumentNullException("drgevent");
			}

			this.gridContainer = gridContainer;
			// Only screen coordinates are stored here; conversion to client coordinates waits
			// until a getter runs.
			this.screenPoint = new Point(drgevent.X, drgevent.Y);
		}

		#region IDataObjectWrapperComIncoming Members
		public string RowId
		{
			get
			{
				string rowId;
				
				try
				{
					if (this.clientPoint.IsEmpty)
					{
						this.clientPoint = this.gridContainer.PointToClient(this.screenPoint);
					}

					// AutoScrollPosition is negative when scrolled, so subtracting it adds the
					// offset: client Y 40 with the grid scrolled 100 down gives 40 - (-100) = 140.
					rowId = this.gridContainer.GetRowAt(this.clientPoint.Y - this.gridContainer.grid.AutoScrollPosition.Y);
				}
				catch (Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);

					throw;
				}

				return rowId;
			}
		}

		public int Column
		{
			get
			{
				try
				{
					if (this.clientPoint.IsEmpty)
					{
						this.clientPoint = this.gridContainer.PointToClient(this.screenPoint);
					}

					// Like RowId, the visible X is turned into a content X.
					return this.gridContainer.GetColumnAt(this.clientPoint.X - this.gridContainer.grid.AutoScrollPosition.X);
				}
				catch (Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);

					throw;
				}
			}
		}
		#endregion
	}
}
