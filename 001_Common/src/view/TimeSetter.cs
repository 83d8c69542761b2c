using System;
using System.Windows.Forms;
using Common.com485;

namespace Common.view
{
    /// <summary>
    /// Shows a detector's clock and lets it be set by hand. The clock travels as four bytes, low
    /// byte first: the seconds since 1970-01-01 UTC.
    /// </summary>
    public class TimeSetter : FlowLayoutPanel, ByteArrayRetreive
    {
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly Label currentTime = new Label();
        private readonly CheckBox setByHand = new CheckBox();
        private readonly DateTimePicker picker = new DateTimePicker();
        private DateTime lastTime;
        private bool active = true;

        /// <summary>
        /// Raised, with this setter as sender, when the set-by-hand box is checked or cleared.
        /// </summary>
        public event EventHandler CheckedChanged;

        public TimeSetter()
        {
            AutoSize = true;
            WrapContents = false;
            currentTime.AutoSize = true;
            currentTime.Anchor = AnchorStyles.Left;
            setByHand.Text = "Set to";
            setByHand.AutoSize = true;
            picker.Format = DateTimePickerFormat.Custom;
            picker.CustomFormat = "yyyy-MM-dd HH:mm:ss";
            picker.Width = 160;
            picker.Enabled = false;
            setByHand.CheckedChanged += (sender, e) =>
            {
                picker.Enabled = active && setByHand.Checked;
                if (CheckedChanged != null)
                    CheckedChanged(this, e);
            };
            Controls.Add(currentTime);
            Controls.Add(setByHand);
            Controls.Add(picker);
        }

        /// <summary>
        /// The text for the device's clock bytes; the time is kept for getLastTime.
        /// </summary>
        public string getDisplay(byte[] bytes)
        {
            lastTime = epoch.AddSeconds(BitConverter.ToUInt32(bytes, 0)).ToLocalTime();
            return lastTime.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// The local time last passed through getDisplay.
        /// </summary>
        public DateTime getLastTime()
        {
            return lastTime;
        }

        public void setCurrentTime(string text)
        {
            currentTime.Text = text;
        }

        /// <summary>
        /// Allows or forbids setting the time by hand.
        /// </summary>
        public void setActive(bool isActive)
        {
            active = isActive;
            setByHand.Enabled = isActive;
            picker.Enabled = isActive && setByHand.Checked;
        }

        public bool isChecked()
        {
            return setByHand.Checked;
        }

        /// <summary>
        /// The picked time while it is set by hand, otherwise this computer's time.
        /// </summary>
        public byte[] getByteArray()
        {
            DateTime time = active && setByHand.Checked ? picker.Value : DateTime.Now;
            return BitConverter.GetBytes((UInt32)(time.ToUniversalTime() - epoch).TotalSeconds);
        }
    }
}
