/*
 * Keeps the left and right arrow keys inside the text of an editable combo box cell while it is
 * being edited, instead of letting the grid move to the next cell. ProcessDataGridViewKey moves
 * the caret one character and reports the key as handled. Once the caret reaches either end of the
 * text, or in any other case, the key goes to the base grid logic.
 */
using System.Windows.Forms;
using System.ComponentModel.Design.Serialization;

namespace EvveRo.RENBELIX
{
    class DSGridView : DataGridView
    {
        protected override bool ProcessDataGridViewKey(KeyEventArgs e)
        {
            // KeyData includes modifier bits, so this matches only a plain Left or Right;
            // Shift+Left and similar keys go straight to the base grid.
            if (e.KeyData == Keys.Left || e.KeyData == Keys.Right)
            {
                // The exact-type comparison does not match subclasses of
                // DataGridViewComboBoxEditingControl, so those keep the normal grid navigation.
                if (this.EditingControl != null && this.EditingControl.GetType() == typeof(DataGridViewComboBoxEditingControl))
                {
                    ComboBox CB = this.EditingControl as ComboBox;

                    // A DropDownList combo has no editable text and so no caret to move; its
                    // arrows are left to the grid.
                    if (CB.DropDownStyle != ComboBoxStyle.DropDownList)
                    {
                        switch (e.KeyCode)
                        {
                            case (Keys.Left):

                                // With the caret at 0, the key falls through to the base and the
                                // grid moves to the previous cell.
                                if (CB.SelectionStart > 0)
                                {
                                    CB.SelectionStart--;
                                    return true;
                                }
                                break;
                            case (Keys.Right):
                                // With Text "abc" and the caret at 3, the key falls through, so
                                // the grid moves to the next cell.
                                if (CB.SelectionStart < CB.Text.Length)
                                {
                                    CB.SelectionStart++;
                                    return true;
                                }
                                break;
                        }
                    }
            }
            }
            return base.ProcessDataGridViewKey(e);
        
        }
    }
}
