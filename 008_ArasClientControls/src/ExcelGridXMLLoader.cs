/*
 * Loads rows from an XML packet into an ExcelGrid container by reacting to table, item and prop
 * tag events. At the table start, initGrid clears the grid and defines its levels. Each item start
 * resets the per-item lists. Each prop appends one cell's colours and font, and its text follows.
 * Each item end adds one child row under its PID, and the table end calls init2 and then
 * ShowItems.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;

namespace Aras.Client.Controls
{
    /// <summary>
    /// XML parser that would acquire data from XML packet and put it into given container
    /// </summary>
    internal class ExcelGridXMLLoader : GridXMLLoader
    {
        private String cur_item_id;
        private String cur_item_pid;
        /// <summary>
        /// These four lists run in parallel with one entry per prop, so index i in each describes
        /// the same cell.
        /// </summary>
        private ArrayList cur_item_text = System.Collections.ArrayList.Synchronized(new ArrayList());
        private ArrayList cur_item_bgcolor = System.Collections.ArrayList.Synchronized(new ArrayList());
        private ArrayList cur_item_textcolor = System.Collections.ArrayList.Synchronized(new ArrayList());
        private ArrayList cur_item_font = System.Collections.ArrayList.Synchronized(new ArrayList());
        /// <summary>
        /// True from a prop start until its first text or its end, so each prop gets exactly one
        /// text entry.
        /// </summary>
        private Boolean cur_prop = false;

        internal ExcelGridXMLLoader(GridContainer a, String doc) : base(a,doc)
        { }

        protected override void initGrid(Dictionary<string, string> attr)
        {
            base.initGrid(attr);

            string levels;
            attr.TryGetValue("LEVELS", out levels);
            // Assumes the container is an ExcelGrid; the cast throws if it is not.
            ExcelGrid excelGrid = (ExcelGrid)(object)(this.container);
            excelGrid.clearAll();
            // levels is null when the LEVELS attribute is missing.
            excelGrid.DefineLevels(levels);
        }

        public override void onStartTag(string name, Dictionary<string, string> attributes)
        {
            base.onStartTag(name, attributes);
            name = name.ToLower(CultureInfo.InvariantCulture);
            if (name.Equals("prop"))
            { 
                initProp(attributes, false); 
            }
            else if (name.Equals("item"))
            {
                initItem(attributes);
            }
        }

        public override void onEndTag(String name)
        {
            base.onEndTag(name);
            name = name.ToLower(CultureInfo.InvariantCulture);
            if (name.Equals("prop"))
            {
                // A prop with no text still needs a text entry to keep the lists aligned; props
                // "A", empty, "C" give text ["A","","C"].
                if (this.cur_prop)
                {
                    cur_item_text.Add("");
                }
                cur_prop = false;
            }
            else if (name.Equals("item"))
            {
                // The rows are copied into arrays because the next initItem clears these same
                // lists.
                string[] text = new string[cur_item_text.Count];
                string[] bgcolor = new string[cur_item_bgcolor.Count];
                string[] textcolor = new string[cur_item_textcolor.Count];
                string[] font = new string[cur_item_font.Count];
                cur_item_text.CopyTo(text);
                cur_item_bgcolor.CopyTo(bgcolor);
                cur_item_textcolor.CopyTo(textcolor);
                cur_item_font.CopyTo(font);
                ((ExcelGrid)(object)this.container).addChildItem(this.cur_item_pid, this.cur_item_id, text, bgcolor, textcolor, font);
            }
            else if (name.Equals("table"))
            {
                ((ExcelGrid)(object)this.container).init2();
                ((ExcelGrid)(object)this.container).ShowItems();
            }
        }

        public override void onText(String text)
        {
            base.onText(text);
            // Only the first text chunk after a prop start is kept; resetting the flag drops any
            // later chunks.
            if (cur_prop) { cur_item_text.Add(text); cur_prop = false; }
        }
        private void initItem(Dictionary<string, string> attr)
        {
            // A missing ID or PID leaves the field null.
            attr.TryGetValue("ID", out this.cur_item_id);
            attr.TryGetValue("PID", out this.cur_item_pid);
            this.cur_item_text.Clear();
            this.cur_item_bgcolor.Clear();
            this.cur_item_textcolor.Clear();
            this.cur_item_font.Clear();
            this.cur_prop = false;
        }

        private void initProp(Dictionary<string, string> attr, Boolean isEmptyTag)
        {
            string sIsNull, sBgColor, sTextColor, sFont;
            attr.TryGetValue("IS_NULL", out sIsNull);
            attr.TryGetValue("BGCOLOR", out sBgColor);
            attr.TryGetValue("TEXTCOLOR",out sTextColor);
            attr.TryGetValue("FONT", out sFont);

            // From onStartTag isEmptyTag is false, so the else branch runs there.
            if (isEmptyTag && string.IsNullOrEmpty(sIsNull))
            {
                this.cur_item_text.Add("");
                this.cur_item_bgcolor.Add("");
                this.cur_item_textcolor.Add("");
                this.cur_item_font.Add("");
                cur_prop = false;
            }
            else
            {
                // A missing attribute is stored as null, while the text entry is added later in
                // onText or onEndTag.
                this.cur_item_bgcolor.Add(sBgColor);
                this.cur_item_textcolor.Add(sTextColor);
                this.cur_item_font.Add(sFont);
                cur_prop = true;
            }
        }
    }
}
