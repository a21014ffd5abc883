/*
 * Declares callbacks for document start and finish, start, end and empty tags with attribute
 * Hashtables, and text content.
 */
using System.Collections;
using System.Xml;

namespace Dorrizo.Xml 
{
	#region XMLProcessor
	internal interface XMLProcessor
	{
		void onStart();
		void onFinish();
		void onStartTag(string name, Hashtable attributes);
		void onEndTag(string name);
		void onEmptyTag(string name,Hashtable attributes);
		void onText(string text);
	}
	#endregion
}
