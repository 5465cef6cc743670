using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Signal bars: one bar a satellite in view, its height the signal (0 to 99), labelled with the
/// satellite's number; green when the satellite is used for the solution, gray when not.
/// </summary>
public class SignalTrackingControl : Panel
{
    private Brush satellite_brush_inUse = new SolidBrush(Color.Green);
    private Brush satellite_brush_offUse = new SolidBrush(Color.Gray);
    private Brush text_brush = new SolidBrush(Color.Black);
    private Font font = new Font("Microsoft Sans Serif", 7, FontStyle.Regular);
    private Satellite[] satellites = new Satellite[0];

    public SignalTrackingControl()
    {
        BackColor = Color.White;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        int n = 0;
        foreach (Satellite s in satellites) if (s.inView) n++;
        if (n == 0) return;

        int barW = Width / n;
        int textH = font.Height;
        int x = 0;
        foreach (Satellite s in satellites)
        {
            if (!s.inView) continue;
            int barH = (Height - textH) * s.signal / 99;
            e.Graphics.FillRectangle(s.usedForSolution ? satellite_brush_inUse : satellite_brush_offUse, x + 1, Height - textH - barH, barW - 2, barH);
            e.Graphics.DrawString(s.num.ToString(), font, text_brush, x, Height - textH);
            x += barW;
        }
    }

    public void update(Satellite[] satellites, int satsInView)
    {
        this.satellites = satellites;
        Refresh();
    }
}
