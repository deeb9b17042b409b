/*
 * Declares the main form's controls that the frame editor, the line I/O switches and the status
 * log handlers use. Each frame editor control mirrors a column of the frames table row being
 * edited, so its range must fit the packing done when a frame is loaded and saved.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
namespace LanvoBex
{
    public partial class FMain : Form
    {
        private SimpleButton b_ReadLinesIOState;
        private CheckEdit ch_LIO4;
        private SimpleButton b_Change_IO1;
        private CheckEdit ch_EnableDistrib;
        private PanelControl pan_Frames;
        private Button b_SaveFrame;
        private TextBox RxTextBox;
        private TextBox TxTextBox;
        private NumericUpDown Fr_NFrame;
        private NumericUpDown Fr_EndLimContent;
        /// <summary>
        /// Only five bits of the packed Trycount byte hold the try count, so just values 0–31
        /// survive a save intact.
        /// </summary>
        private NumericUpDown TryCountBox;
        private NumericUpDown Fr_Pause;
        private NumericUpDown Fr_TimeOut;
        private ComboBox Fr_ControlMBI;
        private CheckBox Fr_EndLim;
        private TreeView FR_Tree;
        private TextBox Fr_DefSect;
        private PanelControl Fr_Panel;
        private SimpleButton b_Ref;
        private SimpleButton b_FDown;
        private SimpleButton b_FUp;
        private SimpleButton b_DelFrame;
        private CheckBox Fr_SendLastCicle;
        private CheckBox Fr_SendFirstCicle;
        private CheckBox Fr_SendOnWrite;
        private ComboBox CycleValueBox;
        private ComboBox F0_1;
        private ListBoxControl StatusList;
        private RadioGroup rg_LineIO_InOut;
        private SimpleButton b_Change_LOut;
        private CheckEdit ch_LOut;
        private GroupControl g_IniComMode;
        private ComboBox EndCountCombo;
        private CheckEdit ch_EnableIniCom;
        /// <summary>
        /// Shows the stored low 12 bits times 100, while Fr_Status1 shows the top four bits of the
        /// same stored word.
        /// </summary>
        private NumericUpDown Fr_PowerKey1;
        private NumericUpDown Fr_PowerKey2;
        private CheckBox Fr_LastFrameVar;
        private RadioGroup rg_ASCII_Hex;
        private CheckedComboBoxEdit Fr_Status2;
        private CheckedComboBoxEdit Fr_Status1;
    }
}
