/*
 * Exposes a point to COM as read-only X and Y values; Point is a struct, so they are fixed when
 * the wrapper is built.
 */
namespace Aras.Client.Controls
{
	using System.Drawing;
	using System.Runtime.InteropServices;

	[ComVisible(true)]
	[Guid("7FCBA14D-20B7-4dbf-BD9F-46BC03F4088A")]
	[ClassInterface(ClassInterfaceType.None)]
	public class PointWrapper : IPointWrapperComIncoming
	{
		private Point point;

		internal PointWrapper(Point point)
		{
			this.point = point;
		}

		public int X { get { return this.point.X; } }

		public int Y { get { return this.point.Y; } }
	}
}
