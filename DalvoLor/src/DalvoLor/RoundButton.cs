/*
 * A button with rounded corners: whenever its size changes, its region is cut to a rectangle whose
 * corners are quarter circles of up to 16 px across.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

public class RoundButton : Button {
    protected override void OnSizeChanged(EventArgs e) {
        base.OnSizeChanged(e);
        int d = Math.Min(16, Math.Min(Width, Height));
        if (d <= 0) return;
        using var path = new GraphicsPath();
        path.AddArc(0, 0, d, d, 180, 90);
        path.AddArc(Width - d, 0, d, d, 270, 90);
        path.AddArc(Width - d, Height - d, d, d, 0, 90);
        path.AddArc(0, Height - d, d, d, 90, 90);
        path.CloseFigure();
        Region = new Region(path);
    }
}
