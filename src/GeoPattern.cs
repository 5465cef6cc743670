/*
 * Draws geographic points, track lines, course arrows and a grid onto a Graphics canvas by
 * projecting each GeoLocation around a center location. Latitude and longitude differences become
 * km through piR180, with longitude scaled by the cosine of the center latitude, then they are
 * multiplied by a pixels-per-km scale and offset from the pixel center cx, cy. setCenterLocation
 * must run before the point and line drawing methods, which use canvas, cx, cy and loc.
 * centerTrackInPattern stores the track's bounding box in static fields that the static scale
 * methods read, and those methods also need piR180, which only the constructor sets.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;

public class GeoPattern
{   private Graphics canvas; // canvas for the patterns.
    private int cx, cy;     // middle of the pattern.
    public static double LatScaleValue = 0;
    public static double LonScaleValue = 0;
    private string gpName = null;
    public GeoLocation loc = null; // purpose center location
    private Font font = new Font("Microsoft Sans Serif", 8, FontStyle.Regular);
    /// <summary>
    /// Static and zero until the first GeoPattern is constructed; piR180 then holds about 111.32 km
    /// per degree.
    /// </summary>
    private static double rEarth = 0.0, piR180 = 0.0;
    // bounding box of the last centered track
    private static double LonMin = 0.0, LonMax = 0.0, LatMin = 0.0, LatMax = 0.0;
    
	public GeoPattern (String name)
	{   this.gpName = name;
        rEarth = 6378.137;              // Equatorial radius in km
        piR180 = Math.PI * rEarth / 180;  // km pro degree.
	}

   public void setCenterLocation(Graphics cvs, float x0, float y0, GeoLocation cL)
   {    // set the context and the center of the screen
        canvas = cvs;
        cx = (int)x0; cy = (int)y0;
        this.loc = cL;     // purpose center location
   }
	
	public static double getLonOnDwCx( double Lon, int scaleIni, double factor )
	{    // Berechne Muster-Longitude, die auf Bildschirm x-Dw/2 zum x-Achse senkrecht steht
		// Adds 1/(scaleIni*factor) degrees to Lon; scaleIni 10 and factor 2 give Lon + 0.05.
		double LonOnX = Lon + 1/(scaleIni*factor);
		return LonOnX;
	}
	
	/// <summary>
	/// Returns the x Pixel to a longitude refL
	/// </summary>
	/// <param name="refL">Geo Leocation</param>
	/// <param name="scalePix">Pixel per degree</param> 
	/// <returns></returns>
	public int pixelLongitude(GeoLocation refL, double scalePix)
	{    
		// scalePix multiplies km, so here it acts as pixels per km. At center latitude 60, a point
		// 0.01 degrees east lies about 0.557 km right, which is 55 pixels at scalePix 100.
		return (int)(cx + (refL.getLongitude()-loc.getLongitude())* Math.Cos((double)loc.getLatitude()*Math.PI/180)*piR180 *scalePix);
	}

	/// <summary>
	/// Returns the y Pixel to a latitude refL
	/// </summary>
	public int pixelLatitude(GeoLocation refL, double scalePix)
	{
		// Subtracts because screen y grows downward, so north is drawn up.
		return (int)(cy - (refL.getLatitude()-loc.getLatitude())*piR180*scalePix);
	}

	public void DrawRefPoint(GeoLocation refL, int radius, double scalePix, Pen pen, Brush brush, Font font)
	{   int px = pixelLongitude(refL, scalePix);
		int py = pixelLatitude(refL, scalePix);
		canvas.DrawEllipse(pen, px - radius, py - radius, 2*radius, 2*radius);
		// The label is placed five radii above the point.
		canvas.DrawString(refL.getProvider(), font, brush, (float)(px - radius), (float)(py - 5*radius));
	}

	public void DrawTrackPoint(GeoLocation refL, int radius, double scalePix, Pen pen)
	{   canvas.DrawEllipse(pen, pixelLongitude(refL, scalePix) - radius, pixelLatitude(refL, scalePix) - radius, 2*radius, 2*radius);
	}

	public void DrawTrackLine(GeoLocation t0, GeoLocation t, double scalePix, Pen pen)
	{   int x0 = pixelLongitude(t0, scalePix);
		int y0 = pixelLatitude(t0, scalePix);
		int x1 = pixelLongitude(t, scalePix);
		int y1 = pixelLatitude(t, scalePix);
		canvas.DrawLine(pen, x0, y0, x1, y1);
	}

	/// <summary>
	/// Draws the course arrow at the location, returns true if it lies inside the screen
	/// </summary>
	public bool DrawArrow(GeoLocation refL, double scalePix, int r, Pen pen, int w)
	{   int course = 0;
		if (refL != null) course = (int)refL.getAngle();
		int px = pixelLongitude(refL, scalePix);
		int py = pixelLatitude(refL, scalePix);
		double rad = Math.PI/180;
		// Course 0 puts the tip straight up: the angle -90 gives cos 0 and sin -1, so the tip is r
		// pixels above. The two back corners sit 120 and 240 degrees further round.
		int tipX = (int)(r*Math.Cos((course - 90)*rad)) + px;
		int tipY = (int)(r*Math.Sin((course - 90)*rad)) + py;
		int rightX = (int)(r*Math.Cos((course - 90 + 120)*rad)) + px;
		int rightY = (int)(r*Math.Sin((course - 90 + 120)*rad)) + py;
		int leftX = (int)(r*Math.Cos((course - 90 + 240)*rad)) + px;
		int leftY = (int)(r*Math.Sin((course - 90 + 240)*rad)) + py;
		canvas.DrawLine(pen, px, py, tipX, tipY);
		canvas.DrawLine(pen, px, py, rightX, rightY);
		canvas.DrawLine(pen, px, py, leftX, leftY);
		canvas.DrawLine(pen, tipX, tipY, rightX, rightY);
		canvas.DrawLine(pen, tipX, tipY, leftX, leftY);
		// Both axes are tested against w, so the screen is taken as square and the edges count as
		// outside.
		return px > 0 && px < w && py > 0 && py < w;
	}

	/// <summary>
	/// Same triangle as the instance DrawArrow, but at given pixel coordinates without projection.
	/// </summary>
	public static void DrawArrow(Graphics graphics, Pen pen, int course, int center_x, int center_y, int r)
	{   int tipX = (int)(r*Math.Cos((course - 90)*Math.PI/180)) + center_x;
		int tipY = (int)(r*Math.Sin((course - 90)*Math.PI/180)) + center_y;
		int rightX = (int)(r*Math.Cos((course - 90 + 120)*Math.PI/180)) + center_x;
		int rightY = (int)(r*Math.Sin((course - 90 + 120)*Math.PI/180)) + center_y;
		int leftX = (int)(r*Math.Cos((course - 90 + 240)*Math.PI/180) + center_x);
		int leftY = (int)(r*Math.Sin((course - 90 + 240)*Math.PI/180)) + center_y;
		graphics.DrawLine(pen, center_x, center_y, tipX, tipY);
		graphics.DrawLine(pen, center_x, center_y, rightX, rightY);
		graphics.DrawLine(pen, center_x, center_y, leftX, leftY);
		graphics.DrawLine(pen, tipX, tipY, rightX, rightY);
		graphics.DrawLine(pen, tipX, tipY, leftX, leftY);
	}

	public void DrawGrid(Graphics canvas, int rWidth, int rHeight, int interval, Pen pen)
	{   cx = rWidth/2;
		cy = rHeight/2;
		int size = Math.Min(rWidth, rHeight);
		int step = size/interval;
		int half = interval/2;
		for (int px = cx - half*step; px < rWidth; px += step)
			canvas.DrawLine(pen, px, 0, px, rHeight);
		for (int py = cy - half*step; py < rHeight; py += step)
			canvas.DrawLine(pen, 0, py, rWidth, py);
	}

	public void DrawGridText(Graphics canvas, int rWidth, int rHeight, int scaleIni, double KmProDw, int dw, Font font, Brush brush, Pen pen)
	{   try
		{   double gridKm = scaleIni*KmProDw;
			canvas.DrawString(String.Format(Reader.cF, "Scale {0:0}, Grid={1:0.000} km", scaleIni, gridKm),
				font, brush, (float)(cx - rWidth/2), (float)(cy + rHeight/2 - 3*dw/4));
			canvas.DrawString(String.Format(Reader.cF, "{0:0.000}°", loc.getLatitude()),
				font, brush, (float)(cx - rWidth/2), (float)cy);
			canvas.DrawString(String.Format(Reader.cF, "{0:0.000}°", loc.getLongitude()),
				font, brush, (float)(cx - dw/2), (float)(cy - rHeight/2));
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Computes the center of the bounding box of a track
	/// </summary>
	public GeoLocation centerTrackInPattern(ArrayList points)
	{   if (points.Count < 1) return null;
		// Start bounds lie beyond valid degrees, so the first point sets all four.
		LonMin = 361;
		LonMax = -LonMin;
		LatMin = 91;
		LatMax = -LatMin;
		GeoLocation last = null;
		foreach (GeoLocation p in points)
		{   double lon = p.getLongitude();
			double lat = p.getLatitude();
			last = p;
			if (lon > LonMax) LonMax = lon;
			if (lon < LonMin) LonMin = lon;
			if (lat > LatMax) LatMax = lat;
			if (lat < LatMin) LatMin = lat;
		}
		GeoLocation center = new GeoLocation("Center");
		center.setLongitude((LonMax + LonMin)/2);
		center.setLatitude((LatMax + LatMin)/2);
		// The center carries the time of the last point in the list.
		center.setTime(last.getTime());
		// Spans are in degrees and feed newScaleValue and its helpers.
		LonScaleValue = LonMax - LonMin;
		LatScaleValue = LatMax - LatMin;
		return center;
	}

	public static int newInterativScale(int interval, int w, GeoLocation cLoc, double KmProDw)
	{   double scale = 0;
		GeoLocation corner = new GeoLocation("ScaleTest");
		corner.setLatitude(LatMax);
		corner.setLongitude(LonMax);
		float py = 0, px = 0;
		// Tries scales 1, 2, 3 and so on until the box's north-east corner, projected from cLoc,
		// lies within w pixels on both axes, since a larger scale means fewer pixels per km. It
		// returns one more than the first fitting scale.
		do
		{   scale++;
			double scalePix = w/(interval*scale*KmProDw);
			py = (float)(w/2 + (corner.getLatitude() - cLoc.getLatitude())*piR180*scalePix);
			px = (float)(w/2 + (corner.getLongitude() - cLoc.getLongitude())*Math.Cos(cLoc.getLatitude()*Math.PI/180)*piR180*scalePix);
		} while (py > w || px > w);
		return (int)(scale + 1);
	}

	public static int newLatScaleValue(int interval, int w, GeoLocation cLoc, double KmProDw)
	{   double scale = LatScaleValue/w*(w/(interval*KmProDw))*piR180;
		return (int)(scale + 1);
	}

	public static int newLonScaleValue(int interval, int w, GeoLocation cLoc, double KmProDw)
	{   double scale = LonScaleValue*Math.Cos(cLoc.getLatitude()*Math.PI/180)/w*(w/(interval*KmProDw))*piR180;
		return (int)(scale + 1);
	}

	public static int newScaleValue(int interval, int w, GeoLocation cLoc, double KmProDw)
	{   int scale;
		// Compares raw degree spans, without the cosine, to pick the axis.
		if (LonScaleValue > LatScaleValue)
			scale = newLonScaleValue(interval, w, cLoc, KmProDw);
		else
			scale = newLatScaleValue(interval, w, cLoc, KmProDw);
		int step = 5;
		// Scales above 5 round to the nearest multiple of 5: 12 becomes 10 and 13 becomes 15.
		if (scale > step)
		{   int rest = scale % step;
			scale = scale - rest + (int)(Math.Round((double)rest/(double)step)*step);
		}
		return scale;
	}

	public double getPatternDistanceFromLonDiffInKM(double LonDiff, double Lat)
	{   double r = 6378.137;
		// Converts a longitude difference to km at the given latitude: 1 degree at latitude 60 is
		// about 55.66 km.
		return LonDiff*Math.Cos(Lat*Math.PI/180)*Math.PI*r/180;
	}

	public double getLatPatternInKm(double scaleIni, double factor, double Lat)
	{   double r = 6378.137;
		// Km per degree of longitude at Lat, divided by scaleIni*factor.
		return Math.Cos(Lat*Math.PI/180)*Math.PI*r/180/(scaleIni*factor);
	}

	public double getLonPatternInKm(double scaleIni, double factor, double Lat)
	{   double r = 6378.137;
		// Km per degree of latitude, divided by scaleIni*factor; Lat is not used.
		return Math.PI*r/180/(scaleIni*factor);
	}

	public string GeoToString()
	{   string str = gpName + " " + loc.ToString();
		return str;
	}
}
