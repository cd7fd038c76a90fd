// Stand-in for the Flash Player ActiveX control, which needs COM and Flash, neither of which is here.
// It plays nothing: it shows which movie it holds by painting that file's name.
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace AxShockwaveFlashObjects
{
    public class AxShockwaveFlash : Control, ISupportInitialize
    {
        public AxHost.State OcxState { get; set; }

        /// <summary>
        /// Shows the file name of url when it names an existing file, and nothing otherwise.
        /// </summary>
        public void LoadMovie(int layer, string url)
        {
            Text = url != null && File.Exists(url) ? Path.GetFileName(url) : "";
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor);
        }

        public void BeginInit() { }

        public void EndInit() { }
    }
}
