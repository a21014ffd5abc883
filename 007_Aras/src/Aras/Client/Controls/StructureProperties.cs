using System.Drawing;

namespace Aras.Client.Controls 
{
    /// <summary>
    /// Layout and plus-box metrics in pixels shared by all items of one Structure.
    /// </summary>
    internal class StructureProperties 
    {
        public StructureProperties() 
        {
        }

        internal static Color bgcolor = Color.White;

         internal int defCharWidth = 8;
         internal int defCharHeight = 8;

        internal int plus_width = 8;
        internal int plus_indent = 2;
         internal int text_hindent = 4;
        internal int text_vindent = 2;
             internal Color plus_bordercolor = Color.Gray;

        /// <summary>
        /// Horizontal gap between sibling subtrees in the vertical layouts.
        /// </summary>
        internal int hindent = 20; // indent between childs
        internal int vindent = 40; // indent between parents and childs
        /// <summary>
        /// Horizontal layouts only: horizontal offset from a parent to its children.
        /// </summary>
        internal int vhindent = 40; // only for right layout indent between parents and childs
        internal int vvindent = 20; // only for right layout indent between childs

        internal int hmargin = 10;  // not used indent from canvas top and left boundaries (can be used for scrollbars)
        internal int vmargin = 15;  // not used
    }
}
