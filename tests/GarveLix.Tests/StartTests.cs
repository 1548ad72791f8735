/*
 * Checks that the window shows the values from a settings file at start and keeps edits through a
 * save and a new start. The first test feeds non-default values and reads them back from controls,
 * Modbus.gNode, the fields for the chosen mode, register tooltips and the close-to-tray step. The
 * second saves through ParSaveButton_Click, loads the JSON into a new form, and checks that
 * toggling auto-hide saves at once.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using WindowsApplication1;
using Xunit;

namespace GarveLix.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheSettingsFileAndClosingHidesToTheTray()
        {
            SYSCFG settings = Ui.Settings(Ui.TempDir());
            settings.textEditShutTimeLen = "33";
            settings.textBoxRS485DevID = "7";
            settings.comboBoxPcSoftCtrlMode = "1";
            settings.checkEditPCShutDown = "True";
            // EVEN is expected at index 2 of the parity list.
            settings.comboBoxComCheckBit = "EVEN";
            settings.textBoxADS_VarPre = "LINE1";
            MainForm form = Ui.NewForm(settings);

            Assert.Equal("33", Ui.Get<TextBox>(form, "textEditShutTimeLen").Text);
            Assert.Equal("LINE1", Ui.Get<TextBox>(form, "textBoxADS_VarPre").Text);
            // The device id from the settings becomes the Modbus node at start, with no connect.
            Assert.Equal(7, Modbus.gNode);
            Assert.True(Ui.Get<CheckBox>(form, "checkEditPCShutDown").Checked);
            Assert.Equal(1, Ui.Get<ComboBox>(form, "comboBoxPcSoftCtrlMode").SelectedIndex);
            Assert.Equal(2, Ui.Get<ComboBox>(form, "comboBoxComCheckBit").SelectedIndex);
            // Mode 1 shows the SOC threshold, not the delay.
            Ui.Get<TabControl>(form, "tabControl1").SelectedIndex = 2;
            Assert.True(Ui.Get<TextBox>(form, "textEditShutSoc").Visible);
            Assert.False(Ui.Get<TextBox>(form, "textEditShutTimeLen").Visible);
            // Index 0 belongs to label40003 and index 11 to label40015; each text starts with the
            // register address.
            ToolTip[] toolTips = Ui.Get<ToolTip[]>(form, "ToolTips");
            Assert.StartsWith("Address：40003", toolTips[0].GetToolTip(Ui.Get<Label>(form, "label40003")));
            Assert.StartsWith("Address：40015", toolTips[11].GetToolTip(Ui.Get<Label>(form, "label40015")));

            // Close hides the form and logs Minimized; View_Click shows it again.
            form.Close();
            Assert.False(form.Visible);
            Assert.Contains(Ui.Messages(form), m => m.EndsWith("Minimized"));
            Ui.Call(form, "View_Click", null, EventArgs.Empty);
            Assert.True(form.Visible);
            form.Dispose();
        }

        [Fact]
        public void SaveWritesTheSettingsThatTheNextStartShows()
        {
            SYSCFG settings = Ui.Settings(Ui.TempDir());
            MainForm form = Ui.NewForm(settings);
            Ui.Get<TextBox>(form, "textEditShutSoc").Text = "55";
            // The suffix makes the path differ from the original, so the reload shows it was
            // saved.
            Ui.Get<TextBox>(form, "textBoxJsoninfo_Path").Text = settings.textBoxJsoninfo_Path + "2";
            Ui.Get<ComboBox>(form, "comboBoxPcSoftCtrlMode").SelectedIndex = 0;
            Ui.Get<CheckBox>(form, "checkBoxADS_Enable").Checked = true;
            Ui.Call(form, "ParSaveButton_Click", null, EventArgs.Empty);
            form.Dispose();

            // The saved file is loaded into a second form, as at the next start.
            SYSCFG saved = JsonConfigManager.LoadFromFile<SYSCFG>(settings.SysCfgJsonPath);
            form = Ui.NewForm(saved);
            Assert.Equal("55", Ui.Get<TextBox>(form, "textEditShutSoc").Text);
            Assert.Equal(settings.textBoxJsoninfo_Path + "2", Ui.Get<TextBox>(form, "textBoxJsoninfo_Path").Text);
            Assert.Equal(0, Ui.Get<ComboBox>(form, "comboBoxPcSoftCtrlMode").SelectedIndex);
            Assert.True(Ui.Get<CheckBox>(form, "checkBoxADS_Enable").Checked);

            // Toggling auto-hide saves at once, without the save button.
            Ui.Call(Ui.Get<CheckBox>(form, "checkEditAutoHide"), "OnClick", EventArgs.Empty);
            Assert.Equal("True", JsonConfigManager.LoadFromFile<SYSCFG>(settings.SysCfgJsonPath).checkEditAutoHide);
            form.Dispose();
        }
    }
}
