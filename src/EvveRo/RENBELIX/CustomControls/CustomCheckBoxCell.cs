/*
 * Paints the standard check box first, then draws an icon and a label to its right, starting 20
 * pixels from the cell's left edge. Clone carries both over, so copies of the cell keep them.
 */
using System.Drawing;
using System.Windows.Forms;

namespace EvveRo.RENBELIX.CustomControls
{
    /// <summary>
    /// Check box cell that also shows an icon and a label (DSDesign's "Key +" column: the label
    /// holds the key's sequence number, "0" when the column is no key).
    /// </summary>
    public class CustomCheckBoxCell : DataGridViewCheckBoxCell
    {
        public string Label { get; set; }
        public Image Icon { get; set; }

        public override object Clone()
        {
            // base.Clone builds an instance of this same type, so the cast holds, but it doesn't
            // know about the two added properties.
            var cell = (CustomCheckBoxCell)base.Clone();
            cell.Label = Label;
            cell.Icon = Icon;
            return cell;
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState,
            object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);

            int x = cellBounds.X + 20;
            if (Icon != null)
            {
                // The icon is drawn square, no taller than the cell height minus 2, and centred
                // vertically. A 16-pixel icon in a 22-pixel cell starts 3 pixels down; in a
                // 14-pixel cell it shrinks to 12.
                int size = System.Math.Min(Icon.Height, cellBounds.Height - 2);
                graphics.DrawImage(Icon, new Rectangle(x, cellBounds.Y + (cellBounds.Height - size) / 2, size, size));
                x += size + 1;
            }
            if (!string.IsNullOrEmpty(Label) && Label != "0")
                TextRenderer.DrawText(graphics, Label, cellStyle.Font, new Rectangle(x, cellBounds.Y, cellBounds.Right - x, cellBounds.Height),
                    cellStyle.ForeColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
        }
    }
}
