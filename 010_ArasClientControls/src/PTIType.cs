/*
 * Pairs a name string with a WSType value; both fields stay publicly writable.
 */
namespace Aras.Client.Controls
{
	internal class PTIType
	{
		public string ptiName;
		public WSType wstype;

		internal PTIType(string _ptiName, WSType _wstype)
		{
			ptiName = _ptiName;
			wstype = _wstype;
		}
	}
}
