/*
 * Holds the settings of one grid column as plain fields, several of them with defaults.
 */
using System.Globalization;

namespace Aras.Client.Controls
{
  /// <summary> Column definition
  /// </summary>
  internal class Column
  {
    internal int Order;
    internal int Width;
    internal bool text_invert;  
    internal bool isNumeric;
    internal bool isDate;
    internal bool isPassword;
    internal ComboType comboType;
    internal string inputFormat;
    internal string columnName;
    internal CultureInfo inputLocale;
    internal ICellFlyweight Flyweight;

    /// <summary>
    /// These are the values for the type field, which starts as FIELD.
    /// </summary>
    public const int NOEDIT = 0;
    public const int FIELD = 1;
    public const int COMBO = 2;
    public const int MV_LIST = 3;
    
    internal int type = FIELD;
    /// <summary>
    /// list and maxlen start at -1; sortable, visible, resizable and bg_invert start as true.
    /// </summary>
    internal int list = -1;
    internal int maxlen = -1;
    internal bool sortable = true;
    internal bool visible = true;
    internal bool resizable = true;
    internal bool bg_invert = true;
  }
}
