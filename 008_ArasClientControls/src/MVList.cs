/*
 * Backs a multi-value list editor: a drop-down combo box whose popup is a checked list box. Fill
 * parses delimited label, value and selection strings, puts selections that match no label first,
 * then lists every label and checks the selected ones. GetCheckedValues reads the checked items
 * back as one delimited string. GetLabels and GetValues translate a delimited selection between
 * values and labels, and all parsing reads Delimiter and EscapeString at call time.
 */
using System;
using System.Windows.Forms;
using System.Collections;


namespace Aras.Client.Controls
{
  class MVList
  {
    private CheckedListBox4PopupCombobox _checkedListBox;
    private PopupComboBox _popupComboBox;
   
    /// <summary>
    /// Used both to split input and to join output; it must differ from EscapeString or parsing
    /// throws.
    /// </summary>
    internal string Delimiter = ",";
    internal string EscapeString = "\\"; //backslash, escape for Delimiter and EscapeString chars

    private string[] labels = new string[0];
    private string[] values = new string[0];

    internal MVList()
    {
      _popupComboBox = new PopupComboBox();
      _popupComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
      _checkedListBox = new CheckedListBox4PopupCombobox(_popupComboBox);
      _checkedListBox.IntegralHeight = false; //removes empty space under the last item
      _popupComboBox.DropDownControl = _checkedListBox;
    }

    internal void AttachToItemCheck(ItemCheckEventHandler hndlr, bool doAttach){
      if(doAttach) _checkedListBox.ItemCheck += hndlr;
      else _checkedListBox.ItemCheck -= hndlr;
    }

    internal PopupComboBox PopupComboBox
    {
      get { return _popupComboBox; }
    }

    internal void Fill(string allLabels, string allValues, string selectedValues)
    {
      Fill(verifyAndParseDelimitedStr(allLabels), verifyAndParseDelimitedStr(allValues), selectedValues);
    }

    internal void Fill(string[] allLabels, string[] allValues, string selectedValues)
    {
      Fill_implementation(allLabels, allValues, selectedValues);
    }

    /// <summary>
    /// Throws if the label and value counts differ. Selections are matched against labels, and
    /// unmatched ones go first with their text as both label and value; labels a,b with selection
    /// c,a give items c, a, b with c and a checked.
    /// </summary>
    private string[] Fill_implementation(string[] allLabels, string[] allValues, string selectedLbls){
      if(allLabels.Length != allValues.Length)
        throw new ArgumentException("labels.Length != values.Length for mv_list");

      string[] selected = verifyAndParseDelimitedStr(selectedLbls);
      ArrayList vals = new ArrayList();
      ArrayList lbls = new ArrayList();
      ArrayList selnotfound = verifySelectedValues(allLabels, selected);

      for (int i=0; i<selnotfound.Count; i++)
      {
        vals.Add(selected[(int)selnotfound[i]]);
        lbls.Add(selected[(int)selnotfound[i]]);
      }

      for (int i=0; i<allValues.Length; i++) {
        vals.Add(allValues[i]);
        lbls.Add(allLabels[i]);
      }
      values = (string[])vals.ToArray(typeof(string));
      labels = (string[])lbls.ToArray(typeof(string));
      _checkedListBox.Items.Clear();

      for (int i = 0; i < labels.Length; i++)
      {
        _checkedListBox.Items.Add(labels[i], isValueChecked(selected, labels[i]));
      }
      _checkedListBox.ReInitAfterItemsChange();
      return selected;
    }

    private bool isValueChecked(string[] selected, string value) {
      for(int j=0; j <selected.Length; j++){
        if(value==selected[j])return true;
      }

      return false;
    }

    /// <summary>
    /// Returns the positions in selected, in order, of entries that appear nowhere in allValues.
    /// </summary>
    private System.Collections.ArrayList verifySelectedValues(string[] allValues, string[] selected) {
      System.Collections.ArrayList outp = new System.Collections.ArrayList();
      for (int i = 0; i < selected.Length; i++)
      {
        bool notfound = true;
        for (int j = 0; j < allValues.Length; j++)
        {
          if (selected[i] == allValues[j]) { notfound = false; break; }
        }
        if (notfound) outp.Add(i);
      }
      return outp;
    }

    /// <summary>
    /// Lets EscapeString protect Delimiter: a helper character ($, or | when Delimiter is $) is
    /// escaped first, escaped delimiters become a doubled helper, and after splitting that pair
    /// becomes the delimiter again. With the defaults, a\,b,c$d parses to a,b and c$d. Null or
    /// empty input gives an empty array, and an empty piece such as in a,,b throws.
    /// </summary>
    private string[] verifyAndParseDelimitedStr(string str){
      if(Delimiter==EscapeString) throw new ArgumentException("Delimiter==EscapeString");

      if (string.IsNullOrEmpty(str)) return new string[0];

      string soloDelimiter = (Delimiter == "$") ? "|" : "$";
      if (soloDelimiter == EscapeString) soloDelimiter = "#";

      if (str == null) str = "";
      str = str.Replace(soloDelimiter, EscapeString + soloDelimiter);
      str = str.Replace(EscapeString + Delimiter, soloDelimiter + soloDelimiter);
      // Each character of Delimiter acts as a separator, so a multi-character delimiter splits on
      // any of them.
      string[] outp = str.Split(Delimiter.ToCharArray());
      for (int i = 0; i < outp.Length; i++)
      {
        if (string.IsNullOrEmpty(outp[i])) throw new ArgumentOutOfRangeException("str", "empty values or labels are not allowed");
        outp[i] = outp[i].Replace(soloDelimiter + soloDelimiter, Delimiter).Replace(EscapeString + soloDelimiter, soloDelimiter);
      }
      return outp;
    }

    internal string GetCheckedValues()
    {
      // Builds the result from item text, which holds the labels, in the order of
      // CheckedIndicesFilledOnItemCheck.
      string[] selvals = (string[])Array.CreateInstance(typeof(string), _checkedListBox.CheckedIndicesFilledOnItemCheck.Length);
      for (int i = 0; i < _checkedListBox.CheckedIndicesFilledOnItemCheck.Length; i++)
      {
        selvals[i] = _checkedListBox.Items[_checkedListBox.CheckedIndicesFilledOnItemCheck[i]].ToString();
      }
      return String.Join(Delimiter, selvals);
    }

    /// <summary>
    /// Maps each selected value to the label at the same index, and a value with no match passes
    /// through unchanged.
    /// </summary>
    internal string GetLabels(string[] allLabels, string[] allValues, string selectedValues)
    {
      if(allLabels.Length != allValues.Length)
        throw new ArgumentException("labels.Length != values.Length for mv_list");

      string[] selvalues = verifyAndParseDelimitedStr(selectedValues);
      ArrayList outp = new ArrayList();

      for(int i=0; i<selvalues.Length; i++){
        bool found = false;
        int j=0;
        for (; j < allValues.Length; j++)
        {
          if(selvalues[i]==allValues[j]){
            found = true;
            break;
          }
        }

        // j is read only when found, where it still holds the matching index after the break.
        outp.Add(found ? allLabels[j] : selvalues[i]);
      }

      return String.Join(Delimiter, (string[])outp.ToArray(typeof(string)));
    }

    /// <summary>
    /// Works the reverse way from GetLabels: each selected label becomes its value, and unknown
    /// labels are kept as they are.
    /// </summary>
    internal string GetValues(string[] allLabels, string[] allValues, string selectedLabels)
    {
      if(allLabels.Length != allValues.Length)
        throw new ArgumentException("labels.Length != values.Length for mv_list");

      string[] ssellabels = verifyAndParseDelimitedStr(selectedLabels);
      ArrayList outp = new ArrayList();

      for(int i=0; i<ssellabels.Length; i++){
        bool found = false;
        int j = 0;
        for (; j < allLabels.Length; j++)
        {
          if (ssellabels[i] == allLabels[j])
          {
            found = true;
            break;
          }
        }

        outp.Add(found ? allValues[j] : ssellabels[i]);
      }

      return String.Join(Delimiter, (string[])outp.ToArray(typeof(string)));
    }
  }
}
