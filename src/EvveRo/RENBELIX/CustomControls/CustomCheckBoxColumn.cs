using System.Windows.Forms;

namespace EvveRo.RENBELIX.CustomControls
{
    /// <summary>Column of CustomCheckBoxCell; Label is the label new cells start with.</summary>
    public class CustomCheckBoxColumn : DataGridViewColumn
    {
        public CustomCheckBoxColumn() : base(new CustomCheckBoxCell())
        {
        }

        public string Label
        {
            get { return ((CustomCheckBoxCell)CellTemplate).Label; }
            set { ((CustomCheckBoxCell)CellTemplate).Label = value; }
        }
    }
}
