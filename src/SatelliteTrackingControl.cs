using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Sky plot: the horizon and the 30° and 60° elevation rings, north at the top; each satellite in
/// view at its azimuth and elevation (90° at the centre), red when it is used for the solution,
/// yellow when not.
/// </summary>
public class SatelliteTrackingControl : Panel
{
    private Pen environment_pen = new Pen(Color.LightBlue, 2);
    private Brush environment_brush = new SolidBrush(Color.LightBlue);
    private Brush satellite_brush_inUse = new SolidBrush(Color.Red);
    private Brush satellite_brush_offUse = new SolidBrush(Color.Yellow);
    private Font font = new Font("Microsoft Sans Serif", 8, FontStyle.Bold);
    private Satellite[] satellites = new Satellite[0];

    public SatelliteTrackingControl()
    {
        BackColor = Color.DarkBlue;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        Graphics graphics = e.Graphics;
        int center_x = Width / 2;
        int center_y = Height / 2;
        // character size
        int h = Width / 20;
        // horizon radius
        int rr = Math.Min(Width, Height) / 2 - h;
        int d = h / 2 + 2;

        for (int el = 0; el < 90; el += 30)
        {
            int r = rr * (90 - el) / 90;
            graphics.DrawEllipse(environment_pen, center_x - r, center_y - r, 2 * r, 2 * r);
        }
        graphics.DrawString("N", font, environment_brush, center_x - h / 2, center_y - rr - h);

        foreach (Satellite s in satellites)
        {
            if (!s.inView) continue;
            int r = rr * (90 - s.elevation) / 90;
            // Azimuth counts clockwise from north; minus 90 puts 0° at the top, as on the course
            // dial.
            int x = (int)(r * Math.Cos((s.azimuth - 90) * Math.PI / 180)) + center_x;
            int y = (int)(r * Math.Sin((s.azimuth - 90) * Math.PI / 180)) + center_y;
            graphics.FillEllipse(s.usedForSolution ? satellite_brush_inUse : satellite_brush_offUse, x - d, y - d, 2 * d, 2 * d);
            graphics.DrawString(s.num.ToString(), font, environment_brush, x + d, y - d);
        }
    }

    public void update(Satellite[] satellites, int satsInView)
    {
        this.satellites = satellites;
        Refresh();
    }
}
