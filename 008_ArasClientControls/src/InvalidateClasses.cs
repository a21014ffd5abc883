namespace Aras.Client.Controls
{
  using System;

  /// <summary>
  /// "Repaint cell" message
  /// </summary>
  class CellInvalidateEventArgs : EventArgs
  {
    /// <summary>
    /// Only Cell is set here. Both flags stay false until the sender sets them.
    /// </summary>
    public CellInvalidateEventArgs(Cell cell)
    {
      this.Cell = cell;
    }

    public Cell Cell {
      get;
      set;
    }

    /// <summary>
    /// Cell should be repainted without using direct cell repaint mechanics, 
    /// or full row repaint needed for another reason
    /// </summary>
    public Boolean IsInvalidateWholeRow
    {
      get;
      set;
    }

    public Boolean IsImmediateRepaint
    {
      get;
      set;
    }
  }

  /// <summary>
  /// Full row repaint
  /// </summary>
  class RowInvalidateEventArgs : EventArgs
  {
    /// <summary>
    /// Carries a cell, not a row. The whole row containing this cell is repainted.
    /// </summary>
    public Cell Cell
    {
      get;
      set;
    }
    
    public Boolean IsImmediateRepaint
    {
      get;
      set;
    }
  }
}
