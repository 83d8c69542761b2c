// Stand-in for the WebEye stream player, a video renderer that no package registry here serves.
// It decodes nothing: while "playing" it shows the address of the stream it would play, without
// the password, so the program's live view and recordings window can run.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WebEye
{
    public class StreamPlayerControl : UserControl
    {
        private readonly Label m_label = new Label();

        public StreamPlayerControl()
        {
            m_label.Dock = DockStyle.Fill;
            m_label.TextAlign = ContentAlignment.MiddleCenter;
            m_label.BackColor = Color.Black;
            m_label.ForeColor = Color.White;
            Controls.Add(m_label);
        }

        public TimeSpan ConnectionTimeout { get; set; }
        public TimeSpan FrameTimeout { get; set; }
        public string VideoOptions { get; set; }
        public Uri VideoUri { get; set; }
        public bool IsPlaying { get; private set; }

        public void Play()
        {
            if (VideoUri == null)
            {
                throw new InvalidOperationException("No stream address to play");
            }
            UriBuilder shown = new UriBuilder(VideoUri) { Password = "" };
            m_label.Text = "Playing " + shown.Uri + (string.IsNullOrEmpty(VideoOptions) ? "" : " (" + VideoOptions + ")");
            IsPlaying = true;
        }

        public void Stop()
        {
            m_label.Text = "";
            IsPlaying = false;
        }
    }
}
