using System;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace Aras.Client.Controls
{
	/// <summary>
	/// Interface for reusing cell instances.
	/// Instance reusing allows to have better performance.
	/// </summary>
	internal interface ICellFlyweight
	{
		/// <summary>
		/// Registers cell instance with specified value.
		/// In actual implementation cell value is in fact externalized.
		/// More description of flyweight pattern at http://en.wikipedia.org/wiki/Flyweight_pattern
		/// </summary>
		/// <param name="value"></param>
		/// This parameter can be of any type or null
		void RegisterValue(object value);

		/// <summary>
		/// Type casting utility function
		/// </summary>
		/// <param name="value"></param>
		/// This parameter can be of any type or null
		object CastValue(object value);

		/// <summary>
		/// This function is used to create proper image loader for current cell.
		/// </summary>
		Aras.Client.Controls.ImageLoader.ImageLoaderBase GetImageLoader(string imgTag, Cell cell);
	}
}
