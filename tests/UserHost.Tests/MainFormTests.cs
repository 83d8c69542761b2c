/*
 * Builds the real UserMainForm and checks its starting layout, how a connection is set up and
 * switched to remote support, how a background ping updates the video indicator, and what InfoBar
 * shows for a connected detector. Private members are reached by reflection, through Ui.field and
 * GetMethod. Each form is disposed by its using block.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Common;
using Common.com485;
using Common.model;
using Common.view;
using UserHost.view;
using Xunit;

namespace UserHost.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void theMainFormStartsWithItsResourcesTheConfigureTabAndTheProductName()
        {
            using (UserMainForm form = new UserMainForm())
            {
                // The title comes from the private-label details, not from a fixed string.
                Assert.Equal(PrivateLabelDetails.instance().getProductName(), form.Text);
                Assert.NotNull(form.Icon);
                TabControl tabs = (TabControl)Ui.find(form, c => c is TabControl);
                Assert.Equal(new[] { "Monitor", "Configure" }, tabs.TabPages.Cast<TabPage>().Select(p => p.Text));
                Assert.IsType<FieldsTab>(tabs.TabPages[1].Controls[0]);
                // Both buttons are searched for through all nested controls, and each must have
                // its background image loaded.
                Assert.All(form.Controls.Find("connectBtn", true).Concat(form.Controls.Find("exportButton", true)).Cast<Button>(),
                           b => Assert.NotNull(b.BackgroundImage));
            }
        }

        [Fact]
        public void connectingTakesTheAddressTheBoxShowsAndRemoteSupportMakesASession()
        {
            using (UserMainForm form = new UserMainForm())
            {
                // Runs initConnection directly, without pressing connect; it must leave address 1
                // and a plain ModbusReader.
                typeof(UserMainForm).GetMethod("initConnection", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(form, null);
                Assert.Equal((ushort)1, Ui.field<ushort>(form, "m_addr"));
                Assert.IsType<ModbusReader>(Ui.field<Reader>(form, "m_reader"));

                CheckBox remote = (CheckBox)form.Controls.Find("remoteControlCB", true)[0];
                Label password = (Label)form.Controls.Find("remotePasswordLabel", true)[0];
                // Checking the box replaces m_reader with a WebSocketModbusSlave and shows the
                // password, which must equal remotePwdValue and be exactly six digits.
                remote.Checked = true;
                Assert.IsType<WebSocketModbusSlave>(Ui.field<Reader>(form, "m_reader"));
                Assert.Equal(Ui.field<int>(form, "remotePwdValue").ToString(), password.Text);
                Assert.Matches("^[0-9]{6}$", password.Text);

                // Unchecking returns m_reader to a ModbusReader and empties the label.
                remote.Checked = false;
                Assert.IsType<ModbusReader>(Ui.field<Reader>(form, "m_reader"));
                Assert.Equal("", password.Text);
                // Closes the reader left in m_reader, so that it does not stay open after the
                // test.
                Ui.field<Reader>(form, "m_reader").close();
            }
        }

        [Fact]
        public void thePingOnItsWorkerThreadSetsTheVideoIndicatorOnTheWindowsThread()
        {
            using (UserMainForm form = new UserMainForm())
            {
                // Showing the form and pumping messages creates its handle, which any posting of
                // work to the form's thread needs.
                form.Show();
                Application.DoEvents();
                Panel video = (Panel)form.Controls.Find("tcpConnPanel", true)[0];
                // Blue is set first so that the later Red is a real change and raises
                // BackColorChanged.
                video.BackColor = Color.Blue;
                Thread windows = Thread.CurrentThread;
                bool changedElsewhere = false;
                // Records whether any color change runs on a thread other than this one.
                video.BackColorChanged += (sender, e) => changedElsewhere |= Thread.CurrentThread != windows;

                Thread ping = new Thread(() => typeof(UserMainForm).GetMethod("pingTcp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null));
                ping.Start();
                // This thread is blocked in Join until pingTcp ends, so a change posted to it can
                // only run in the DoEvents that follows; a synchronous cross-thread call would
                // wait on this blocked thread and never return.
                ping.Join();
                Application.DoEvents();

                Assert.False(changedElsewhere);
                Assert.Equal(Color.Red, video.BackColor);
            }
        }

        [Fact]
        public void theInfoBarShowsTheConnectedDetectorAndItsAlarm()
        {
            SensorModel model = new SensorModel();
            RegisterTable table = RegisterTable.detector("F100.02A", 1);
            ReaderHarness reader = new ReaderHarness(table, model);
            // InfoBar reads everything it shows from the model that init filled.
            reader.connectToTable();
            InfoBar bar = new InfoBar(model);
            bar.setVersion("1.2.3");

            bar.updateInfoBar();
            string[] shown = bar.Controls.Cast<Control>().Select(c => c.Text).ToArray();
            // F100.02A is split at the dot: the model is F100 and the version is MODEL_VER 02
            // followed by the letter A.
            Assert.Equal(new[] { "Program version 1.2.3", "Detector F100 version 02A", "No alarm" }, shown);

            // Register 1280 set to 1 is read into the model by isInSync, and the bar then reports
            // the alarm.
            table.registers[1280] = 1;
            Assert.True(reader.isInSync());
            bar.updateInfoBar();
            Assert.Equal("In alarm", bar.Controls[2].Text);

            // A reconnect makes a new reader, which clears the registers before it has read.
            new ReaderHarness(table, model);
            // The new reader has cleared the alarm in the model, yet updateInfoBar keeps the
            // detector and alarm text it last showed.
            Assert.False(model.isAlarm());
            bar.updateInfoBar();
            Assert.Equal("Detector F100 version 02A", bar.Controls[1].Text);
            Assert.Equal("In alarm", bar.Controls[2].Text);
        }
    }
}
