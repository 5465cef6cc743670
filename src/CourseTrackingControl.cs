/*
 * Draws a compass dial on a dark blue panel: two rings, tick marks and labels every 45 degrees,
 * and two triangular arrows, one for the current course and one for the angle of the reference
 * point. OnPaint reads both angles from Reader's last and reference locations on every repaint, so
 * the fields only cache the last known values. update triggers that repaint when the speed is
 * positive. When Reader.ShowNorth is set, the dial and both arrows are turned back by the course;
 * otherwise the dial stays fixed with 0 at the top.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

public class CourseTrackingControl : Panel
{
	private Pen environment_pen = new Pen(Color.LightBlue, 3);
	
	private Pen arrow_pen1 = new Pen(Color.LightBlue, 4);
	private Pen arrow_pen2 = new Pen(Color.Yellow, 4);
	private Brush environment_brush = new SolidBrush(Color.LightBlue);
	private Brush environment_brush2 = new SolidBrush(Color.Yellow);
	private Brush satellite_brush_inUse = new SolidBrush(Color.Red);
	private Brush satellite_brush_offUse = new SolidBrush(Color.Yellow);
	
	private Font font = new Font("Microsoft Sans Serif", 10, FontStyle.Bold);
	
	private int courseAngle = 0;
	private int refAngle = 0;
    private int course = 0;
	
	public CourseTrackingControl()
	{
		BackColor = System.Drawing.Color.DarkBlue;
		ResumeLayout();
	}
	
	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint(e);
		Graphics graphics = e.Graphics;
		
		// get course, refPointLine and circleRef angle
        if (Reader.lastLocation != null)
        {
            // Both fields receive the same angle; when lastLocation is null they keep the value
            // from the previous paint.
            course = (int)Reader.lastLocation.getAngle();
            courseAngle = (int)Reader.lastLocation.getAngle();
        }
        if (Reader.refPointLocation != null)
        	refAngle = (int)Reader.refPointLocation.getAngle();
		
		int center_x = Width / 2;
		int center_y = Height / 2;
		
		// character size
		int h = Width / 20;
		
		// radial achse
		int ra = Width > Height ? Height : Width;
		
		// kreisradius innen
		int rr = ra / 2 - 2 * h;
		
		//arrow radius
		int ar = (int)(rr / 3);
		
		// Sizes follow the width and the smaller side; e.g. a 240 by 300 panel gives h = 12, rr =
		// 120 - 24 = 96, an inner ring of 84 and labels at radius 108.
		int r = rr;
        int angle = 0;
        // angle is the rotation subtracted from every drawn bearing: 0 keeps north at the top,
        // while the course turns the dial by that amount.
        if (!Reader.ShowNorth)
            angle = 0;
        else
            angle = course;
        
		graphics.DrawEllipse(environment_pen, center_x - r, center_y - r, 2 * r, 2 * r);
		r = rr * 7 / 8;
		graphics.DrawEllipse(environment_pen, center_x - r, center_y - r, 2 * r, 2 * r);
		
		// 45° marks
		int x1, y1, x2, y2;
		for (int a = 0; a < 360; a = a + 45)
		{
			// Subtracting 90 degrees moves bearing 0 from the screen's +x axis to the top, and
			// since y grows downward the bearings run clockwise; e.g. a = 90 with angle 0 gives
			// cos 0 and sin 0, the point (center_x + rr, center_y).
			x1 = (int)(rr * Math.Cos((a - 90 - angle) * Math.PI / 180) + center_x);
			y1 = (int)(rr * Math.Sin((a - 90 - angle) * Math.PI / 180) + center_y);
			x2 = (int)(r * Math.Cos((a - 90 - angle) * Math.PI / 180) + center_x);
			y2 = (int)(r * Math.Sin((a - 90 - angle) * Math.PI / 180) + center_y);
			
			// The 0 and 180 ticks are drawn in yellow to mark the north-south axis.
			if (a == 0 || a == 180)
				graphics.DrawLine(arrow_pen2, x1, y1, x2, y2);
			else
				graphics.DrawLine(environment_pen, x1, y1, x2, y2);
		}
		
        // angle values
        r = rr + h; // realtive aling
        for (int a = 0; a < 360; a = a + 45)
        {
            x1 = (int)(r * Math.Cos((a - 90 - angle) * Math.PI / 180) + center_x);
            y1 = (int)(r * Math.Sin((a - 90 - angle) * Math.PI / 180) + center_y);
            // The number is shifted 10 pixels left of its point and the letter 20 pixels, so the
            // letter sits just before the number.
            graphics.DrawString(a.ToString(), font, environment_brush2, x1 - 10, y1);

            if (a == 0)
                graphics.DrawString("N", font, environment_brush2, x1 - 20, y1);
            if (a == 180)
                graphics.DrawString("S", font, environment_brush2, x1 - 20, y1);
            
        }

        r = rr*7/8;
        // Arrows are drawn relative to the rotated dial, so with the dial turned by the course the
        // course arrow points straight up; the reference arrow is half the ring radius long.
        DrawArrow(graphics, arrow_pen2, courseAngle - angle, center_x, center_y, r);

        r = rr * 4 / 8;
        DrawArrow(graphics, arrow_pen1, refAngle - angle, center_x, center_y, r);

	} //  onPaint
	
	//_____________________________________________________________________________________________________________________
    // this gets Called from ReadThreadproc when new NMEA strings are received               
    public void update()
    {
    	// Repainting only when the speed is above zero leaves the dial as it is while stationary.
    	if(Reader.lastLocation.getSpeed()>0)
        	this.Refresh();
    }
    
	//_____________________________________________________________________________________________________________________
    public static void DrawArrow(Graphics graphics, Pen pen, int course, int center_x, int center_y, int r)
    {
        // The three points lie on the circle of radius r at course, course + 120 and course + 240;
        // lines from the centre to each plus two sides from the tip give an arrowhead with its
        // notch at the centre.
        int x1 = (int)(r * Math.Cos((course - 90) * Math.PI / 180)) + center_x;
        int y1 = (int)(r * Math.Sin((course - 90) * Math.PI / 180)) + center_y;
        
        int x2 = (int)(r * Math.Cos((course - 90 + 120) * Math.PI / 180)) + center_x;
        int y2 = (int)(r * Math.Sin((course - 90 + 120) * Math.PI / 180)) + center_y;
        
        int x3 = (int)(r * Math.Cos((course - 90 + 240) * Math.PI / 180) + center_x);
        int y3 = (int)(r * Math.Sin((course - 90 + 240) * Math.PI / 180)) + center_y;
        
        graphics.DrawLine(pen, center_x, center_y, x1, y1);
        graphics.DrawLine(pen, center_x, center_y, x2, y2);
        graphics.DrawLine(pen, center_x, center_y, x3, y3);
        graphics.DrawLine(pen, x1, y1, x2, y2);
        graphics.DrawLine(pen, x1, y1, x3, y3);
    }

}
