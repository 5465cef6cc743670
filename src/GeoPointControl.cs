using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Geo points view: every reference point around the selected one (or around the loaded track) at
/// the geo scale, with grid, the loaded track and the current position. The track is read and
/// summed by a RouteTrackingControl that is not shown.
/// </summary>
public class GeoPointControl : Panel
{
    Reader tr = null;
    RouteTrackingControl track = null;
    GeoPattern gPattern = new GeoPattern("geo");
    GeoLocation trackCenter = null;

    Pen grid_pen = new Pen(Color.LightBlue, 1);
    Pen refPoint_pen = new Pen(Color.Black, 2);
    Pen selected_pen = new Pen(Color.Red, 3);
    Pen track_pen = new Pen(Color.Green, 2);
    Pen arrow_pen = new Pen(Color.Blue, 2);
    Brush text_brush = new SolidBrush(Color.Black);
    Font font = new Font("Microsoft Sans Serif", 8, FontStyle.Regular);
    int interval = 8;
    double KmProDw = 0.05;

    public GeoPointControl(Reader r)
    {
        tr = r;
        track = new RouteTrackingControl(r);
        this.BackColor = Color.White;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        Graphics g = e.Graphics;
        int w = Math.Min(Width, Height);
        int dw = w / interval;
        int radius = dw / 8 + 1;
        // Pixels per km: one grid cell is GeoScaleNumber * KmProDw km, as in the track view.
        double scale = (double)w / (interval * Reader.GeoScaleNumber * KmProDw);

        if (trackCenter != null) gPattern.setCenterLocation(g, Width / 2, Height / 2, trackCenter);
        else gPattern.setCenterLocation(g, Width / 2, Height / 2, Reader.refPointLocation);
        gPattern.DrawGrid(g, Width, Height, interval, grid_pen);
        gPattern.DrawGridText(g, Width, Height, Reader.GeoScaleNumber, KmProDw, dw, font, text_brush, grid_pen);

        foreach (GeoLocation loc in Reader.RefPoints)
        {
            if (loc.OnOff) gPattern.DrawRefPoint(loc, 2 * radius, scale, selected_pen, text_brush, font);
            else gPattern.DrawRefPoint(loc, radius, scale, refPoint_pen, text_brush, font);
        }
        GeoLocation oldLoc = null;
        foreach (GeoLocation pt in track.points)
        {
            if (oldLoc != null) gPattern.DrawTrackLine(oldLoc, pt, scale, track_pen);
            oldLoc = pt;
        }
        if (Reader.lastLocation != null) gPattern.DrawArrow(Reader.lastLocation, scale, 3 * radius, arrow_pen, w);
    }

    public void update()
    {
        Refresh();
    }

    public void reset()
    {
        track.DeleteTrackPoints();
        trackCenter = null;
        Refresh();
    }

    public void readTrackTrk()
    {
        track.DeleteTrackPoints();
        track.readTrackTrk();
    }

    public void centerGeoTrack()
    {
        trackCenter = gPattern.centerTrackInPattern(track.points);
        if (trackCenter != null) tr.setGeoScaleNumber(GeoPattern.newScaleValue(interval, Math.Min(Width, Height), trackCenter, KmProDw));
    }

    public double sumTrack()
    {
        return track.sumTrack();
    }
}
