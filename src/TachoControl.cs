/*
 * Shows speed, course and distance in three stacked labels filling a panel, and mirrors the same
 * values into Reader.TachoL. The constructor picks font sizes from screen orientation and width,
 * lays the labels out from the panel size and fills them once through update. update reads the
 * current speed, angle and distance from Reader, then the three-argument overload formats them.
 * Reader.TachoL must already exist before construction, since that first update writes to it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

/// <summary>
/// Summary description for TachoControl.
/// </summary>
public class TachoControl : Panel
{
    Label speed = new Label();
    Label way = new Label();
    Label course = new Label();

    public TachoControl(int w, int h)
    {
      this.Text = "TachoControl";
      this.Name = "TachoControl";
      this.BackColor = System.Drawing.Color.White;
      this.Width = w;
      this.Height = h;
      
      Font fSpeed = null;
      Font fInfo = null;
      
      // Font sizes step down at screen widths of 480 and 240; landscape and portrait differ only
      // in some sizes and styles.
      if (Reader.LandScape)
      {
        if (Reader.ScreenW > 480)
        {
          fSpeed = new System.Drawing.Font("Microsoft Sans Serif", 80, FontStyle.Bold);
          fInfo = new System.Drawing.Font("Microsoft Sans Serif", 60, FontStyle.Bold);
        }
        else if (Reader.ScreenW > 240)
        {
          fSpeed = new System.Drawing.Font("Microsoft Sans Serif", 30, FontStyle.Bold);
          fInfo = new System.Drawing.Font("Microsoft Sans Serif", 28, FontStyle.Regular);
        }
        else
        {
          fSpeed = new System.Drawing.Font("Microsoft Sans Serif", 22, FontStyle.Regular);
          fInfo = new System.Drawing.Font("Microsoft Sans Serif", 19, FontStyle.Regular);
        }
        
      }
      else
      {
        if (Reader.ScreenW > 480)
        {
          fSpeed = new System.Drawing.Font("Microsoft Sans Serif", 80, FontStyle.Bold);
          fInfo = new System.Drawing.Font("Microsoft Sans Serif", 60, FontStyle.Regular);
        }
        else if (Reader.ScreenW > 240)
        {
          fSpeed = new System.Drawing.Font("Microsoft Sans Serif", 30, FontStyle.Bold);
          fInfo = new System.Drawing.Font("Microsoft Sans Serif", 28, FontStyle.Regular);
        }
        else
        {
          fSpeed = new System.Drawing.Font("Microsoft Sans Serif", 24, FontStyle.Bold);
          fInfo = new System.Drawing.Font("Microsoft Sans Serif", 24, FontStyle.Regular);

        }
        
      }
      
      int sp = 0;
      int top = 0;
      int w1 = 0;
      int w2 = 0;
      
      // Each row is a third of the height less the gap; e.g. a 240 by 300 panel gives sp = 4, top
      // = 96, labels 224 wide and 92 high, placed at y = 8, 106 and 204.
      sp = Width / 60; // Abstand zwischen den Segmenten
      top = Height / 3 - sp; //Höhe
      w1 = Width / 8; //Breite Heading
      w2 = Width - (4 * sp); // Breite Zahlenfeld
      
      // 1 Radius
      int left1 = 2 * sp;
      int top1 = 2 * sp;
      int w1r = Width / 8;
      
      int left2 = left1;
      
      int left3 = w1r;

      int top2 = 2 * sp;
      
      // All three labels start at x = 2 * sp and are Width - 4 * sp wide, leaving an equal margin
      // on both sides.
      speed.Size = new System.Drawing.Size(w2, top - sp);
      speed.Location = new System.Drawing.Point(left1, top2);
      speed.TextAlign = System.Drawing.ContentAlignment.TopCenter;
      speed.Text = "000.0";
      speed.Font = fSpeed;
      speed.BackColor = System.Drawing.Color.Yellow;
      // Each next label moves down a full row plus half a gap.
      top2 += top + sp/2;
      
      course.Size = new System.Drawing.Size(w2, top - sp);
      course.Location = new System.Drawing.Point(left1, top2);
      course.TextAlign = System.Drawing.ContentAlignment.TopCenter;
      course.Text = " 000 °";
      course.Font = fInfo;
      course.BackColor = System.Drawing.Color.LightGray;
      top2 += top + sp/2;

      way.Size = new System.Drawing.Size(w2, top - sp);
      way.Location = new System.Drawing.Point(left1, top2);
      way.TextAlign = System.Drawing.ContentAlignment.TopCenter;
      way.Text = "000.0";
      way.Font = fSpeed;
      way.BackColor = System.Drawing.Color.Gold;
      
      Controls.Add(speed);
      Controls.Add(course);
      Controls.Add(way);
      
      update();
      
      ResumeLayout();
    } // Tacho
    
    //_____________________________________________________________________________________________________________________
    public void update()
    {
        double sp = 0;
        double w = Reader.WayDistance;
        double angle = 0;
        

        // Without a last location, speed and angle stay 0 while the distance is still shown.
        if(Reader.lastLocation != null)
        {
            sp = Reader.lastLocation.getSpeed();
            angle = Reader.lastLocation.getAngle();
        }
        update(sp, w, angle);
    } 
    //_____________________________________________________________________________________________________________________
    public void update(double sp, double w, double angle)
    {
		// Bearings above 180 are shown as negative, so 270 becomes -90, giving a range of -180 to
		// 180; the reference angle gets the same treatment.
		int cou = (int)angle;
		if(cou>180)
			cou -= 360;
		
		int erc = 0;
		if(Reader.refPointLocation != null)
            erc = (int)Reader.refPointLocation.getAngle();
		if(erc>180)
			erc -= 360;

        if (Reader.LandScape)
        {
			// This text uses the current culture, while the labels below format with Reader.cF;
			// landscape puts the three values on separate lines.
			Reader.TachoL.Text = String.Format("{0:0000.00} km\n {1:000}°\n {2:000.0} kmh", w, cou, sp);
        }
        else
        {
			Reader.TachoL.Text = String.Format("{0:0000.00} km {1:000}° {2:000.0}  kmh", w, cou, sp);
        }
        // The custom formats pad with zeros, so a speed of 5 shows as 005.0 kmh and a course of
        // -90 as -90°; the course label then gets the reference angle appended after a slash.
        speed.Text = String.Format(Reader.cF, "{0:000.0 kmh}", sp);
        course.Text = String.Format(Reader.cF, "{0:00°}", cou);
        way.Text = String.Format(Reader.cF, "{0:000.00 km}", w);
				course.Text += String.Format(Reader.cF, "/{0:00}°r", erc);
				
        
        ResumeLayout();
    } // updateTacho
}
