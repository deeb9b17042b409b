/*
 * Edits the Frames table of the schedule data set through a tree of section nodes (Connect, Send,
 * Disconnect, Break, IniCom) and a detail panel. Selecting a frame node unpacks its row into the
 * panel controls, and saving packs the controls back into the row, commits it with AcceptChanges
 * and adds or repaints the node. Frame nodes carry the row Id in Tag, which the lookups by node
 * use, while Ind is the displayed order that the refresh button rewrites from the tree. The save
 * button's Tag, "New" or "Old", decides whether a row is created or updated. The remaining
 * handlers toggle line I/O controls, send the Out line command and switch the request and reply
 * between ASCII and hex views.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Argo;
using Argo.Protocols;
using System.Data;
using static Argo.Utils;


namespace LanvoBex
{
    public partial class FMain : Form
    {
        #region Global

        /// <summary>
        /// Connection stream that b_Change_LOut_Click closes after its command is answered.
        /// </summary>
        public IOStream IoStream;
        /// <summary>
        /// Holds the Frames table that the editor reads and writes; each change is committed at
        /// once with AcceptChanges, so the table keeps no pending row states between handlers.
        /// </summary>
        public ScheduleDataSet Data;

        /// <summary>
        /// Top-level nodes are sections: they only set which section flags are visible and record
        /// the section in Fr_DefSect, with its text and its Name in Tag, which save uses for Sect
        /// and to find the node to add to. A frame node loads its row by the Id in its Tag and
        /// unpacks every field into the panel.
        /// </summary>
        private void FR_Tree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            Fr_Panel.Visible = b_FUp.Visible = b_FDown.Visible = b_Ref.Visible = b_DelFrame.Visible = FR_Tree.SelectedNode.Level != 0;
            if (FR_Tree.SelectedNode.Level == 0)
            {
                Fr_SendOnWrite.Visible = Fr_SendFirstCicle.Visible = Fr_SendLastCicle.Visible = FR_Tree.SelectedNode.Name == "Send";
                Fr_LastFrameVar.Visible = FR_Tree.SelectedNode.Name == "IniCom";
                Fr_Panel.Visible = false;
                Fr_DefSect.Text = FR_Tree.SelectedNode.Text;
                Fr_DefSect.Tag = FR_Tree.SelectedNode.Name;
            }
            else
            {
                Fr_SendOnWrite.Visible = Fr_SendFirstCicle.Visible = Fr_SendLastCicle.Visible = FR_Tree.SelectedNode.Parent.Name == "Send";
                Fr_LastFrameVar.Visible = FR_Tree.SelectedNode.Parent.Name == "IniCom";
                Fr_DefSect.Text = FR_Tree.SelectedNode.Parent.Text;
                Fr_DefSect.Tag = FR_Tree.SelectedNode.Parent.Name;
                // Precondition: the Id in the node Tag matches a row, since an empty result makes
                // the [0] index throw.
                DataRow dr = Data.Frames.Select("Id=" + FR_Tree.SelectedNode.Tag)[0];
                // The low 12 bits are the value in units of 100 and the top four bits are status
                // flags. Example: stored 32818 (0x8032) keeps 0x032 = 50, shown as 5000, and its
                // set bit 15 checks Fr_Status1 item 0.
                Fr_PowerKey1.Value = (ushort.Parse(dr["PowerKey1"].ToString()) & 4095) * 100;
                Fr_PowerKey2.Value = (ushort.Parse(dr["PowerKey2"].ToString()) & 4095) * 100;
                // BitConverter gives the bytes in platform order, so on a little-endian machine
                // bit 15 of the BitArray is the top bit of the ushort; item i maps to bit 15 - i.
                BitArray b1 = new BitArray(BitConverter.GetBytes(ushort.Parse(dr["PowerKey1"].ToString())));
                BitArray b2 = new BitArray(BitConverter.GetBytes(ushort.Parse(dr["PowerKey2"].ToString())));
                for (int i = 0; i < 4; i++)
                {
                    Fr_Status1.Properties.Items[i].CheckState = b1[15 - i] ? CheckState.Checked : CheckState.Unchecked;
                    Fr_Status2.Properties.Items[i].CheckState = b2[15 - i] ? CheckState.Checked : CheckState.Unchecked;
                }
                Fr_LastFrameVar.Checked = bool.Parse(dr["ICO_LastFrameVar"].ToString());
                // TimeOut and Pause are stored in units of 100 and shown multiplied back.
                Fr_TimeOut.Value = ushort.Parse(dr["TimeOut"].ToString()) * 100;
                Fr_Pause.Value = ushort.Parse(dr["Pause"].ToString()) * 100;
                // Trycount packs three fields in one byte: bit-string positions 0–1 hold the
                // Fr_ControlMBI index, position 2 the end-limit flag and positions 3–7 the try
                // count, the reverse of the packing in b_SaveFrame_Click.
                string cbs = Byte2Bin(byte.Parse(dr["Trycount"].ToString()));
                TryCountBox.Value = Bin2Byte(cbs.Substring(3, 5));
                Fr_EndLim.Checked = cbs.Substring(2, 1) == "1";
                Fr_ControlMBI.SelectedIndex = Bin2Byte(cbs.Substring(0, 2));
                Fr_EndLimContent.Value = byte.Parse(dr["Endlim"].ToString());
                // Nframe holds the Id of a linked frame, with an empty value or 255 meaning none,
                // while the panel shows the linked frame's Ind, so this maps Id to Ind. Storing
                // the Id keeps links valid when b_Ref_Click renumbers Ind.
                byte nfr = byte.Parse(string.IsNullOrEmpty(dr["Nframe"].ToString()) ? "255" : dr["Nframe"].ToString());
                if (nfr == 255) Fr_NFrame.Value = nfr;
                else
                {
                    DataRow[] drs = Data.Frames.Select("Id=" + nfr);
                    // A link to a missing or duplicated Id is shown as 255; the row itself keeps
                    // its value until the next save writes 255.
                    if (drs.Count() != 1)
                    {
                        MessageBox.Show("Не найден фрейм, на который ссылается данный фрейм. Соответствие отменено", "Ошибка");
                        Fr_NFrame.Value = 255;
                    }
                    else
                    {
                        nfr = byte.Parse(drs[0]["Ind"].ToString());
                        Fr_NFrame.Value = nfr;
                    }
                }
                // TX and RX are stored as hex text: index 1 shows them raw, and index 0 converts
                // them to ASCII for display.
                if (rg_ASCII_Hex.SelectedIndex == 1)
                {
                    TxTextBox.Text = dr["TX"].ToString();
                    RxTextBox.Text = dr["RX"].ToString();
                }
                else
                {
                    TxTextBox.Text = Hex_ASCII_Encoding.HEX2ASCII(dr["TX"].ToString());
                    RxTextBox.Text = Hex_ASCII_Encoding.HEX2ASCII(dr["RX"].ToString());
                }
                // Cycle flags are read from the row only when the section text is "Send";
                // otherwise they are shown cleared.
                if (Fr_DefSect.Text == "Send")
                {
                    Fr_SendOnWrite.Checked = bool.Parse(dr["B_On"].ToString());
                    Fr_SendFirstCicle.Checked = bool.Parse(dr["B_1"].ToString());
                    Fr_SendLastCicle.Checked = bool.Parse(dr["B_Last"].ToString());
                }
                else Fr_SendOnWrite.Checked = Fr_SendFirstCicle.Checked = Fr_SendLastCicle.Checked = false;
                b_SaveFrame.Visible = false;
                Fr_Panel.Visible = true;
            }

        }

        /// <summary>
        /// Clears the panel to the defaults of a new frame and marks the next save as "New". The
        /// new row takes its section from Fr_DefSect.Tag, which the last tree selection set.
        /// </summary>
        private void b_AddFrame_Click(object sender, EventArgs e)
        {
            Fr_PowerKey2.Value = Fr_PowerKey1.Value = 0;
            for (byte i = 0; i < 4; i++)
            {
                Fr_Status1.Properties.Items[i].CheckState = CheckState.Unchecked;
                Fr_Status2.Properties.Items[i].CheckState = CheckState.Unchecked;
            }
            Fr_TimeOut.Value = Fr_Pause.Value = TryCountBox.Value = Fr_EndLimContent.Value = 0;
            // 255 means no linked frame.
            Fr_NFrame.Value = 255;
            Fr_ControlMBI.SelectedIndex = 0;
            Fr_EndLim.Checked = false;
            TxTextBox.Text = RxTextBox.Text = "";
            Fr_SendOnWrite.Checked = Fr_SendFirstCicle.Checked = Fr_SendLastCicle.Checked = false;
            b_SaveFrame.Tag = "New";
            b_SaveFrame.Visible = false;
            Fr_Panel.Visible = true;
        }

        /// <summary>
        /// Creates or updates a Frames row from the panel. A new row gets the next Ind and Id and
        /// no link. An existing row is found by the selected node's Id, checked against the Send
        /// cycle rules, and has its link mapped from Ind back to Id. A failed check shows a message
        /// and returns before any field of the row is written.
        /// </summary>
        private void b_SaveFrame_Click(object sender, EventArgs e)
        {
            DataRow dr;
            if (b_SaveFrame.Tag.ToString() == "New")
            {
                dr = Data.Frames.NewRow();
                dr["Sect"] = Fr_DefSect.Tag.ToString();
                // Compute runs only on a non-empty table; otherwise both maxima stay 0 and the
                // first frame gets Ind 1 and Id 1. Example: max Ind 7 and max Id 12 give Ind 8 and
                // Id 13; Ind is cast to byte, so a max of 255 wraps to 0.
                int max_ind = 0, max_id = 0;
                if (Data.Frames.Count > 0)
                {
                    max_ind = Convert.ToInt32(Data.Frames.Compute("max([Ind])", string.Empty));
                    max_id = Convert.ToInt32(Data.Frames.Compute("max([Id])", string.Empty));
                }
                dr["Ind"] = (byte)(max_ind + 1);
                dr["Id"] = max_id + 1;
                dr["Nframe"] = 255;
            }
            else 
            {
                dr = Data.Frames.Select("Id=" + FR_Tree.SelectedNode.Tag)[0];
                // Send cycle rules, checked against other rows by Ind: at most one frame may
                // enable writing (B_On), one may start the block cycle (B_1) and one may end it
                // (B_Last). The start marker may not come after the frame being flagged, and the
                // end marker may not come before it. Only the first match of each query is
                // compared.
                if (Fr_DefSect.Tag.ToString() == "Send" && b_SaveFrame.Tag.ToString() != "New")
                {
                    string ind = dr["Ind"].ToString();
                    DataRow[] drs;
                    if (Fr_SendOnWrite.Checked)
                    {
                        drs = Data.Frames.Select("Ind<>" + ind + "and B_On=true");
                        if (drs.Count() > 0)
                        {
                            MessageBox.Show("Уже есть фрейм, включающий запись. Данные не сохранены.", "Внимание!");
                            return;
                        }
                        drs = Data.Frames.Select("Ind<>" + ind + "and B_1=true");
                        if (drs.Count() > 0)
                        {
                            if (int.Parse(drs[0]["Ind"].ToString()) > int.Parse(ind))
                            {
                                MessageBox.Show("Обнаружен фрейм, помеченный начальным в циклической передаче блоков и имеющем индекс, больше чем текущий. Данные не сохранены.", "Внимание!");
                                return;
                            }
                        }
                        drs = Data.Frames.Select("Ind<>" + ind + "and B_Last=true");
                        if (drs.Count() > 0)
                        {
                            if (int.Parse(drs[0]["Ind"].ToString()) < int.Parse(ind))
                            {
                                MessageBox.Show("Обнаружен фрейм, помеченный конечным в циклической передаче блоков и имеющем индекс, меньше чем текущий. Данные не сохранены.", "Внимание!");
                                return;
                            }
                        }
                    }
                        if (Fr_SendFirstCicle.Checked)
                    {
                        drs = Data.Frames.Select("Ind<>" + ind + "and B_1=true");
                        if (drs.Count() > 0)
                        {
                            MessageBox.Show("Уже есть фрейм, помеченный начальным в циклической передаче блоков. Данные не сохранены.", "Внимание!");
                            return;
                        }
                        drs = Data.Frames.Select("Ind<>" + ind + "and B_Last=true");
                        if (drs.Count() > 0)
                        {
                            if (int.Parse(drs[0]["Ind"].ToString()) < int.Parse(ind))
                            {
                                MessageBox.Show("Обнаружен фрейм, помеченный конечным в циклической передаче блоков и имеющем индекс, больше чем текущий. Данные не сохранены.", "Внимание!");
                                return;
                            }
                        }
                    }
                    if (Fr_SendLastCicle.Checked)
                    {
                        drs = Data.Frames.Select("Ind<>" + ind + "and B_Last=true");
                        if (drs.Count() > 0)
                        {
                            MessageBox.Show("Уже есть фрейм, помеченный конечным в циклической передаче блоков. Данные не сохранены.", "Внимание!");
                            return;
                        }
                        drs = Data.Frames.Select("Ind<>" + ind + "and B_1=true");
                        if (drs.Count() > 0)
                        {
                            if (int.Parse(drs[0]["Ind"].ToString()) > int.Parse(ind))
                            {
                                MessageBox.Show("Обнаружен фрейм, помеченный начальным в циклической передаче блоков и имеющем индекс, меньше чем текущий. Данные не сохранены.", "Внимание!");
                                return;
                            }                        
                        }
                    }
                }

                // The panel shows the linked frame's Ind, but the link is stored as that frame's
                // Id; the save stops if no single row has that Ind.
                byte nf = (byte)Fr_NFrame.Value;
                if (nf == 255) dr["Nframe"] = nf;
                else
                {
                    DataRow[] dp = Data.Frames.Select("Ind=" + nf);
                    if (dp.Count() != 1)
                    {
                        MessageBox.Show("Не найден фрейм, на который ссылается данный фрейм.", "Ошибка");
                        return;
                    }
                    else
                    {
                        nf = byte.Parse(dp[0]["Id"].ToString());
                        dr["Nframe"] = nf;
                    }
                }
            }
            // Packs each key back into one word: the shown value divided by 100 fills the low
            // bits, and the four status items overwrite bits 15 to 12, so a shown value above
            // 409500 loses its upper bits. Example: 5000 with only item 0 checked gives 50 |
            // 0x8000 = 32818.
            BitArray a1 = new BitArray(BitConverter.GetBytes((ushort)(Fr_PowerKey1.Value / 100)));
            BitArray a2 = new BitArray(BitConverter.GetBytes((ushort)(Fr_PowerKey2.Value / 100)));
            for (int i = 0; i < 4; i++)
            {
                a1[15 - i] = Fr_Status1.Properties.Items[i].CheckState == CheckState.Checked;
                a2[15 - i] = Fr_Status2.Properties.Items[i].CheckState == CheckState.Checked;
            }
            byte[] bt = new byte[2];
            // The same two-byte buffer is reused, because each 16-bit CopyTo fills both bytes
            // before they are read.
            a1.CopyTo(bt, 0);
            dr["PowerKey1"] = BitConverter.ToUInt16(bt, 0);
            a2.CopyTo(bt, 0);
            dr["PowerKey2"] = BitConverter.ToUInt16(bt, 0);

            dr["TimeOut"] = (ushort)(Fr_TimeOut.Value / 100);
            dr["Pause"] = (ushort)(Fr_Pause.Value / 100);
            dr["ICO_LastFrameVar"] = Fr_LastFrameVar.Checked;
            // Rounds the shown values down to whole hundreds so the panel matches what was stored;
            // for example, 1250 is stored as 12 and shown as 1200.
            Fr_PowerKey1.Value = (int)(Fr_PowerKey1.Value / 100) * 100;
            Fr_PowerKey2.Value = (int)(Fr_PowerKey2.Value / 100) * 100;
            Fr_TimeOut.Value = ((ushort)(Fr_TimeOut.Value / 100)) * 100;
            Fr_Pause.Value = ((ushort)(Fr_Pause.Value / 100)) * 100;
            string bufbt;
            // Packs Trycount as the loader reads it: the two low bits of the Fr_ControlMBI index,
            // then the end-limit flag, then the low five bits of the try count. Example: index 2,
            // flag set and 5 tries give "10" + "1" + "00101".
            bufbt = Byte2Bin((byte)TryCountBox.Value).Substring(3, 5);
            string bufbt2 = Fr_EndLim.Checked ? "1" : "0";
            string bufbt3 = Byte2Bin((byte)Fr_ControlMBI.SelectedIndex).Substring(6, 2);
            dr["Trycount"] = Bin2Byte(bufbt3 + bufbt2 + bufbt);
            dr["Endlim"] = (byte)Fr_EndLimContent.Value;
            // Stored TX and RX must be hex, so an ASCII view is switched to hex first, and the
            // view handler converts both boxes before they are read below.
            if (rg_ASCII_Hex.SelectedIndex == 0) rg_ASCII_Hex.SelectedIndex = 1;
            // Lengths are the byte counts, half the hex text, cast to byte, so texts longer than
            // 255 bytes wrap.
            dr["LenTX"] = (byte)(TxTextBox.Text.Length / 2);
            dr["LenRX"] = (byte)(RxTextBox.Text.Length / 2);
            dr["TX"] = TxTextBox.Text;
            dr["RX"] = RxTextBox.Text;
            dr["B_On"] = Fr_SendOnWrite.Checked;
            dr["B_1"] = Fr_SendFirstCicle.Checked;
            dr["B_Last"] = Fr_SendLastCicle.Checked;
            // Only a new row is added; an edited row is already in the table.
            if (b_SaveFrame.Tag.ToString() == "New") Data.Frames.Rows.Add(dr);
            Data.Frames.AcceptChanges();
            // A new node goes under the section node whose Name is in Fr_DefSect.Tag, and an
            // edited node is repainted in place.
            if (b_SaveFrame.Tag.ToString() == "New")
            {
                TreeNode tn = CreateNode(dr);
                FR_Tree.Nodes[Fr_DefSect.Tag.ToString()].Nodes.Add(tn);
            }
            else
            {
                PaintNode(dr, FR_Tree.SelectedNode);
            }
            // Resets the mode so that the next save edits the row of the selected node.
            b_SaveFrame.Tag = "Old";
            b_SaveFrame.Visible = false;
        }

        /// <summary>
        /// Builds a node for a row through PaintNode, the same path that refreshes an edited node.
        /// </summary>
        private TreeNode CreateNode(DataRow dr)
        {
            TreeNode tn = new TreeNode();
            PaintNode(dr, tn);
            return tn;
        }

        private void PaintNode(DataRow dr, TreeNode tn)
        {
            // Tag carries the row Id that lookups use, and Name and text start with Ind. The text
            // shows timeout and pause in display units and the try count from the low five bits of
            // Trycount.
            tn.Name = "Frame" + dr["Ind"];
            tn.Tag = dr["Id"].ToString();
            tn.Text = dr["Ind"] + ": Таймаут=" + (int.Parse(dr["TimeOut"].ToString()) * 100) + " Пауза=" + (int.Parse(dr["Pause"].ToString()) * 100) + " Попыток=" + Bin2Byte(Byte2Bin(byte.Parse(dr["Trycount"].ToString())).Substring(3, 5)) + " Запрос=" + dr["TX"] + " Ответ=" + dr["RX"];
            tn.NodeFont = new Font(FR_Tree.Font, FontStyle.Regular);
            tn.ForeColor = SystemColors.WindowText;
            // Send frames with any cycle flag are blue, and bold when they enable writing; IniCom
            // frames with ICO_LastFrameVar set are green.
            if (dr["Sect"].ToString() == "Send")
            {
                if (bool.Parse(dr["B_On"].ToString()) || bool.Parse(dr["B_1"].ToString()) || bool.Parse(dr["B_Last"].ToString())) tn.ForeColor = Color.Blue;
                else tn.ForeColor = SystemColors.WindowText;
                if (bool.Parse(dr["B_On"].ToString())) tn.NodeFont = new Font(FR_Tree.Font, FontStyle.Bold);
                else tn.NodeFont = new Font(FR_Tree.Font, FontStyle.Regular);
            }
            if (dr["Sect"].ToString() == "IniCom")
            {
                if (bool.Parse(dr["ICO_LastFrameVar"].ToString())) tn.ForeColor = Color.Green;
                else tn.ForeColor = SystemColors.WindowText;
            }
        }

        /// <summary>
        /// Swaps the selected node with its previous sibling by removing both and reinserting each
        /// at the other's index. Example: a node at 3 and its previous sibling at 2 are removed,
        /// then the node goes in at 2 and the other at 3. Only the tree order changes; row Ind
        /// values stay until b_Ref_Click renumbers them.
        /// </summary>
        private void b_FUp_Click(object sender, EventArgs e)
        {
            TreeNode tn = FR_Tree.SelectedNode;
            if (tn != null) // Ensure there is a selected node.
            {
                int nInd = tn.Index;
                if (nInd > 0)
                {
                    // BeginUpdate and EndUpdate keep the tree from redrawing between the removals
                    // and insertions.
                    FR_Tree.BeginUpdate();
                    TreeNode tnPrevTmp = tn.PrevNode;
                    int nPrevTmpInd = tnPrevTmp.Index;
                    TreeNode tnParent = tn.Parent;
                    if (tnParent != null) // Check if root node
                    {
                        tnParent.Nodes.Remove(tn);
                        tnParent.Nodes.Remove(tnPrevTmp);
                        tnParent.Nodes.Insert(nPrevTmpInd, tn);
                        tnParent.Nodes.Insert(nInd, tnPrevTmp);
                    }
                    else
                    {
                        FR_Tree.Nodes.Remove(tn);
                        FR_Tree.Nodes.Remove(tnPrevTmp);
                        FR_Tree.Nodes.Insert(nPrevTmpInd, tn);
                        FR_Tree.Nodes.Insert(nInd, tnPrevTmp);
                    }
                    FR_Tree.Focus();
                    FR_Tree.SelectedNode = tn;
                    FR_Tree.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Mirrors b_FUp_Click with the next sibling. Example: a node at 2 and its next sibling at
        /// 3 are removed, then the next one goes in at 2 and the node at 3.
        /// </summary>
        private void b_FDown_Click(object sender, EventArgs e)
        {
            TreeNode tn = FR_Tree.SelectedNode;
            if (tn != null) // Ensure there is a selected node.
            {
                int nInd = tn.Index;
                TreeNode tnParent = tn.Parent;
                if (tnParent != null) // Check if root node
                {
                    if (nInd < tnParent.Nodes.Count - 1) // Ensure the node is not at the end.
                    {
                        FR_Tree.BeginUpdate();
                        TreeNode tnNextTmp = tn.NextNode;
                        int nNextTmpInd = tnNextTmp.Index;
                        tnParent.Nodes.Remove(tnNextTmp);
                        tnParent.Nodes.Remove(tn);
                        tnParent.Nodes.Insert(nInd, tnNextTmp);
                        tnParent.Nodes.Insert(nNextTmpInd, tn);
                        FR_Tree.Focus();
                        FR_Tree.SelectedNode = tn;
                        FR_Tree.EndUpdate();
                    }
                }
                else
                {
                    if (nInd < FR_Tree.Nodes.Count)
                    {
                        FR_Tree.BeginUpdate();
                        TreeNode tnNextTmp = tn.NextNode;
                        int nNextTmpInd = tnNextTmp.Index;
                        FR_Tree.Nodes.Remove(tnNextTmp);
                        FR_Tree.Nodes.Remove(tn);
                        FR_Tree.Nodes.Insert(nInd, tnNextTmp);
                        FR_Tree.Nodes.Insert(nNextTmpInd, tn);
                        FR_Tree.Focus();
                        FR_Tree.SelectedNode = tn;
                        FR_Tree.EndUpdate();
                    }
                }
            }

        }

        /// <summary>
        /// Renumbers the Ind of all frames from 1 in tree order, section by section in the order
        /// Connect, Send, Disconnect, Break, IniCom, with each section continuing after the last
        /// number of the one before. Example: three Connect frames take 1–3 and the first Send
        /// frame takes 4. A failing section stops the chain and leaves the earlier sections
        /// renumbered; the tree is rebuilt either way.
        /// </summary>
        private void b_Ref_Click(object sender, EventArgs e)
        {
            int nnf = 1;
            if (NodeRefresh(FR_Tree.Nodes["Connect"], nnf))
            {
                nnf = nnf + FR_Tree.Nodes["Connect"].Nodes.Count;
                if (NodeRefresh(FR_Tree.Nodes["Send"], nnf))
                {
                    nnf = nnf + FR_Tree.Nodes["Send"].Nodes.Count;
                    if (NodeRefresh(FR_Tree.Nodes["Disconnect"], nnf))
                    {
                        nnf = nnf + FR_Tree.Nodes["Disconnect"].Nodes.Count;
                        if (NodeRefresh(FR_Tree.Nodes["Break"], nnf))
                        {
                            nnf = nnf + FR_Tree.Nodes["Break"].Nodes.Count;
                            NodeRefresh(FR_Tree.Nodes["IniCom"], nnf);
                        }
                    }
                }
            }
            ReCreateFramesTree();
        }

        /// <summary>
        /// Gives each child of the section node the next number, starting at nn, and commits each
        /// row. A node whose Id does not match exactly one row shows a message and returns false,
        /// leaving the earlier children already renumbered.
        /// </summary>
        private bool NodeRefresh(TreeNode tn, int nn = 1)
        {
            DataRow[] dr;
            foreach (TreeNode tc in tn.Nodes)
            {
                dr = Data.Frames.Select("Id=" + tc.Tag);
                if (dr.Count() == 1)
                {
                    dr[0]["Ind"] = nn++;
                    Data.Frames.AcceptChanges();
                }
                else
                {
                    MessageBox.Show("Возникла ошибка с идентификацией фреймов. Перенумерация прервана.", "Ошибка");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Shared handler: F0_1 refills CycleValueBox, and any other sender refills EndCountCombo.
        /// The sender's index picks the list of allowed counts, and index 3, any higher index or -1
        /// falls to the default list. Each list starts with 0, so selecting index 0 resets the
        /// value to 0.
        /// </summary>
        private void F0_1_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox F1c;
            if ((sender as ComboBox).Name == "F0_1") F1c = CycleValueBox;
            else F1c = EndCountCombo;
            F1c.Items.Clear();
            switch ((sender as ComboBox).SelectedIndex)
            {
                case 0:
                    F1c.Items.AddRange(new object[] { 0, 1, 2, 3, 4, 6, 12});
                    break;
                case 1:
                    F1c.Items.AddRange(new object[] { 0, 1, 2, 3, 5, 6, 10, 15, 30});
                    break;
                case 2:
                    F1c.Items.AddRange(new object[] { 0, 1, 2, 3, 4, 6, 12, 24});
                    break;
                default:
                    F1c.Items.AddRange(new object[] { 0, 1, 2, 3, 4, 5, 6, 10, 12, 15, 30, 60});
                    break;
            }
            F1c.SelectedIndex = 0;
        }

        private void b_DelFrame_Click(object sender, EventArgs e)
        {
            DataRow dr = Data.Frames.Select("Id=" + FR_Tree.SelectedNode.Tag)[0];
            if (MessageBox.Show("Удалить текущий фрейм?", "Удаление фрейма", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Deleting and then calling AcceptChanges removes the row from the table at once;
                // the node is removed only after the row.
                dr.Delete();
                Data.Frames.AcceptChanges();
                FR_Tree.SelectedNode.Remove();
            }
        }

        private void m_ClearLog_Click(object sender, EventArgs e)
        {
            StatusList.Items.Clear();
        }

        private void b_MemRefredh_Click(object sender, EventArgs e)
        {
            // Reloads the memory table first, so that CheckMem works on fresh data.
            LoadInTable_Obj_In_Mem(true);
            CheckMem();
        }

        private void rg_LineIO_InOut_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The change button is enabled only while b_ReadLinesIOState.Tag is not "0", and
            // ch_LIO4 is editable only for the second option of the in/out group.
            if (b_ReadLinesIOState.Tag.ToString() != "0") b_Change_IO1.Enabled = true;
            ch_LIO4.Enabled = rg_LineIO_InOut.SelectedIndex == 1;
        }
        private void ch_LOut_CheckedChanged(object sender, EventArgs e)
        {
            if (b_ReadLinesIOState.Tag.ToString() != "0") b_Change_LOut.Enabled = true;
        }
        /// <summary>
        /// Sends ControlOut with one byte, 1 for on and 0 for off, and logs the status only if
        /// AnalAnswer accepts the answer. The stream is closed whether or not the answer is
        /// accepted, but nothing is closed when OpenCon fails.
        /// </summary>
        private void b_Change_LOut_Click(object sender, EventArgs e)
        {
            if (!OpenCon()) return;
            byte[] buf;
            string statusText;
            if (ch_LOut.Checked)
            {
                buf = new byte[] { 1 };
                statusText = "Линия Out включена";
            }
            else
            {
                buf = new byte[] { 0 };
                statusText = "Линия Out ВЫключена";
            }
            Bin2 answer = GetAnswer(CreateNewCom(Commands.ControlOut, buf), true);
            if (AnalAnswer(answer, "Управление линией Out", -1, true))
                PrintStatus(statusText, false);
            IoStream.Close();
        }

        private void ch_EnableIniCom_CheckedChanged(object sender, EventArgs e)
        {
            g_IniComMode.Enabled = ch_EnableIniCom.Checked;
            // The frames panel stays enabled while either distribution or IniCom is on.
            pan_Frames.Enabled = ch_EnableDistrib.Checked || ch_EnableIniCom.Checked;
        }

        /// <summary>
        /// Index 0 is the ASCII view and index 1 is hex, matching how FR_Tree_AfterSelect fills the
        /// boxes; b_SaveFrame_Click relies on this conversion to hold hex text before storing.
        /// </summary>
        private void rg_ASCII_Hex_SelectedIndexChanged(object sender, EventArgs e)
        {
            // при переключении типа отображения запроса или ответа их изменяем с сохранением смысловой нагрузки
            if (rg_ASCII_Hex.SelectedIndex == 0)
            {
                TxTextBox.Text = Hex_ASCII_Encoding.HEX2ASCII(TxTextBox.Text);
                RxTextBox.Text = Hex_ASCII_Encoding.HEX2ASCII(RxTextBox.Text);
            }
            else
            {
                TxTextBox.Text = Hex_ASCII_Encoding.ASCII2HEX(TxTextBox.Text);
                RxTextBox.Text = Hex_ASCII_Encoding.ASCII2HEX(RxTextBox.Text);
            }
        }

        #endregion Global
    }
}
