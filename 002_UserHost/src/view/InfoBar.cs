using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Common.model;

namespace UserHost.view
{
    /// <summary>
    /// The program's version and what the model knows of the connected detector: its model,
    /// version and letter, and whether it is in alarm.
    /// </summary>
    public class InfoBar : FlowLayoutPanel
    {
        private readonly SensorModel m_model;
        private readonly Label versionLabel = new Label();
        private readonly Label detectorLabel = new Label();
        private readonly Label alarmLabel = new Label();

        public InfoBar(SensorModel model)
        {
            m_model = model;
            FlowDirection = FlowDirection.TopDown;
            Width = 260;
            foreach (Label label in new Label[] { versionLabel, detectorLabel, alarmLabel })
            {
                label.AutoSize = true;
                Controls.Add(label);
            }
        }

        public void setVersion(string version)
        {
            versionLabel.Text = "Program version " + version;
        }

        /// <summary>
        /// Shows the detector as the model holds it now, once it holds the alarm register.
        /// </summary>
        public void updateInfoBar()
        {
            Hashtable metadata = m_model.modelMetadata;
            if (metadata == null || m_model.getAlarmLevels() == UInt16.MaxValue)
            {
                return;
            }
            detectorLabel.Text = "Detector " + metadata["MODEL_NUM"] + " version " + metadata["MODEL_VER"] + metadata["MODEL_VERLETTER"];
            bool alarm = m_model.isAlarm();
            alarmLabel.Text = alarm ? "In alarm" : "No alarm";
            alarmLabel.ForeColor = alarm ? Color.Red : Color.Green;
        }
    }
}
