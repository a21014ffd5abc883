/*
 * Serves as the drop-down part of a popup combo box: a check-on-click list whose checked item
 * texts are joined with commas and written as the owner combo's one selected item. Each check
 * change, or a call after the items change, rebuilds a cached array of checked indices before
 * refreshing that text. The drop-down size follows the owner's width and the list's preferred
 * height, and pressing Enter closes the drop-down.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Security.Permissions;
using System.Security;

namespace Aras.Client.Controls
{   
    internal class CheckedListBox4PopupCombobox : CheckedListBox
    {
        private PopupComboBox ownerPopup;
        private int[] _checkedIndicesFilledOnItemCheck;
		public CheckedListBox4PopupCombobox(PopupComboBox parentPopup)
            : base()
		{
            // Every other member dereferences the owner, so a missing owner is rejected at
            // construction.
            if (parentPopup==null) { throw new NullReferenceException("CheckedListBox4PopupCombobox.CheckedListBox4PopupCombobox.parentPopup"); }
            ownerPopup = parentPopup;
			ownerPopup.SizeChanged += new System.EventHandler(ownerPopup_SizeChanged);
            CheckOnClick = true;
		}

		private void ownerPopup_SizeChanged(object sender, System.EventArgs e)
		{
			updatePopupPortionSize();
		}

        private void updatePopupPortionSize()
        {
            Size portionSize = new Size(ownerPopup.Width, PreferredHeight);
			ownerPopup.DropDownSize = portionSize;
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            bool processed = false;
            // Enter is consumed here and closes the drop-down instead of reaching the list.
            if (Keys.Return == keyData)
            {
                processed = true;
            }
            if (processed)
            {
                ownerPopup.HideDropDown();
                return true;
            }
            else
            {
                return base.ProcessCmdKey(ref msg, keyData);
            }
        }

        /// <summary>
        /// During an ItemCheck event, CheckedIndices still shows the old states, but this array
        /// already includes the pending change.
        /// </summary>
        internal int[] CheckedIndicesFilledOnItemCheck { 
            get { return _checkedIndicesFilledOnItemCheck; } 
        } 

        /// <summary>
        /// Copies CheckedIndices and applies the pending change by hand. New checks are appended,
        /// so with {2} checked, checking 0 gives {2, 0}; a null argument or an Indeterminate value
        /// keeps the current indices.
        /// </summary>
        private void rebuildCheckedIndices(ItemCheckEventArgs ice)
        {
            List<int> newIndices = new List<int>();
            foreach (int index in CheckedIndices)
            {
                newIndices.Add(index);
            }
            if (ice != null)
            {
                if (ice.NewValue == CheckState.Checked)
                {
                    newIndices.Add(ice.Index);
                }
                else if (ice.NewValue == CheckState.Unchecked)
                {
                    newIndices.Remove(ice.Index);
                }
            }
            _checkedIndicesFilledOnItemCheck = newIndices.ToArray();
        }

        protected override void OnItemCheck(ItemCheckEventArgs ice)
        {
            // The array is rebuilt before base raises ItemCheck, so handlers that read it see the
            // new state.
            rebuildCheckedIndices(ice);
            base.OnItemCheck(ice);
            updateOwnerComboText();
        }

        internal void ReInitAfterItemsChange()
        {
            rebuildCheckedIndices(null);
            updateOwnerComboText();
            updatePopupPortionSize();
        }

        private void updateOwnerComboText()
        {
            string[] checkedValues = (string[])Array.CreateInstance(typeof(string), CheckedIndicesFilledOnItemCheck.Length);
            for (int i = 0; i < CheckedIndicesFilledOnItemCheck.Length; i++)
            {
                // With texts A, B, C and cached indices {0, 2}, the owner text becomes "A,C"; with
                // {2, 0} it becomes "C,A".
                checkedValues[i] = Items[CheckedIndicesFilledOnItemCheck[i]].ToString();
            }
            ownerPopup.Items.Clear();
            string outputTxt = string.Join(",", checkedValues);
            ownerPopup.Items.Add(outputTxt);
            ownerPopup.SelectedIndex = 0;
            ownerPopup.DropDownHeight = 1;
        }
    }
}
