using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

namespace LanvoBex
{
    partial class FMain
    {
    }
}
