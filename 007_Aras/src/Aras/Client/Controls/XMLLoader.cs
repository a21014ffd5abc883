using System;
using System.IO;
using System.Net;
using System.Text;
using Dorrizo.Xml;
using System.Collections;
using System.Windows.Forms;
using System.Globalization;

namespace Aras.Client.Controls
{
	/// <summary>
	/// Builds the Structure from parser events; curLevel and prevLevel track nesting depth so that
	/// each item becomes either a child or a sibling of the previous item.
	/// </summary>
	internal class XMLLoader : XMLProcessor
	{
		internal Structure structure;
		internal StructureContainer container;
    internal XMLParser parser;
		internal StructureItem cur_item;
		internal int curLevel;
		internal int prevLevel;

		internal XMLLoader(Structure s)
		{
			structure = s;
			container = s.container;
		}

    /// <summary>
    /// src is either a path or address string or a TextReader. A StreamReader is rewrapped over
    /// the same base stream, so closing it in the finally block also closes the caller's stream.
    /// </summary>
    internal void Load(object src)
    {      
			TextReader reader = null;
			string strPath = src as string;
      if(strPath == null)
      {
				reader = src as TextReader;
				if(reader is StreamReader)
        {
					reader = new StreamReader(((StreamReader)reader).BaseStream, ((StreamReader)reader).CurrentEncoding);
				}
      }

			try
			{
				if(reader == null)
			  {
			    // Create request to specified URI
			    try
          {   
						Uri uri = null;
						if(strPath.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("http://"))
            {                    
							uri = new Uri(strPath);
            }
						else
            {
							uri = new Uri(container.DocumentBase + strPath);
            }

            HttpWebRequest requestStructureConf = Net.WindowsAuthenticationHelper.CreateHttpWebRequest(uri);
            Stream stream = new StreamReader(requestStructureConf.GetResponse().GetResponseStream(), Encoding.Default).BaseStream;

            // A second request to the same address is made only to read the reader's encoding; its
            // response is closed at that point, so it holds no connection that images loaded
            // during the parse would wait for.
            HttpWebRequest requestGetEncoding = Net.WindowsAuthenticationHelper.CreateHttpWebRequest(uri);
            Encoding encoding;
            using (WebResponse responseGetEncoding = requestGetEncoding.GetResponse())
              encoding = new StreamReader(responseGetEncoding.GetResponseStream(), Encoding.Default).CurrentEncoding;

            reader = new StreamReader(stream, encoding);
          }
          catch(IOException exc)
          {
            System.Console.Out.WriteLine("XML initialization IO exception: " + exc.Message);
          }        
        }

        // Start to process input stream	
        try
        {
          // If opening the request failed, reader is still null here.
          parser = new XMLParser(reader, this);
          parser.run();
        }
        catch(IOException exc)
        {
          System.Console.Out.WriteLine("XML initialization IO exception: " + exc.Message);
        }
        catch(XMLException exc)
        {
          System.Console.Out.WriteLine("XML exception: " + exc.Message);
        }
      }
			finally
      {
				if(reader != null)
        {
          try 
          {
						reader.Close();
          }
          catch(IOException)
          {
          }
        }      
      }
    }

		public void  onStart()
		{
		}

		public void  onFinish()
		{
		}

		/// <summary>
		/// Nesting depth rises only for non-empty item tags; empty items stay at the current level.
		/// </summary>
		public virtual void  onStartTag(string name, Hashtable attributes)
		{

			// Find out in which object the event is happened
			name = name.ToLower(System.Globalization.CultureInfo.InvariantCulture);

			if (name.Equals("structure"))
			{
				initStructure(attributes);
				return ;
			}

			if (name.Equals("item"))
			{
				InitItem(attributes);
				curLevel++;
				return ;
			}
		}

		public virtual void  onEndTag(string name)
		{

			// Find out in which object the event is happened
			name = name.ToLower(System.Globalization.CultureInfo.InvariantCulture);

			if (name.Equals("item"))
			{
				curLevel--;
				// Going back up to the parent after a closing tag makes the next item a sibling of
				// the closed item. A closed item without children is cur_item itself already.
				if (prevLevel > curLevel)
				{
					cur_item = cur_item.i_parent;
					if (cur_item == null)
					{
						throw new XMLException("Closing tag </item> without <item>!");
					}
				}
				prevLevel = curLevel;
				return ;
			}
		}

		public virtual void  onEmptyTag(string name, Hashtable attributes)
		{

			// Find out what is happened
			name = name.ToLower(System.Globalization.CultureInfo.InvariantCulture);

			if (name.Equals("item"))
			{
				InitItem(attributes);
				return ;
			}

			if (name.Equals("img"))
			{
				InitImage(attributes);
				return ;
			}

			if (name.Equals("userdata"))
			{      
				InitUserdata(attributes);
				return ;
			}

			if (name.Equals("menuitem"))
			{
				InitMenuItem(attributes);
				return ;
			}
		}

		public virtual void  onText(string text)
		{
		}

		internal virtual void initStructure(Hashtable attr)
    {    
      curLevel = 0; 
      prevLevel = 0;
			string value;

			if ((value = (string) attr["LAYOUT"]) != null)
			{
				try
				{
					structure.layout = System.Int32.Parse(value);
				}
				catch (System.FormatException)
				{
					System.Console.Out.WriteLine("XML exception: non-numeric LAYOUT value: " + value);
				}
			}

			structure.def_itemproperties = new ItemProperties();
			structure.def_itemproperties.Update((string) attr["BGCOLOR"], (string) attr["SELBGCOLOR"], (string) attr["TEXTCOLOR"], (string) attr["SELTEXTCOLOR"], (string) attr["FONT"]);
		}

		internal void  InitItem(Hashtable attr)
    {
			string label = (string) attr["LABEL"];
			string id = (string) attr["ID"];
			string img = (string) attr["IMG"];
			string imgSrc = (string) attr["IMGSRC"];

			// Load has already cleared; SetRootItem's Clear would drop the images declared before.
			if (structure.root == null)
				cur_item = structure.root = new StructureItem(structure, label);
			else
			{
				// Deeper than the previous item means the first child of cur_item; otherwise the
				// new item is added after cur_item.
				if (curLevel > prevLevel)
					cur_item = Structure.AddChildItem(cur_item, label);
				else
					cur_item = Structure.AddNextItem(cur_item, label);
				prevLevel = curLevel;
			}

			// IMGSRC takes precedence over IMG when both are given.
			if (imgSrc != null)
			{
				cur_item.SetImageSRC(imgSrc);
			}
			else
			{
				cur_item.SetImageID(img);
			}
			cur_item.id = id;

			InitItemProperties(cur_item, attr);
		}

		/// <summary>
		/// Property errors are logged and ignored, so one bad colour or font does not stop loading.
		/// </summary>
		internal static void  InitItemProperties(StructureItem structureItem, Hashtable attr)
		{
			try
			{
				structureItem.UpdateProperties((string) attr["BGCOLOR"], (string) attr["SELBGCOLOR"], (string) attr["TEXTCOLOR"], (string) attr["SELTEXTCOLOR"], (string) attr["FONT"]);
			}
			catch (System.Exception exc)
			{
				System.Console.Out.WriteLine("XML exception: " + exc.Message);
			}
		}

		internal void InitImage(Hashtable attr)
        {
            string id = (string)attr["ID"];
            string src = (string)attr["SRC"];
            structure.AddImage(id, src);
        }

        internal void InitUserdata(Hashtable attr)
        {
			string key = (string) attr["KEY"];
			string value = (string) attr["VALUE"];
            // Applies to the most recently created or closed-to item, so userdata must follow an
            // item.
            cur_item.SetUserdata(key, value);
        }

		internal void  InitMenuItem(Hashtable attr)
		{
			string label = (string) attr["LABEL"];
			// A menu item without a label is skipped and the parse continues.
			if (label == null)
			{
				System.Console.Out.WriteLine("XML exception: LABEL is not specified for ToolStripItem.");
				return ;
			}
			structure.AddPopupMenu(label);
		}
	}
}
