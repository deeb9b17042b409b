/*
 * Drives the main window FMain through its device jobs against an in-process meter simulator. Each
 * test opens the simulator and runs on the Gui helper's thread. It starts the form and connects at
 * an access level with that level's password. Then it clicks named controls and checks the log,
 * the controls and the simulator's Meter state. Modal dialogs are answered through Gui.OnDialog
 * callbacks, and each test ends by asserting that Gui.Errors stayed empty after the form was
 * disposed. The shared "Gui" collection keeps these tests from running alongside other window
 * tests.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraTab;
using LanvoBex;
using MeterSim;
using Xunit;

namespace Tests
{
    /// <summary>Сведения об устройстве и его настройки (J2–J9), мелкие сервисные действия (J42).</summary>
    [Collection("Gui")]
    public class DeviceJobsTests
    {
        /// <summary>
        /// Fetches a control of the form by its name through Gui.Get, so the assertions stay short.
        /// </summary>
        private static T C<T>(FMain form, string name)
        {
            return Gui.Get<T>(form, name);
        }

        [Fact]
        public void J2_ReadDeviceInfo_Developer()
        {
            using (var sim = Gui.Meter())
                Gui.Run(() =>
                {
                    using (var form = Gui.Start())
                    {
                        // The clock offset makes the simulator report 2030-01-02 03:04:05 whenever
                        // the test runs. Only the date part is compared, because seconds pass
                        // during the exchange.
                        sim.Meter.ManufFlags = 0x0B;
                        sim.Meter.ClockOffset = new DateTime(2030, 1, 2, 3, 4, 5) - DateTime.Now;
                        // Level 2 goes with password "03030303" throughout, level 1 with
                        // "02020202" and level 0 with "01010101". The form's log serves as the
                        // failure message.
                        Assert.True(Gui.Connect(form, sim.Port, 2, "03030303"), Gui.Log(form));
                        Gui.Click(form, "b_ReadDeviceInfo");
                        Assert.Contains("без ошибок", Gui.Log(form));
                        Assert.Equal(sim.Meter.Serial.ToString(), C<TextEdit>(form, "t_SN").Text);
                        Assert.Equal("32.12A-1  загр.BTLDR 2.04  рев.612  HW3", C<TextEdit>(form, "t_PO").Text);
                        Assert.Equal(new DateTime(2030, 1, 2), C<DateEdit>(form, "d_Date").DateTime);
                        Assert.Equal(1, C<ComboBoxEdit>(form, "VarIsp").SelectedIndex);
                    }
                    Assert.Empty(Gui.Errors);
                });
        }

        [Fact]
        public void J3_SetDateTime_FromEditedTime()
        {
            var t = new DateTime(2021, 5, 6, 7, 8, 9);
            using (var sim = Gui.Meter())
                Gui.Run(() =>
                {
                    using (var form = Gui.Start())
                    {
                        Assert.True(Gui.Connect(form, sim.Port, 1, "02020202"), Gui.Log(form));
                        // With ch_SysDT cleared, the job sends the edited date and time rather
                        // than the PC clock.
                        C<CheckEdit>(form, "ch_SysDT").Checked = false;
                        C<DateEdit>(form, "d_Date").DateTime = t.Date;
                        C<TimeEdit>(form, "d_Time").Time = t;
                        Gui.Click(form, "b_SetDateTime");
                        Assert.Contains("Дата и время установлены", Gui.Log(form));
                        // Clearing the field first proves that the following read really refills
                        // it from the device. The range of 0 to 5 seconds allows for the time that
                        // passes between the write and the read.
                        C<TimeEdit>(form, "d_Time").Time = DateTime.MinValue;
                        Gui.Click(form, "b_ReadDeviceInfo");
                        Assert.InRange((C<TimeEdit>(form, "d_Time").Time - t).TotalSeconds, 0, 5);
                    }
                    Assert.Empty(Gui.Errors);
                });
        }

        [Fact]
        public void J4_ReadAndWriteManufVariant()
        {
            using (var sim = Gui.Meter())
                Gui.Run(() =>
                {
                    using (var form = Gui.Start())
                    {
                        sim.Meter.ManufFlags = 0x4D;   // A, ИТ, 100 А, сплит
                        Assert.True(Gui.Connect(form, sim.Port, 2, "03030303"), Gui.Log(form));
                        Gui.Click(form, "b_ReadVarIsp");
                        Assert.Equal(1, C<ComboBoxEdit>(form, "VarIsp").SelectedIndex);
                        Assert.Equal(0, C<ComboBoxEdit>(form, "VarIsp_React").SelectedIndex);
                        Assert.True(C<CheckEdit>(form, "VarIsp_Trans").Checked);
                        Assert.True(C<CheckEdit>(form, "VarIsp_Split").Checked);
                        Assert.Equal(sim.Meter.ChecksumPO.ToString("X2"), C<TextEdit>(form, "CheckSumPO").Text);
                        // These three edits are expected to turn ManufFlags from 0x4D into 0x43.
                        // The split flag is left as it was read.
                        C<ComboBoxEdit>(form, "VarIsp").SelectedIndex = 0;
                        C<ComboBoxEdit>(form, "VarIsp_React").SelectedIndex = 1;
                        C<CheckEdit>(form, "VarIsp_Trans").Checked = false;
                        Gui.Click(form, "b_WriteVarIsp");
                        Assert.Equal(0x43, sim.Meter.ManufFlags);
                        sim.Meter.LoaderMode = true;   // счетчик в загрузчике отвергает запись
                        // The second write must fail, and the last line of the log must carry the
                        // device's refusal.
                        Gui.Click(form, "b_WriteVarIsp");
                        Assert.EndsWith("Запись варианта исполнения. Неизвестная команда", Gui.Log(form));
                    }
                    Assert.Empty(Gui.Errors);
                });
        }

        [Fact]
        public void J5_ReReadConfigAndRestart()
        {
            using (var sim = Gui.Meter())
                Gui.Run(() =>
                {
                    using (var form = Gui.Start())
                    {
                        Assert.True(Gui.Connect(form, sim.Port, 1, "02020202"), Gui.Log(form));
                        Gui.Click(form, "b_ReReadConfig");
                        Assert.Contains("Конфигурация перечитана", Gui.Log(form));
                        // The restart ends the device session and the form drops its connection,
                        // so both Session and Connected must be cleared.
                        Gui.Click(form, "b_Restar");
                        Assert.Null(sim.Meter.Session);
                        Assert.False(form.Connected);
                    }
                    Assert.Empty(Gui.Errors);
                });
        }

        [Fact]
        public void J6_ChangeNetAddress_DeviceAnswersOnNewAddress()
        {
            using (var sim = Gui.Meter())
                Gui.Run(() =>
                {
                    using (var form = Gui.Start())
                    {
                        Assert.True(Gui.Connect(form, sim.Port, 1, "02020202"), Gui.Log(form));
                        // The callback sees every dialog the job opens. Only F_InpAdr gets OK, and
                        // only once its OK button is enabled for the new address 7. Any other
                        // dialog is cancelled.
                        Gui.OnDialog = f =>
                        {
                            var d = f as F_InpAdr;
                            if (d != null) d.NetAdrNew.Value = 7;
                            return d != null && d.b_Ok.Enabled ? DialogResult.OK : DialogResult.Cancel;
                        };
                        Gui.Click(form, "m_ChangeNetAdr");
                        Assert.Contains("Сетевой адрес изменен", Gui.Log(form));
                        // After the change the form is disconnected. It can connect again only
                        // after the default address is set to 7, which shows the meter now answers
                        // on the new address.
                        Assert.False(form.Connected);
                        Assert.Equal(7, sim.Meter.Address);
                        C<SpinEdit>(form, "se_DefAdr").Value = 7;
                        Assert.True(Gui.Connect(form, sim.Port, 1, "02020202"), Gui.Log(form));
                    }
                    Assert.Empty(Gui.Errors);
                });
        }

        [Fact]
        public void J6_AddressNotMatchingDefAdr_StopsTheJob()
        {
            using (var sim = Gui.Meter())
                Gui.Run(() =>
                {
                    using (var form = Gui.Start())
                    {
                        // With the always-255 option the form's address doesn't match the meter's
                        // address. The job stops with a mismatch message, and the meter keeps
                        // address 1.
                        C<CheckEdit>(form, "ch_AlwaysFF").Checked = true;   // адрес 255 вместо адреса счетчика
                        Assert.True(Gui.Connect(form, sim.Port, 1, "02020202"), Gui.Log(form));
                        Gui.Click(form, "m_ChangeNetAdr");
                        Assert.Contains("не совпадает", Gui.Log(form));
                        Assert.Equal(1, sim.Meter.Address);
                    }
                    Assert.Empty(Gui.Errors);
                });
        }

        [Fact]
        public void J7_WriteUart2Parameters()
        {
            using (var sim = Gui.Meter())
                Gui.Run(() =>
                {
                    using (var form = Gui.Start())
                    {
                        Assert.True(Gui.Connect(form, sim.Port, 1, "02020202"), Gui.Log(form));
                        // These three combo indexes together must produce 0x65 in byte 2 of the
                        // simulator's EEPROM.
                        C<ComboBoxEdit>(form, "P2").SelectedIndex = 1;
                        C<ComboBoxEdit>(form, "F2").SelectedIndex = 2;
                        C<ComboBoxEdit>(form, "S2").SelectedIndex = 5;
                        Gui.Click(form, "b_WriteUART2");
                        Assert.Contains("Параметры канала №2 изменены", Gui.Log(form));
                        Assert.Equal(0x65, sim.Meter.Eeprom[2]);
                    }
                    Assert.Empty(Gui.Errors);
                });
        }

        [Fact]
        public void J8_TemporaryAddressBySerial_EnterWarnLeave()
        {
            using (var sim = Gui.Meter())
                Gui.Run(() =>
                {
                    using (var form = Gui.Start())
                    {
                        // No Gui.Connect call is made here: the job uses the IP tab and port set
                        // on the form and works by serial number at access level 1.
                        C<XtraTabControl>(form, "tc_Connect").SelectedTabPage = C<XtraTabPage>(form, "P_IP");
                        C<SpinEdit>(form, "s_IPPort").Value = sim.Port;
                        Gui.Level(form, 1);
                        Gui.OnDialog = f =>
                        {
                            // The dialog receives the meter's serial number. The meter then takes
                            // temporary address 253, and the form adopts it as its default
                            // address.
                            var d = f as F_DoubleAdres;
                            if (d != null) d.SN.Value = sim.Meter.Serial;
                            return d != null ? DialogResult.OK : DialogResult.Cancel;
                        };
                        Gui.Click(form, "m_DoubleAdress");
                        Assert.EndsWith("Операция с вторичной адресацией выполнена", Gui.Log(form));
                        Assert.Equal(253, sim.Meter.SecondaryAddress);
                        Assert.Equal(253, C<SpinEdit>(form, "se_DefAdr").Value);

                        // While the temporary address is in use, closing the window asks a
                        // question. Answering no must cancel the close.
                        Gui.Answer = false;
                        var closing = new FormClosingEventArgs(CloseReason.UserClosing, false);
                        Gui.Call(form, "FMain_FormClosing", form, closing);
                        Assert.True(closing.Cancel);

                        // Running the same menu again, confirmed with OK, releases the temporary
                        // address. The meter's secondary address returns to 0 and the default
                        // address returns to 1.
                        Gui.OnDialog = f => DialogResult.OK;
                        Gui.Click(form, "m_DoubleAdress");
                        Assert.Equal(0, sim.Meter.SecondaryAddress);
                        Assert.Equal(1, C<SpinEdit>(form, "se_DefAdr").Value);
                        Assert.EndsWith("Операция с вторичной адресацией выполнена", Gui.Log(form));
                    }
                    Assert.Empty(Gui.Errors);
                });
        }

        [Fact]
        public void J9_Bin2MbDialog_OverTcp()
        {
            using (var sim = Gui.Meter())
                Gui.Run(() =>
                {
                    using (var form = Gui.Start())
                    {
                        // The channel byte starts at 0x05. Choosing entry 2 in c_Chanel and
                        // starting must add bit 0x40, giving 0x45.
                        sim.Meter.Eeprom[3] = 0x05;
                        Assert.True(Gui.Connect(form, sim.Port, 1, "02020202"), Gui.Log(form));
                        Gui.OnDialog = f =>
                        {
                            if (!(f is F_Bin2MB))
                                return DialogResult.Cancel;
                            // The callback fills in the F_Bin2MB dialog and presses its start
                            // button, then returns whatever DialogResult the dialog set itself.
                            Gui.Get<ComboBox>(f, "c_Chanel").SelectedIndex = 2;
                            Gui.Click(f, "b_Start");
                            return f.DialogResult;
                        };
                        Gui.Click(form, "m_Bin2MB");
                        Assert.Equal(0x45, sim.Meter.Eeprom[3]);
                    }
                    Assert.Empty(Gui.Errors);
                });
        }

        [Fact]
        public void J9_Bin2ToModbusAndBack_OverSerialLine()
        {
            // Here the simulator sits at the far end of a SerialLine. Its Tty name is appended to
            // the COM list and selected.
            using (var line = new SerialLine(true))
                Gui.Run(() =>
                {
                    line.Sim.Meter.Eeprom[Meter.SerialChannel] = 0x05;   // UART2: Bin2, 8N1, 9600
                    using (var form = Gui.Start())
                    {
                        C<ComboBoxEdit>(form, "c_TypeDev").SelectedIndex = 1;   // переключение протокола канала — на странице ССЧ
                        var com = C<ComboBoxEdit>(form, "c_COM");
                        com.Properties.Items.Add(line.Tty);
                        com.SelectedIndex = com.Properties.Items.Count - 1;
                        // The COM connection is set up by hand through the COM tab, access index 1
                        // with password "02020202" and b_Connect, not through Gui.Connect.
                        C<ComboBoxEdit>(form, "c_Speed").SelectedIndex = 5;
                        C<XtraTabControl>(form, "tc_Connect").SelectedTabPage = C<XtraTabPage>(form, "P_COM");
                        C<ComboBoxEdit>(form, "TAcc").SelectedIndex = 1;
                        C<TextEdit>(form, "Pass").Text = "02020202";
                        Gui.Click(form, "b_Connect");
                        Assert.True(form.Connected, Gui.Log(form));
                        // The two buttons switch the current channel's protocol to Modbus and back
                        // again. The simulator's ModbusOn for Meter.SerialChannel confirms each
                        // switch.
                        Gui.Click(form, "b_Bin2_2_MB");
                        Assert.Contains("установлен в ModBus", Gui.Log(form));
                        Assert.True(line.Sim.Meter.ModbusOn(Meter.SerialChannel));

                        Gui.Click(form, "b_MB_2_Bin2");
                        Assert.EndsWith("Протокол в ТЕКУЩЕМ канале установлен в BIN2", Gui.Log(form));
                        Assert.False(line.Sim.Meter.ModbusOn(Meter.SerialChannel));
                    }
                    Assert.Empty(Gui.Errors);
                });
        }

        [Fact]
        public void J42_Utilities()
        {
            // No simulator is used: these menu items only need access level 1.
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                {
                    Gui.Level(form, 1);
                    var type = C<ComboBoxEdit>(form, "c_TypeDev");
                    // Hiding the combo first makes its visibility afterwards proof that
                    // m_DevTypeShow shows it. Selecting type index 1 must then show Page_DCC and
                    // hide Page_Memory.
                    type.Visible = false;
                    Gui.Click(form, "m_DevTypeShow");
                    Assert.True(type.Visible);
                    type.SelectedIndex = 1;
                    Assert.True(C<XtraTabPage>(form, "Page_DCC").PageVisible);
                    Assert.False(C<XtraTabPage>(form, "Page_Memory").PageVisible);

                    // The file in the working directory is removed before saving, so its existence
                    // proves the save wrote it. It is removed again afterwards so later runs start
                    // clean.
                    File.Delete("~temp_ds.xml");
                    Gui.Click(form, "m_SaveDS");
                    Assert.True(File.Exists("~temp_ds.xml"));
                    File.Delete("~temp_ds.xml");

                    // The test menu item reports its result as a message, and the last message
                    // must equal this fixed text.
                    Gui.Click(form, "testToolStripMenuItem");
                    Assert.Equal(": 01020304 F024940A FEB3B2FB", Gui.Messages[Gui.Messages.Count - 1]);

                    Gui.Click(form, "m_Log2Buf");
                    Assert.Equal("Копирование лога: Содержимое лога скопировано в буфер обмена", Gui.Messages[Gui.Messages.Count - 1]);
                    // The clipboard must hold the log with each "\n" turned into "\r\n", plus one
                    // final "\r\n".
                    Assert.Equal(Gui.Log(form).Replace("\n", "\r\n") + "\r\n", Clipboard.GetText());
                    Gui.Click(form, "m_ClearLog");
                    Assert.Equal("", Gui.Log(form));
                }
                Assert.Empty(Gui.Errors);
            });
        }

        [Fact]
        public void UpdatePOMenuOpensItsPage()
        {
            using (var sim = Gui.Meter())
                Gui.Run(() =>
                {
                    using (var form = Gui.Start())
                    {
                        Assert.True(Gui.Connect(form, sim.Port, 2, "03030303"), Gui.Log(form));
                        Gui.Click(form, "m_UpdatePO");   // страница просит отключиться: ответ «Да»
                        // The menu must select Page_UpdatePO and leave the form disconnected.
                        Assert.Same(C<XtraTabPage>(form, "Page_UpdatePO"), C<XtraTabControl>(form, "tc_Main").SelectedTabPage);
                        Assert.False(form.Connected);
                    }
                    Assert.Empty(Gui.Errors);
                });
        }
    }
}
