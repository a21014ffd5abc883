/*
 * Reads XML one character at a time from a TextReader and reports it to an XMLProcessor as events:
 * onStart, then onStartTag, onEndTag, onEmptyTag and onText as tags and text appear, then onFinish
 * when input ends. run gathers the text between tags and hands each '<' to processTag. processTag
 * sends the tag on to the close-tag, comment or CDATA, or normal-tag reader, each of which
 * consumes characters from the shared reader up to the tag's '>'. Tag and attribute names are
 * passed upper-cased. The encoding named in an <?xml ...?> declaration is kept in docEncoding for
 * codeStr, which also expands character and entity references.
 */
using System;
using System.IO;
using System.Collections;
using System.Globalization;

namespace Dorrizo.Xml
{
	internal class XMLParser
	{
		internal TextReader reader;
		internal XMLProcessor processor;
		/// <summary>
		/// Set only by an &lt;?xml ...?&gt; declaration; while it is null, codeStr leaves the
		/// characters as read and only expands references.
		/// </summary>
		internal string docEncoding = null;
		internal bool cdata = false;
		/// <summary>
		/// Each entity name maps to the character at the same index in wspaceChar, so the two
		/// arrays must keep the same length and order.
		/// </summary>
		internal static readonly string[] wspaceName = new string[]{"quot", "amp", "lt", "gt", "nbsp", "Agrave", "agrave", "Aacute", "aacute", "Acirc", "acirc", "Atilde", "atilde", "Auml", "auml", "Aring", "aring", "AElig", "aelig", "Ccedil", "ccedil", "ETH", "eth", "Egrave", "egrave", "Eacute", "eacute", "Ecirc", "ecirc", "Euml", "euml", "Igrave", "igrave", "Iacute", "iacute", "Icirc", "icirc", "Iuml", "iuml", "micro", "Ntilde", "ntilde", "Ograve", "ograve", "Oacute", "oacute", "Ocirc", "ocirc", "Otilde", "otilde", "Ouml", "ouml", "Oslash", "oslash", "szlig", "THORN", "thorn", "Ugrave", "ugrave", "Uacute", "uacute", "Ucirc", "ucirc", "Uuml", "uuml", "Yacute", "yacute", "yuml", "uml", "macr", "acute", "cedil", "iexcl", "iquest", "middot", "brvbar", "laquo", "raquo", "para", "sect", "copy", "reg", "sup1", "sup2", "sup3", "shy", "times", "divide", "frac14", "frac12", "frac34", "ordf", "ordm", "not", "deg", "plusmn", "curren", "cent", "pound", "yen", "apos"};
		internal static char[] wspaceChar = new char[]{'\u0022', '\u0026', '\u003C', '\u003E', '\u00A0', '\u00C0', '\u00E0', '\u00C1', '\u00E1', '\u00C2', '\u00E2', '\u00C3', '\u00E3', '\u00C4', '\u00E4', '\u00C5', '\u00E5', '\u00C6', '\u00E6', '\u00C7', '\u00E7', '\u00D0', '\u00F0', '\u00C8', '\u00E8', '\u00C9', '\u00E9', '\u00CA', '\u00EA', '\u00CB', '\u00EB', '\u00CC', '\u00EC', '\u00CD', '\u00ED', '\u00CE', '\u00EE', '\u00CF', '\u00EF', '\u00B5', '\u00D1', '\u00F1', '\u00D2', '\u00F2', '\u00D3', '\u00F3', '\u00D4', '\u00F4', '\u00D5', '\u00F5', '\u00D6', '\u00F6', '\u00D8', '\u00F8', '\u00DF', '\u00DE', '\u00FE', '\u00D9', '\u00F9', '\u00DA', '\u00FA', '\u00DB', '\u00FB', '\u00DC', '\u00FC', '\u00DD', '\u00FD', '\u00FF', '\u00A8', '\u00AF', '\u00B4', '\u00B8', '\u00A1', '\u00BF', '\u00B7', '\u00A6', '\u00AB', '\u00BB', '\u00B6', '\u00A7', '\u00A9', '\u00AE', '\u00B9', '\u00B2', '\u00B3', '\u00AD', '\u00D7', '\u00F7', '\u00BC', '\u00BD', '\u00BE', '\u00AA', '\u00BA', '\u00AC', '\u00B0', '\u00B1', '\u00A4', '\u00A2', '\u00A3', '\u00A5', '\u0027'};
		/// <summary>
		/// Built once by the static constructor; Hashtable keys compare case-sensitively, which
		/// keeps pairs such as Agrave and agrave apart.
		/// </summary>
		internal static Hashtable white_spaces = Hashtable.Synchronized(new Hashtable());
		static XMLParser()
		{
			for (int i = 0; i < wspaceName.Length; i++)
			{
				white_spaces[wspaceName[i]] = wspaceChar[i];
			}
		}

		public XMLParser(TextReader reader, XMLProcessor processor)
		{
			this.reader = reader;
			this.processor = processor;
		}

		/// <summary>
		/// Text is reported only when the next '&lt;' arrives, so text after the last tag never
		/// reaches onText. Text made only of whitespace is dropped.
		/// </summary>
		public virtual void  run()
		{
			processor.onStart();
			int c;
			string buffer = "";
			while ((c = reader.Read()) != - 1)
			{
				char ch = (char) c;
				// Line breaks are discarded outside tags, so text split over two lines is reported
				// joined.
				if (ch == '\r' || ch == '\n')
					continue;
				if (ch == '<')
				{
					if (!String.IsNullOrEmpty(buffer) && !String.IsNullOrEmpty(buffer.Trim()))
					{
						processor.onText(codeStr(buffer));
					}
					buffer = "";
					processTag();
				}
				else
				{
					buffer += Convert.ToString(ch);
				}
			}
			processor.onFinish();
		}

		/// <summary>
		/// After '!', processComment consumes a CDATA section or a comment, and the tag ends there.
		/// </summary>
		internal virtual void  processTag()
		{
			int c;
			// A '<' as the last character of input is an error.
			if ((c = reader.Read()) == - 1)
				throw new XMLException("Unexpected '<' at the end of file");
			char ch = (char) c;
			if (ch == '/')
			{
				processCloseTag();
				return ;
			}
			cdata = false;
			if (ch == '!')
			{
				processComment();
				return ;
			}
			if (!cdata)
			{
				processNormalTag(ch);
			}
		}

		/// <summary>
		/// Everything up to '&gt;' is the name, trimmed and upper-cased; if input ends first, no
		/// end event is raised.
		/// </summary>
		internal virtual void  processCloseTag()
		{
			int c;
			string buffer = "";
			while ((c = reader.Read()) != - 1)
			{
				char ch = (char) c;
				if (ch == '>')
				{
					processor.onEndTag(buffer.Trim().ToUpper(System.Globalization.CultureInfo.InvariantCulture));
					return ;
				}
				buffer += Convert.ToString(ch);
			}
		}

		/// <summary>
		/// Entered after "&lt;![C" has been read, so the buffer must start with "DATA[". For
		/// "&lt;![CDATA[x]]&gt;" the buffer is "DATA[x]]" at '&gt;', and Substring(5, 8 - 2 - 5)
		/// gives "x". A '&gt;' not preceded by "]]" stays in the content. CDATA text is not passed
		/// through codeStr.
		/// </summary>
		internal virtual void  processCDATA()
		{
			cdata = true;
			int c;
			string buffer = "";
			while ((c = reader.Read()) != - 1)
			{
				char ch = (char) c;
				if (ch == '>' && buffer.EndsWith("]]") && buffer.StartsWith("DATA["))
				{
					processor.onText(buffer.Substring(5, (buffer.Length - 2) - (5)));
					return ;
				}
				buffer += Convert.ToString(ch);
			}
			throw new XMLException("Invalid CDATA tag");
		}

		/// <summary>
		/// The two characters after "&lt;!" choose the form: "[C" starts CDATA, "--" starts a
		/// comment, and anything else, such as a DOCTYPE, throws. A comment ends at the first
		/// '&gt;' preceded by "--".
		/// </summary>
		internal virtual void  processComment()
		{
			char l = (char) reader.Read();
			char l1 = (char) reader.Read();
			if (l == '[' && l1 == 'C')
			{
				processCDATA();
				return ;
			}
			else if (l != '-' || l1 != '-')
			{
				throw new XMLException("Incorrect comments tag");
			}
			int c;
			string buffer = "";
			while ((c = reader.Read()) != - 1)
			{
				char ch = (char) c;
				if (ch == '>' && buffer.EndsWith("--"))
					return ;
				buffer += Convert.ToString(ch);
			}
			throw new XMLException("Non-closed comments tag");
		}

		/// <summary>
		/// Small state machine: first collects the tag name, preValue collects an attribute name,
		/// and value collects a quoted value. Attribute names are stored upper-cased; an
		/// attribute without a value is stored as an empty string.
		/// </summary>
		internal virtual void  processNormalTag(char lastChar)
		{
			// lastChar is the first character after '<', so it is handled before anything else is
			// read.
			int c = lastChar;
			char ch;
			string name = "";
			Hashtable attributes = Hashtable.Synchronized(new Hashtable());
			// first means the name is still being read, preValue an attribute name, and value the
			// part after '='. With all three false, the loop is between attributes.
			bool first = true, preValue = false, value = false;
			string prop = "";
			string quot = "";
			do
			{
				ch = (char) c;
				// Characters that cannot start a name are skipped while the name is empty, so "<
				// item>" still yields ITEM.
				if (first)
				{
					// '?' is allowed only in the name so that "<?xml ...?>" can be read; '-' and '.' only
					// after the first character of an element's name.
					if ((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || ch == '_' || ch == ':' || (ch >= '0' && ch <= '9') || ch == '?' || (!String.IsNullOrEmpty(name) && name[0] != '?' && (ch == '-' || ch == '.')))
					{
						name += Convert.ToString(ch);
						continue;
					}
					else if (!String.IsNullOrEmpty(name))
					{
						first = false;
					}
					else
						continue;
				}
				if (preValue)
				{
					// A space after an attribute name moves to the between-attributes state, where
					// '=' still starts the value, so "a = 'x'" and "a='x'" read alike.
					if (ch == ' ')
					{
						if (!String.IsNullOrEmpty(prop))
						{
							preValue = false;
						}
						else
							continue;
					}

					// An attribute without a value at the end of the tag is stored as an empty
					// string. ch stays '>' or '/' for the checks after the loop.
					if (ch == '>' || ch == '/')
					{
						if (String.IsNullOrEmpty(prop))
							break;
						else
						{
							attributes[prop.ToUpper(System.Globalization.CultureInfo.InvariantCulture)] = "";
							break;
						}
					}

					if (ch == '=')
					{
						preValue = false;
						value = true;
						continue;
					}

					if ((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || ch == '_' || ch == ':' || (ch >= '0' && ch <= '9'))
					{
						prop += Convert.ToString(ch);
						continue;
					}
				}
				else if (value)
				{
					// Before the opening quote, whitespace is skipped and anything other than a
					// quote throws, so an unquoted value like a=1 is rejected.
					if (String.IsNullOrEmpty(quot))
					{
						if (ch == ' ' || ch == '\r' || ch == '\n')
							continue;
						if (ch == '\'' || ch == '\"')
						{
							// quot holds the opening quote followed by the value read so far. Its
							// first character is also the closing delimiter, so the other kind of
							// quote may appear inside.
							quot = Convert.ToString(ch);
							continue;
						}
						throw new XMLException("Illegal string constant");
					}
					else
					{
						if (ch == quot[0])
						{
							// For n='a&amp;b', quot is 'a&amp;b at the closing quote; Substring(1)
							// drops the quote and codeStr gives a&b, stored under N. A repeated
							// name overwrites the earlier value.
							attributes[prop.ToUpper(System.Globalization.CultureInfo.InvariantCulture)] = codeStr(quot.Substring(1));
							prop = quot = "";
							value = false;
							continue;
						}
						else
						{
							quot += Convert.ToString(ch);
							continue;
						}
					}
				}
				else
				{
					if (ch == '=')
					{
						value = true;
						quot = "";
						continue;
					}

					if (ch == '>' || ch == '/')
					{
						if (prop.Equals(""))
							break;
						else
						{
							attributes[prop.ToUpper(System.Globalization.CultureInfo.InvariantCulture)] = "";
							break;
						}
					}

					if ((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || ch == '_' || ch == ':' || (ch >= '0' && ch <= '9'))
					{
						// A letter here starts a new attribute. A pending name that got no value
						// is stored first, and since quot is empty here its value is an empty
						// string.
						if (!prop.Equals(""))
							attributes[prop.ToUpper(System.Globalization.CultureInfo.InvariantCulture)] = codeStr(quot);
						prop = Convert.ToString(ch);
						quot = "";
						preValue = true;
						continue;
					}
				}
			}
			while ((c = reader.Read()) != - 1);
			// After the loop, ch shows how the tag ended: '>' gives a start tag, "/>" an empty
			// tag, and any other last character throws.
			if (ch == '>')
			{
				// The declaration itself is not reported; only its ENCODING attribute is kept. Any
				// other name that contains '?' throws.
				if (name.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals("?XML"))
				{
					docEncoding = (string) attributes["ENCODING"];
				}
				else if (name.IndexOf("?") != - 1)
				{
					throw new XMLException("Incorrect name of tag: " + name);
				}
				else
					processor.onStartTag(name.ToUpper(System.Globalization.CultureInfo.InvariantCulture), attributes);
				return ;
			}
			if (ch == '/')
			{
				// Only '>' may follow '/', so "<img/>" is an empty tag and "<a/b>" throws.
				ch = (char) reader.Read();
				if (ch == '>')
				{
					processor.onEmptyTag(name.ToUpper(System.Globalization.CultureInfo.InvariantCulture), attributes);
					return ;
				}
				else
					throw new XMLException("Unexpected '/' symbol");
			}
			throw new XMLException("Illegal character: " + Convert.ToString(ch));
		}

		/// <summary>
		/// Re-decodes the text when an encoding was declared and the source is a StreamReader, then
		/// expands each '&amp;...;' reference from left to right. A missing ';' or an unknown name
		/// throws.
		/// </summary>
		internal virtual string codeStr(string str)
		{
			// Text from a string is already decoded; text a stream reader decoded is reinterpreted
			// from the reader's encoding in the declared one.
			if (docEncoding != null && reader is StreamReader)
			{
				try
				{
					// The characters are turned back into bytes with the encoding the reader used,
					// then decoded again with the declared encoding.
					str = System.Text.Encoding.GetEncoding(docEncoding).GetString(((StreamReader) reader).CurrentEncoding.GetBytes(str));
				}
				catch (System.IO.IOException)
				{
					throw new XMLException("Encoding is not supporting: " + docEncoding);
				}
			}
			// Searching resumes at i + 1 in the already shortened string, so an '&' produced by a
			// replacement is not expanded again: "&amp;lt;" becomes "&lt;".
			for (int i = str.IndexOf("&"); i != - 1; i = str.IndexOf("&", i + 1))
			{
				int e = str.IndexOf(";", i + 1);
				if (e == - 1)
					throw new XMLException("Expected ';' at the end of white-space character");
				// Numeric references are decimal, as in &#65;, or hex after 'x', as in &#x41;.
				// Either way the parsed number is cast to a char.
				if (str.Length > i + 1 && str[i + 1] == '#')
				{
					char c;
					if (str.Length > i + 2 && str[i + 2] == 'x')
					{
						c = (char) System.Int32.Parse(str.Substring(i + 3, (e) - (i + 3)), NumberStyles.HexNumber);
					}
					else
					{
						c = (char) System.Int32.Parse(str.Substring(i + 2, (e) - (i + 2)));
					}
					str = str.Substring(0, (i) - (0)) + Convert.ToString(c) + str.Substring(e + 1);
				}
				else
				{
					if (white_spaces[str.Substring(i + 1, (e) - (i + 1))] == null)
					{
						throw new XMLException("Undefined white space: " + str.Substring(i + 1, (e) - (i + 1)));
					}
					char c = (char) white_spaces[str.Substring(i + 1, (e) - (i + 1))];
					str = str.Substring(0, (i) - (0)) + c + str.Substring(e + 1);
				}
			}
			return str;
		}
	}
}
