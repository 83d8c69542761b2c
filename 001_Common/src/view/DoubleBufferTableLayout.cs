using System.Windows.Forms;

namespace Common.view
{
    /// <summary>
    /// A table layout that paints through a back buffer, so its many rows do not flicker while
    /// they are filled or scrolled.
    /// </summary>
    public class DoubleBufferTableLayout : TableLayoutPanel
    {
        public DoubleBufferTableLayout()
        {
            DoubleBuffered = true;
        }
    }
}
