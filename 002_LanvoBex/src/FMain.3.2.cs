using System.Windows.Forms;
using Argo;
using Argo.Protocols;

namespace LanvoBex
{
    public partial class FMain : Form
    {
        #region UIInit

        #endregion UIInit
    }
}
