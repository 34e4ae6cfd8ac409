using System.Windows.Forms;

namespace EvveRo.RENBELIX.CustomControls
{
    public class CustomCheckBoxCell : DataGridViewCheckBoxCell
    {
    }
}
