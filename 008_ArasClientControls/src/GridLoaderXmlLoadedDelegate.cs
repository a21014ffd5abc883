/*
 * Callback signature that reports whether a grid XML load succeeded.
 */
using System.Windows.Forms;
using System.Xml.Schema;

namespace Aras.Client.Controls
{
	internal delegate void GridLoaderXmlLoadedDelegate(bool isSuccess);
}
