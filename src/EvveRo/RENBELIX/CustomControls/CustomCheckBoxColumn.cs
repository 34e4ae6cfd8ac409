using System.Windows.Forms;

namespace EvveRo.RENBELIX.CustomControls
{
    public class CustomCheckBoxColumn : DataGridViewColumn
    {
    }
}
