/*
 * Drives the Configure tab, a FieldsTab over a SensorModel whose reader is a ReaderHarness
 * connected to a RegisterTable for a detector. It checks what editing, saving, reverting, import,
 * export, the clock field and the action buttons hand on. xUnit makes a new instance for each
 * test, so the table, model and form start fresh, and Dispose closes the reader and the form. The
 * model's Written event is kept in written, and table.requests holds the requests as text such as
 * "write 100 = 7". A test can therefore check both what the tab gave the model and what reached
 * the registers.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Common;
using Common.com485;
using Common.model;
using Common.view;
using Newtonsoft.Json.Linq;
using UserMeta;
using Xunit;

namespace UserHost.Tests
{
    /// <summary>
    /// The Configure tab built as the main form builds it, for a detector behind a register table.
    /// </summary>
    public class ConfigureTabTests : IDisposable
    {
        /// <summary>
        /// The constructor writes this into registers 107 and 108, so the clock field starts from a
        /// known time.
        /// </summary>
        private static readonly DateTime deviceTime = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);

        private readonly SensorModel model = new SensorModel();
        private readonly RegisterTable table = RegisterTable.detector("F100.02A", 1);
        private readonly ReaderHarness reader;
        private readonly FieldsTab tab;
        private readonly Form host = new Form();
        /// <summary>
        /// Stays null until the model raises Written. A test asserting Null saw no Written at all,
        /// while Empty means Written came with no values.
        /// </summary>
        private Hashtable written;

        public ConfigureTabTests()
        {
            uint seconds = (uint)(deviceTime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            // Seconds since 1970 go low word first: the low 16 bits in 107, the high 16 bits in
            // 108.
            table.registers[107] = (ushort)seconds;
            table.registers[108] = (ushort)(seconds >> 16);
            reader = new ReaderHarness(table, model);
            reader.connectToTable();
            model.Written += (sender, e) => written = new Hashtable(e.Value);

            Hashtable userFields = new Hashtable();
            // Only fields of the reader's field map whose MetaField has no userMetadata entry
            // become controls on the tab.
            foreach (int key in reader.getFieldMap().Keys)
            {
                MetaField field = (MetaField)UserFields.modbusMap[key];
                if (field[MetaField.modbusFields.userMetadata] == null)
                    userFields[key] = field;
            }
            tab = new FieldsTab(model) { Dock = DockStyle.Fill };
            tab.createModbusFields(userFields);
            tab.populateModbusFields(model.getModbusHash(), true);
            host.Controls.Add(tab);
            host.Show();
        }

        public void Dispose()
        {
            reader.close();
            host.Close();
            host.Dispose();
        }

        private Control control(int logicalId)
        {
            return (Control)Ui.field<Hashtable>(tab, "modbusFieldMap")[logicalId];
        }

        private Label label(int logicalId)
        {
            return (Label)Ui.field<Hashtable>(tab, "modbusLabelMap")[logicalId];
        }

        private void press(string button)
        {
            Ui.field<Button>(tab, button).PerformClick();
        }

        [Fact]
        public void saveHandsTheModelTheChangedValuesAndTheDetectorTakesThem()
        {
            control(100).Text = "7";
            control(104).Text = "55";
            Assert.True(label(100).Font.Bold);

            press("saveButton");

            // Exactly the two edited fields reach the model, 100 as an int and 104 as a ushort.
            // The save also puts a write to register 34 in the table's requests.
            Assert.Equal(2, written.Count);
            Assert.Equal(7, written[100]);
            Assert.Equal((ushort)55, written[104]);
            Assert.Contains("write 100 = 7", table.requests);
            Assert.Contains("write 104 = 55", table.requests);
            Assert.Contains("write 34 = 63185", table.requests);
            Assert.Equal((short)7, model.getModbusParameter(100));
        }

        [Fact]
        public void aValueOutsideItsBoundsIsNotKept()
        {
            int dialogs = 0;
            // Both 60 and 0 are out of bounds for field 100. Each raises one dialog, closed here,
            // and the first already turns the label red.
            Ui.withWindows(() => control(100).Text = "60", dialog => { dialogs++; dialog.Close(); });
            Assert.Equal(Color.Red, label(100).ForeColor);
            Ui.withWindows(() => control(100).Text = "0", dialog => { dialogs++; dialog.Close(); });
            Assert.Equal(2, dialogs);

            press("saveButton");

            // Save still raises Written, but with nothing in it, and no write to 100 reaches the
            // table.
            Assert.Empty(written);
            Assert.DoesNotContain(table.requests, r => r.StartsWith("write 100"));
        }

        [Fact]
        public void revertRestoresTheDeviceValue()
        {
            control(100).Text = "9";
            ((RadioButton)control(103).Controls[1]).Checked = true;
            Assert.True(label(103).Font.Bold);

            // Revert brings back the device's values: 5 for field 100, the first radio button for
            // 103, and plain labels. A save afterwards has nothing to write.
            press("revertButton");

            Assert.Equal("5", control(100).Text);
            Assert.False(label(100).Font.Bold);
            Assert.True(((RadioButton)control(103).Controls[0]).Checked);
            press("saveButton");
            Assert.Empty(written);
        }
    
        [Fact]
        public void importMarksTheFieldsThatDifferAndWritesNothing()
        {
            string file = Path.GetTempFileName();
            // Field 100 differs from the device's 5 and 103 differs too, 101 must leave its label
            // plain, and 9999 is no field of the tab, so the import has to pass over it.
            File.WriteAllText(file, "{\"100\":{\"value\":\"12\"},\"101\":{\"value\":\"0\"},\"103\":{\"value\":\"1\"},\"9999\":{\"value\":\"1\"}}");
            try
            {
                Ui.withWindows(() => press("importButton"), dialog =>
                {
                    Ui.find(dialog, c => c.GetType() == typeof(ComboBox) && !c.Text.Contains("*")).Text = file;
                    ((Button)Ui.find(dialog, c => c is Button && c.Text == "Open")).PerformClick();
                });
            }
            finally
            {
                File.Delete(file);
            }

            Assert.Equal("12", control(100).Text);
            Assert.True(label(100).Font.Bold);
            Assert.False(label(101).Font.Bold);
            Assert.True(label(103).Font.Bold);
            // Import only fills and marks the fields: Written is never raised, so written stays
            // null.
            Assert.Null(written);
        }

        [Fact]
        public void exportWritesTheFieldsToAJsonFile()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            DateTime before = DateTime.Now.AddSeconds(-1);

            press("exportButton");

            // The export is found as the only .json in My Documents written since one second
            // before the click. Any other .json written there in that window makes Single throw.
            string file = Directory.GetFiles(folder, "*.json").Single(f => File.GetLastWriteTime(f) >= before);
            JObject json = JObject.Parse(File.ReadAllText(file));
            File.Delete(file);
            Assert.Equal("5", (string)json["100"]["value"]);
            Assert.Equal("Model", (string)json["1287"]["name"]);
        }

        [Fact]
        public void theTimeFieldShowsTheDeviceClockAndWritesTheTimeSetByHand()
        {
            TimeSetter setter = (TimeSetter)control(107).Controls[0];
            Assert.Equal(deviceTime.ToLocalTime(), setter.getLastTime());
            // The field shows the device clock in local time, and its label shows the same time as
            // yyyy-MM-dd HH:mm:ss.
            Assert.Contains(deviceTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"), Ui.find(setter, c => c is Label).Text);

            DateTime picked = new DateTime(2025, 6, 7, 8, 9, 10, DateTimeKind.Local);
            ((DateTimePicker)Ui.find(setter, c => c is DateTimePicker)).Value = picked;
            ((CheckBox)Ui.find(setter, c => c is CheckBox)).Checked = true;
            Assert.True(label(107).Font.Bold);
            press("saveButton");

            uint seconds = (uint)(picked.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            Assert.Same(setter, written[107]);
            // The clock goes out in one write of two words, low first: the low 16 bits of the
            // seconds, then seconds >> 16.
            Assert.Contains("write 107 = " + (ushort)seconds + " " + (seconds >> 16), table.requests);
            tab.populateModbusFields(model.getModbusHash(), true);
            Assert.Equal(picked, setter.getLastTime());
        }

        [Fact]
        public void withClockSyncTheDeviceClockFollowsThisComputer()
        {
            TimeSetter setter = (TimeSetter)control(107).Controls[0];
            // This is a shared user setting; it is set back in finally so the other tests run
            // without clock sync.
            UserSettings.Default.IsSyncTime = true;
            try
            {
                tab.populateModbusFields(model.getModbusHash(), true);
            }
            finally
            {
                UserSettings.Default.IsSyncTime = false;
            }

            // With sync on, populating alone hands the model the time field and a -1 entry of
            // "norefresh" and disables the checkbox. It also writes this computer's clock to 107,
            // within 5 seconds, as the last request.
            Assert.Same(setter, written[107]);
            Assert.Equal("norefresh", written[-1]);
            Assert.False(Ui.find(setter, c => c is CheckBox).Enabled);
            string write = table.requests.Last(r => r.StartsWith("write 107"));
            string[] words = write.Split(' ');
            long clock = ushort.Parse(words[3]) | ((long)ushort.Parse(words[4]) << 16);
            Assert.InRange(clock, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 5, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 5);
            Assert.Equal(write, table.requests.Last());
        }

        [Fact]
        public void buttonsWriteTheirRegistersAfterTheirWarning()
        {
            // Button 109 asks first: No writes nothing, Yes writes 1 to register 112.
            Ui.withWindows(() => ((Button)control(109)).PerformClick(), dialog => ((Button)Ui.find(dialog, c => c.Text == "No")).PerformClick());
            Assert.DoesNotContain("write 112 = 1", table.requests);
            Ui.withWindows(() => ((Button)control(109)).PerformClick(), dialog => ((Button)Ui.find(dialog, c => c.Text == "Yes")).PerformClick());
            Assert.Contains("write 112 = 1", table.requests);

            // Button 110 opens a SetPointButtonForm; setting 25 there writes 25 to 113 and 80 to
            // 114.
            Ui.withWindows(() => ((Button)control(110)).PerformClick(), window =>
            {
                Assert.IsType<SetPointButtonForm>(window);
                ((NumericUpDown)Ui.find(window, c => c is NumericUpDown)).Value = 25;
                ((Button)Ui.find(window, c => c.Text == "Set")).PerformClick();
            });
            Assert.Equal((short)25, written[113]);
            Assert.Equal((short)80, written[114]);
            Assert.Contains("write 113 = 25", table.requests);
            Assert.Contains("write 114 = 80", table.requests);
        }
    }
}
