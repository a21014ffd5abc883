/*
 * Holds three integer line style codes and a link colour, black by default.
 */
namespace Aras.Client.Controls
{
	using System.Drawing;

	class Link
	{
		internal const int SOLID	= 0;
		internal const int DOTTED	= 1;
		internal const int DASHED	= 2;

		internal Color color = Color.Black;
	}
}
