using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Argo.Devices.SmartOn;
using DevExpress.XtraEditors;
using LanvoBex;
using Xunit;

namespace Tests
{
    /// <summary>Правка конфигурации без устройства (J14–J17, J19): итог виден в скомпилированном образе.</summary>
    [Collection("Gui")]
    public class OfflineEditTests
    {
        static DataTable T(FMain f, string name) => Gui.Get<DataSet>(f, "Data").Tables[name];
        static SpinEdit Spin(FMain f, string name) => Gui.Get<SpinEdit>(f, name);
        static string Temp(string ext) => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ext);

        /// <summary>Образ, как его компилирует J11/J12, разобранный обратно.</summary>
        static Map Image(FMain f)
        {
            var m = new Map(false);
            Assert.Empty(m.DeCompilDetail((byte[])Gui.Call(f, "CompilMap", false)));
            return m;
        }

        static void SetMd(FMain f, params int[] md)
        {
            for (int i = 0; i < 8; i++) Spin(f, "md" + (i + 1)).Value = md[i];
        }

        static int[] Md(Map.Block_A a) => new int[] { a.md1, a.md2, a.md3, a.md4, a.md5, a.md6, a.md7, a.md8 };

        [Fact]
        public void TariffTemplateSavedAndLoaded()
        {
            string file = Temp(".xml");
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                {
                    Spin(form, "tarif_Count").Value = 2;
                    SetMd(form, 2, 1, 1, 1, 1, 1, 3, 2);
                    T(form, "Sesons").Rows.Add((byte)4, (byte)1);
                    T(form, "Holiday").Rows.Add((byte)5, (byte)9);
                    for (byte t = 1; t <= 3; t++)
                        T(form, "Tariffing").Rows.Add((byte)1, t, (byte)(6 + t), (byte)30, (byte)2);
                    Gui.Files.Enqueue(file);
                    Gui.Click(form, "b_Save_Template_Click");

                    SetMd(form, 1, 1, 1, 1, 1, 1, 1, 1);
                    T(form, "Sesons").Clear(); T(form, "Tariffing").Clear();
                    Spin(form, "tarif_Count").Value = 3;
                    Gui.Files.Enqueue(file);
                    Gui.Click(form, "b_Load_Template_Click");

                    var a = Image(form).Bl_A;
                    Assert.Equal(new[] { 2, 1, 1, 1, 1, 1, 3, 2 }, Md(a));
                    Assert.Equal(new byte[] { 2, 1, 3, 1, 1 }, new[] { a.Tarif_Count, a.Sesons_Count, a.Typeday_Count, a.Holiday_Count, a.Switch_Tarif_Max });
                    Assert.Equal("5.9", a.LHoliday[0].M + "." + a.LHoliday[0].D);
                    Assert.Equal("1:7:30:2,2:8:30:2,3:9:30:2", string.Join(",", a.LTariffing.Select(s => s.TypeDay + ":" + s.HH + ":" + s.MM + ":" + s.Tarif)));
                    Assert.True(Gui.Log(form).Contains("Чтение тарифного расписания из файла - OK"), Gui.Log(form));
                }
                Assert.Empty(Gui.Errors);
            });
            File.Delete(file);
        }

        [Fact]
        public void SummerAndWinterDatesEditedInDialog()
        {
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                {
                    Gui.Get<CheckEdit>(form, "cb_PLZ").Checked = true;
                    Spin(form, "Plv_m").Value = 3; Spin(form, "Plv_d").Value = 0xB0;   // последнее воскресенье марта
                    Spin(form, "Pzv_m").Value = 10; Spin(form, "Pzv_d").Value = 0xB0;
                    int shownMonth = 0;
                    Gui.OnDialog = dlg =>
                    {
                        shownMonth = Gui.Get<ComboBox>(dlg, "c_Month").SelectedIndex + 1;
                        Gui.Get<ComboBox>(dlg, "c_Month").SelectedIndex = 10;      // ноябрь
                        Gui.Get<RadioButton>(dlg, "r_Day").Checked = true;
                        Gui.Get<NumericUpDown>(dlg, "e_Day").Value = 5;
                        Gui.Get<Button>(dlg, "b_Ok").PerformClick();
                        return DialogResult.OK;
                    };
                    Gui.Call(form, "be_Leto_ButtonClick", Gui.Get<object>(form, "be_Zima"), null);
                    Assert.Equal(10, shownMonth);
                    Assert.Equal("Ноябрь, 5", Gui.Get<ButtonEdit>(form, "be_Zima").Text);

                    // Дата концентратора: диалог открывается с датой перехода на летнее время.
                    Gui.OnDialog = dlg => { shownMonth = Gui.Get<ComboBox>(dlg, "c_Month").SelectedIndex + 1; Gui.Get<Button>(dlg, "b_Ok").PerformClick(); return DialogResult.OK; };
                    Gui.Call(form, "be_Leto_ButtonClick", Gui.Get<object>(form, "dcbe_Leto"), null);
                    Assert.Equal(3, shownMonth);

                    var b0 = Image(form).Bl_0;
                    Assert.Equal(new byte[] { 3, 0xB0, 11, 5 }, new[] { b0.Plv_m, b0.Plv_d, b0.Pzv_m, b0.Pzv_d });
                }
                Assert.Empty(Gui.Errors);
            });
        }

        [Fact]
        public void IndicatorListSelectAllAndInvert()
        {
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                {
                    var cl = Gui.Get<CheckedListBoxControl>(form, "CL_Indicator");
                    Gui.Click(form, "b_SelAll_Click");
                    cl.Items[1].CheckState = CheckState.Unchecked;
                    Gui.Click(form, "b_Invert_Click");
                    Assert.Equal(1u << 1, Image(form).Bl_D.Indicator);
                }
            });
        }
    }
}
