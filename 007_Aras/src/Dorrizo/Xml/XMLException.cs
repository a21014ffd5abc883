using System;

namespace Dorrizo.Xml
{
	/// <summary> Exception that is thrown on XML parsing.</summary>
	[Serializable]
	public class XMLException : System.Exception
	{
		/// <summary>
		/// Thrown by XMLParser for malformed input and by XMLLoader for unbalanced item tags.
		/// </summary>
		public XMLException()
		{
		}

		public XMLException(string s) : base(s)
		{
		}
	}
}
