using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// Reference points view: lists Reader.RefPoints, the selected one marked with '>', and saves
/// them to and reads them from RefPoints.ini.
/// </summary>
public class RefPointControl : Panel
{
    private Label list = new Label();

    public RefPointControl(int w, int h)
    {
        this.BackColor = Color.White;
        this.Width = w;
        this.Height = h;

        list.Location = new Point(1, 1);
        list.Size = new Size(w - 2, h - 2);
        list.Font = new Font(FontFamily.GenericMonospace, 6, FontStyle.Regular);
        Controls.Add(list);
    }

    /// <summary>
    /// With a point, each line also shows the distance in km from it and the bearing.
    /// </summary>
    public void update(GeoLocation from)
    {
        string s = "";
        foreach (GeoLocation loc in Reader.RefPoints)
        {
            s += (loc.OnOff ? "> " : "  ") + loc.shortString();
            // distanceTo stores the bearing from 'from' on loc.
            if (from != null) s += String.Format(Reader.cF, "; {0:0.000} km {1:000}°", from.distanceTo(loc) / 1000, loc.getAngle());
            s += "\r\n";
        }
        list.Text = s;
    }

    public void writeRefPointsIni()
    {
        // The view is shown in the Reader's window, which writes the file.
        ((Reader)FindForm()).writeRefPoints();
    }

    public void readRefPointsIni()
    {
        using (StreamReader sr = new StreamReader(Reader.wptpath + "RefPoints.ini"))
        {
            string b;
            while ((b = sr.ReadLine()) != null)
            {
                if (b.Split(';').Length >= 3) Reader.RefPoints.Add(new GeoLocation(b, ';'));
            }
        }
    }
}
