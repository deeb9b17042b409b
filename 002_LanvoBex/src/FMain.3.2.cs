using System.Windows.Forms;
using Argo;
using Argo.Protocols;
using Argo.Tables;
using Argo.Utils;
using Argo.Settings;
using FileManager = Argo.FileManager;

namespace LanvoBex
{
    public partial class FMain : Form
    {
        #region UIInit

        #endregion UIInit
    }
}
