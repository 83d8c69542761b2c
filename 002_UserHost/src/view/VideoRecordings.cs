/*
 * Opens an 800 by 600 window that plays the camera's recordings as an RTSP stream over TCP, from
 * the given IP on port 8554 with the user and password in the address. Playback starts when the
 * window is shown and stops when it closes.
 */
using System;
using System.Windows.Forms;
using WebEye;

namespace UserHost.view
{
    /// <summary>
    /// Plays the camera's recordings through the player the live view uses.
    /// </summary>
    public class VideoRecordings : Form
    {
        private readonly StreamPlayerControl player = new StreamPlayerControl();

        public VideoRecordings(string ip, string user, string password)
        {
            Text = "Video Recordings";
            Width = 800;
            Height = 600;
            player.Dock = DockStyle.Fill;
            player.VideoUri = new Uri("rtsp://" + user + ":" + password + "@" + ip + ":8554/recordings");
            player.VideoOptions = "rtsp_transport=tcp";
            Controls.Add(player);
            Shown += (sender, e) => player.Play();
            FormClosed += (sender, e) => player.Stop();
        }
    }
}
