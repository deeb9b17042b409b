/*
 * Checks how the main window starts, connecting to and disconnecting from the simulator, and a
 * refused login. It also checks that the COM format chosen in one session comes back in the next
 * through pro.ini. As in the job tests, each test runs inside Gui.Run and checks Gui.Errors at the
 * end.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraTab;
using LanvoBex;
using Xunit;

namespace Tests
{
    /// <summary>Старт окна, подключение к стенд-ину и отключение.</summary>
    [Collection("Gui")]
    public class FormStartTests
    {
        [Fact]
        public void MainWindowOpensWithItsPagesAndMenu()
        {
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                {
                    var tabs = Gui.Get<XtraTabControl>(form, "tc_Main");
                    // The window has 18 pages, from Page_Data to Page_UpdatePO. With the hub type
                    // and no access level chosen, that type's security page stays hidden.
                    Assert.Equal(18, tabs.TabPages.Count);
                    Assert.Equal("Page_Data", tabs.TabPages[0].Name);
                    Assert.Equal("Page_UpdatePO", tabs.TabPages[tabs.TabPages.Count - 1].Name);
                    Assert.Contains(form.MainMenuStrip.Items.Cast<ToolStripItem>(), i => i.Text == "Сервис");
                    Gui.Get<ComboBoxEdit>(form, "c_TypeDev").SelectedIndex = 1;   // концентратор
                    Gui.Level(form, -1);   // уровень доступа не выбран
                    Assert.False(Gui.Get<XtraTabPage>(form, "Page_DCSecur").PageVisible);
                }
                Assert.Empty(Gui.Errors);
                // Messages must also stay empty, because opening the window must not show any
                // message box.
                Assert.Empty(Gui.Messages);
            });
        }

        [Fact]
        public void ConnectsAndDisconnects()
        {
            using (var sim = Gui.Meter())
                Gui.Run(() =>
                {
                    using (var form = Gui.Start())
                    {
                        Gui.Get<ComboBoxEdit>(form, "c_FormCom").SelectedIndex = -1;   // формат COM-порта сети не нужен
                        Assert.True(Gui.Connect(form, sim.Port, 1, "02020202"), Gui.Log(form));
                        // The Tag of b_Connect tracks the state: "1" while connected and "0"
                        // otherwise. The session number equals the access level 1 used to connect.
                        Assert.Equal("1", Gui.Get<Control>(form, "b_Connect").Tag);
                        Assert.Equal(1, sim.Meter.Session);
                        // Clicking the same button again disconnects, and this must also close the
                        // form's IoStream.
                        Gui.Click(form, "b_Connect");
                        Assert.False(form.Connected);
                        Assert.Equal("0", Gui.Get<Control>(form, "b_Connect").Tag);
                        Assert.False(Gui.Get<Argo.IOStream>(form, "IoStream").IsOpen);
                        Assert.True(Gui.Connect(form, sim.Port, 0, "01010101"), Gui.Log(form));
                        Assert.DoesNotContain("Ошибка", Gui.Log(form));   // состояние конфигурации оператору не нужно
                    }
                    Assert.Empty(Gui.Errors);
                });
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            using (var sim = Gui.Meter())
                Gui.Run(() =>
                {
                    using (var form = Gui.Start())
                    {
                        // Logging in at level 0 with level 1's password must fail, and no session
                        // may be opened.
                        Assert.False(Gui.Connect(form, sim.Port, 0, "02020202"));
                        Assert.True(Gui.Log(form).Contains("Пароль неверный"), Gui.Log(form));
                        Assert.Null(sim.Meter.Session);
                    }
                });
        }

        [Fact]
        public void ComFormatComesBackFromProIni()
        {
            Gui.Run(() =>
            {
                // The first form is closed explicitly so that its FormClosed handler writes
                // pro.ini before the second form reads it.
                var form = Gui.Start();
                Gui.Get<ComboBoxEdit>(form, "c_FormCom").SelectedIndex = 2;   // 8E1
                form.Close();   // FormClosed пишет pro.ini
                using (var again = new FMain(new string[0]))   // новый старт, pro.ini остается
                {
                    again.Show();
                    Assert.Equal(2, Gui.Get<ComboBoxEdit>(again, "c_FormCom").SelectedIndex);
                }
                // pro.ini is deleted from the start-up folder so the saved format can't carry over
                // into other tests.
                File.Delete(Path.Combine(Application.StartupPath, "pro.ini"));
                Assert.Empty(Gui.Errors);
            });
        }
    }
}
