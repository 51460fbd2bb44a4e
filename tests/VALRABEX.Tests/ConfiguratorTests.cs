/*
 * Tests the Configurator options dialog. Values typed into its controls are written by buttonSave,
 * read back through a freshly loaded SugarSettings, and shown again by a second dialog after a new
 * context. The reset and cancel buttons are checked to leave the stored values unchanged.
 */
using System;
using System.Windows.Forms;
using VALRABEX.AddIn.Sugar.Office.Config;
using VALRABEX.B.Sugar;
using Xunit;

namespace VALRABEX.Tests
{
    public class ConfiguratorTests
    {
        static SugarSettings Stored()
        {
            // A fresh SugarSettings is loaded each time, so the assertions see what was persisted
            // and not the dialog's own copy.
            SugarSettings ss = new SugarSettings();
            ss.Load();
            return ss;
        }

        [Fact]
        public void SaveStoresTheDialogAndTheNextStartReadsIt()
        {
            TestUtil.NewContext();
            Configurator f = new Configurator();
            f.Show();
            TestUtil.Field<TextBox>(f, "textBoxArchiveCategories").Text = "Archived";
            TestUtil.Field<TextBox>(f, "textBoxLanguage").Text = "de";
            TestUtil.Field<CheckBox>(f, "checkBoxSkipCounter").Checked = true;
            // The box says "disable", and it is stored the other way round: ticking it gives
            // enableVisualStyles false.
            TestUtil.Field<CheckBox>(f, "checkBoxDisableVisualStyles").Checked = true;
            TestUtil.Field<DateTimePicker>(f, "dateTimePickerStartDate").Value = new DateTime(2020, 5, 6);
            TestUtil.Field<ComboBox>(f, "comboBoxDbType").SelectedItem = SugarSettings.DBType.MSSQL;
            TestUtil.Click(f, "buttonSave");

            SugarSettings ss = Stored();
            Assert.Equal(DialogResult.OK, f.DialogResult);
            Assert.Equal("Archived", ss.assignArchivingCategories);
            Assert.Equal("de", ss.culture);
            Assert.True(ss.skipItemCount);
            Assert.False(ss.enableVisualStyles);
            // Only the date part of the stored start date is compared.
            Assert.Equal(new DateTime(2020, 5, 6), ss.synchActivitiesMinDate.Date);
            Assert.Equal(SugarSettings.DBType.MSSQL, ss.dbType);

            // the next start shows what was saved
            TestUtil.NewContext();
            Configurator g = new Configurator();
            g.Show();
            Assert.Equal("Archived", TestUtil.Field<TextBox>(g, "textBoxArchiveCategories").Text);
            Assert.True(TestUtil.Field<CheckBox>(g, "checkBoxDisableVisualStyles").Checked);
            g.Close();
        }

        [Fact]
        public void ResetOnlyResetsTheFormAndCancelStoresNothing()
        {
            TestUtil.NewContext();
            Configurator f = new Configurator();
            f.Show();
            TestUtil.Field<TextBox>(f, "textBoxArchiveCategories").Text = "Kept";
            TestUtil.Click(f, "buttonSave");

            TestUtil.NewContext();
            Configurator g = new Configurator();
            g.Show();
            // Revert fills the form with defaults: empty categories and the start date 2001-01-02.
            // The stored value is still "Kept" afterwards, so nothing is written by reverting.
            TestUtil.Click(g, "buttonRevertDefaults");
            Assert.Equal("", TestUtil.Field<TextBox>(g, "textBoxArchiveCategories").Text);
            Assert.Equal(new DateTime(2001, 1, 2), TestUtil.Field<DateTimePicker>(g, "dateTimePickerStartDate").Value);
            Assert.Equal("Kept", Stored().assignArchivingCategories);
            // Cancel after the revert sets DialogResult to Cancel and drops the reverted defaults;
            // the stored categories stay "Kept".
            TestUtil.Click(g, "buttonCancel");
            Assert.Equal(DialogResult.Cancel, g.DialogResult);
            Assert.Equal("Kept", Stored().assignArchivingCategories);
        }
    }
}
