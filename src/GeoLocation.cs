/*
 * Holds one geographic point: a name, latitude, longitude, altitude, course, speed, a time of day
 * in milliseconds and a text date. It is built from numeric values, from RMC/GGA sentences or from
 * delimited text lines, and is written back out in several text formats. Most constructors also
 * fill the public x, y, z mapping, where y is latitude and x is longitude scaled by the cosine of
 * latitude. WGS84DistanceTo computes an ellipsoidal distance in meters and, as a side effect,
 * gives the target point a course when it has none. showAttribsOfTrack walks a point list through
 * distanceTo to collect length, step, height and speed statistics, then asks the user whether to
 * keep the result.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Globalization;

public class GeoLocation
{	

   protected string Name = "gps";
   protected double Latitude = 0;
   protected double Longitude = 0;

   protected double Angle = 0;
   /// <summary>
   /// True only when Angle came from a receiver or a parsed track line; WGS84DistanceTo overwrites
   /// the Angle of points where it is false.
   /// </summary>
   protected bool gotAngle = false;

   protected double Altitude = 0;
   protected double Speed = 0;
   protected bool gotSpeed = false;

   /// <summary>
   /// Kept as given; only the name-based and separator-based constructors set it, and all other
   /// constructors keep this default.
   /// </summary>
   protected string RevDate = "0000000000";
   /// <summary>
   /// Time of day in milliseconds since midnight GMT, as built by getTimeNowInMillis and the
   /// sentence constructor, not a full timestamp.
   /// </summary>
   protected long Millis = 0;

   public double x = 0, y = 0, z = 0; // after mapping
   public int color = 1;              // for colored path an points.
   public double v = 0;               // Velocity

   public bool OnOff = false;

   // constructor
   public GeoLocation(string name, double lat, double lon, double alt, string ds)
   {	Name = name;
      Longitude = lon;
      Latitude = lat;
      Altitude = alt;
      Angle = 0;
      // Stamps the point with the time of day carried by the shared Reader.gprmc sentence, not the
      // system clock.
      Millis = getTimeNowInMillis();
      Speed = 0;
      color = 1;
      OnOff = false;
      RevDate = ds;
   }

   public GeoLocation(double lat, double lon, double alt, double course, double sp, int col)
   {   Name = "gps";
      Latitude = lat;
      Longitude = lon;
      Altitude = alt;
      Angle = course;
      gotAngle = true;
      Speed = sp;
      gotSpeed = true;
      Millis = getTimeNowInMillis();
      // Scales longitude by cos(latitude) so a unit of x matches a unit of y in ground distance;
      // at latitude 60, longitude 10 maps to x = 5.
      y = lat; x = Longitude*Math.Cos(Math.PI*y/180);
      z = alt;
      color = col;
      v = sp;
   }

   /// <summary>
   /// Same as the course constructor but leaves gotAngle false, so a later distance call from
   /// another point computes this point's course.
   /// </summary>
   public GeoLocation(double lat, double lon, double alt, double sp, int col)
   {   Name = "gps";
      Latitude = lat;
      Longitude = lon;
      Angle = 0;
      Altitude = alt;
      gotAngle = false;
      Speed = sp;
      gotSpeed = true;
      Millis = getTimeNowInMillis();
      y = lat; x = lon* Math.Cos(Math.PI*y/180);
      z = alt;
      color = col;
      v = sp;
   }

   public GeoLocation(string name)
   {   this.Name = name;}

   /// <summary>
   /// Uses the class's own en-US culture so decimals use a point; latitude 48.12345 and longitude
   /// 11.54321 print as 48.12345, 011.54321.
   /// </summary>
   public override string ToString() 
   {   String str = Name +", "+Latitude.ToString("00.00000",cF) +", "+
           Longitude.ToString("000.00000",cF) +", "+
           Altitude.ToString("000.0",cF) +", "+RevDate;
       return str;
   }
   
   
   /// <summary>
   /// Same fields as ToString but separated by semicolons and formatted with Reader.cF; the
   /// separator-based constructor reads it back when given ';'.
   /// </summary>
   public String IniString() 
   {   String str = Name +"; "+ Latitude.ToString("00.00000", Reader.cF) +"; "+
           Longitude.ToString("000.00000", Reader.cF) + "; "+
           Altitude.ToString("000.0", Reader.cF) + "; "+ RevDate;
       return str;
   }
   
   
   /// <summary>
   /// Fixed-width variant: the name is padded to 10 characters, coordinates have four decimals,
   /// longitude is right-aligned to 8, and altitude is rounded and padded to 4.
   /// </summary>
   public String shortString() 
   {   String str = Name.PadRight(10) +"; "+
           Latitude.ToString("00.0000",Reader.cF) +"; "+
           Longitude.ToString("00.0000",Reader.cF).PadLeft(8) + "; "+
           Altitude.ToString("000",Reader.cF).PadLeft(4) + "; "+ RevDate;
       return str;
   }
   

   // return the distance between two GPS-locations in meters for WGS84
   public double WGS84DistanceTo(GeoLocation t)
   {
       // Half sums and differences of latitude (kb, kf) and the half longitude difference (dF)
       // give m and n. W = atan(sqrt(m/n)) yields the spherical distance 2Wa in km, and the Q and
       // R terms correct it by the flattening f. The same object or null returns 0 at once, and
       // the result is returned in meters.
       double distance = 0;
       if ( t == this || t == null)
       {   return 0;
       }
       else
       {   double f = 0, a = 0, x = 0, m = 0, n = 0, b = 0;
           double W = 0, kb = 0.0, kf = 0.0, dF = 0.0, P = 0, Q = 0;
           double L1 = Latitude, L2 = Longitude, 
                  L2_1 = t.Latitude, L2_2 = t.Longitude; // GPS locations
           f = 1/298.257223563;  // Flattening of WGS84
           a = 6378.0;     // radius in km at equator
           x = Math.PI/180;
           kb = (L1+L2_1)/2*x;
           kf = (L1-L2_1)/2*x;
           dF = (L2-L2_2)/2*x; // Die Differenz der L2-Koordinaten
           try
           {
               m = (Math.Pow(Math.Sin(kf),2) * Math.Pow(Math.Cos(dF),2) +
                   Math.Pow(Math.Cos(kb),2) * Math.Pow(Math.Sin(dF),2));  // (sin(F)cos(L))² + (cos(F)sin(L))²
               n = (Math.Pow(Math.Cos(kf),2) * Math.Pow(Math.Cos(dF),2) +
                   Math.Pow(Math.Sin(kb),2) * Math.Pow(Math.Sin(dF),2));  // (cos(F)cos(L))² + (sin(F)sin(L))²
                   
               // For two distinct objects at identical coordinates m is 0, so W is 0 and P = 0/0
               // is NaN; NaN fails the distance > 0 test below, so 0 is returned.
               W = Math.Atan(Math.Sqrt(m/n));
               b = 2 * W * a;  // Great Circle Entfernung in km
               P = Math.Sqrt(m*n)/W;
               Q = (3 * P - 1)/(2*n);
               double R = (3 * P + 1)/(2*m);
               distance=0;
               distance = b*(1 + f * Q * Math.Pow(Math.Sin(kb),2) * Math.Pow(Math.Cos(kf),2) - 
                           f * R * Math.Pow(Math.Cos(kb),2) * Math.Pow(Math.Sin(kf),2));
           }
           catch (Exception ex)
           {   MessageBox.Show ("WGS84DistanceTo "+ ex.Message);
               distance = 0;
           }
           // Only when t has no receiver course is its Angle replaced with the bearing from this
           // point to t, so a distance call changes t.
           if (!t.gotAngle) // no course from a GPS receiver for this location
           {   // Alternative: calculate direction(point, this);
           		double y = t.Latitude - this.Latitude;
               double dx = ( t.Longitude - this.Longitude)*Math.Cos( (this.Latitude)*Math.PI/180);
               // Compass bearing clockwise from north: due north gives atan2 = 90 and crs = 0, due
               // east gives 90, due south gives 180. The int cast truncates to whole degrees, so
               // the rounding below leaves them unchanged.
               double crs = (int)(90 - 180.0/Math.PI*Math.Atan2(y, dx));
               t.Angle = Math.Round(crs,1);
               // Folds bearings into -180..180: south-west gives atan2 = -135, crs = 225, which is
               // stored as -135.
               if (t.Angle > 180)
               {   t.Angle = t.Angle - 360;
               }     
           }
           if (distance > 0) return distance*1000.0;
           else return 0;
       }
   }

    /// <summary>
    /// Same result as WGS84DistanceTo, including its side effect on the Angle of l.
    /// </summary>
    public double distanceTo(GeoLocation l)
    {	return WGS84DistanceTo(l); 
    }

   /// <summary>
   /// Statistical values for a track,
   /// show the statistical values
   /// </summary>
   /// <param name="points">The last track</param>
   /// <returns>distance of the track</returns>
    public static double showAttribsOfTrack(ArrayList points)
    {
        String stat = null;
        double distance = 0;
        // kleinsteStrecke starts at 999999.9 and is shown unchanged when no step passes the
        // threshold.
        double kleinsteStrecke = 999999.9, groessteStrecke = 0;
        double totalSteigung = 0, totalGefaehl = 0;
        double minH = 0, maxH = 0;
        double maxV = 0;
        int nP = 0, maxHNr = 0, maxVNr = 0;
        int nVelocity = 0;
        double totalVelocity = 0;
        GeoLocation oldP = null;
        double zStart = 0, dZeit = 0;
        int zaehlerSchwelle = 0;
        
        if (points.Count > 0)
        {   foreach ( GeoLocation trk in points)
            {	nP++;
                // The first point seeds the height range and start time and is the reference for
                // the first step.
                if ( nP == 1)
                {	oldP = trk;
                    minH = trk.Altitude;
                    maxH = trk.Altitude;
                    zStart = trk.getDateMillis();
                }
                else
                {   double t =  oldP.distanceTo(trk);
                    // Steps shorter than Reader.SchwelleDeltaWeg are skipped without moving oldP,
                    // so small moves add up until the distance from the last counted point exceeds
                    // the threshold; skipped points never count for speed or height.
                    if (t < Reader.SchwelleDeltaWeg) continue;
                    zaehlerSchwelle++;
                    if (t > groessteStrecke)
                    {   groessteStrecke = t;
                    }
                    if (t < kleinsteStrecke)
                    {   kleinsteStrecke = t;    
                    }
                    distance += t;
                    if (trk.Speed > maxV)
                    {   maxV = trk.Speed;
                        // maxVNr and maxHNr hold the 1-based position in the whole list, skipped
                        // points included, so the percentages below show where in the track the
                        // maximum lies.
                        maxVNr = nP;
                    }
                    if (trk.Speed > 0)
                    {   nVelocity++;
                        totalVelocity += trk.Speed;
                    }
                    if (trk.Altitude > maxH)
                    {   maxH = trk.Altitude;    // Höhe Max
                        maxHNr = nP;
                    }
                    if (trk.Altitude < minH)
                    {   minH = trk.Altitude;    // Höhe Min
                    }
                    // Climb and descent are measured against the previous counted point, not the
                    // previous list entry.
                    if (trk.Altitude > oldP.Altitude) 
                        totalSteigung += trk.Altitude - oldP.Altitude;
                    
                    if (trk.Altitude < oldP.Altitude) 
                        totalGefaehl += oldP.Altitude - trk.Altitude;
                    oldP = trk;
                }
            }
            dZeit = oldP.getDateMillis() - zStart;  // in millisek.
        }
        double averageVelocity = 0;
        if ( nVelocity > 0)
            averageVelocity = totalVelocity/nVelocity;

        double prozMaxV = 0, prozMaxH = 0;

        if ( nP > 0)
        {   prozMaxV = ((double)maxVNr/nP)*100;
            prozMaxH = ((double)maxHNr/nP)*100;
        }

        // The message text holds ';'-separated labels, and the formatting below reads indexes 0 to
        // 11, so it needs at least twelve parts. A formatting failure shows the exception, and
        // stat keeps what was built before it.
        String[] msg = Reader.menuRenewTrackMessage.Split(';');
        String title = msg[0].Trim()+ ": ";
        double averageDistance = 0;
        if (zaehlerSchwelle > 0) averageDistance = distance/zaehlerSchwelle;
        
        try{
        // dZeit in milliseconds becomes whole minutes: 754000 ms gives 12 min. Pts counts only
        // steps over the threshold.
        title += "Time " + String.Format(Reader.cF,"{0:0} min, ", (int)(dZeit/1000/60)) + "Pts " + String.Format(Reader.cF,"{0:0}",zaehlerSchwelle);
        stat = String.Format(Reader.cF,"Steps[m]: \nMin {0:0.0}, Max {1:0.0}, Avg. {2:0.0}\n", kleinsteStrecke,
            groessteStrecke, averageDistance) + msg[1].Trim()+" = "+
            String.Format(Reader.cF,"{0:0.00} km\n",distance/1000);
		
        stat += String.Format(Reader.cF,msg[2].Trim()+ ": \n"+msg[3].Trim() + " {0:0}, "+msg[4]+" {1:0} at {2:0.0} %, "+msg[5].Trim() + " {3:0}, "+msg[6]+
            " {4:0}\n", (int)minH, (int)maxH, prozMaxH, (int)totalSteigung, (int)totalGefaehl);

        stat += String.Format(Reader.cF,msg[7].Trim() + ": \n"+msg[8].Trim()+ " {0:0.0}, "+msg[9]+" {1:0.0} "+msg[10]+" {2:0.0} %\n"+msg[11].Trim(), averageVelocity, maxV, 
                prozMaxV);
        }catch (Exception ex)
        {   MessageBox.Show("After For Loop : "+ex.ToString());
        }
        // Button2 is the default, so pressing Enter answers No.
        DialogResult msgResult = MessageBox.Show(stat,title,MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
       
        if ( msgResult == DialogResult.Yes)
            return distance/1000;
        else
            return -1;
    }

    /// <summary>
    /// Writes the mapped y and x, the raw longitude, the altitude z and the speed v, comma
    /// separated.
    /// </summary>
    public String mToString() 
	// readable with program "Ovito", see it in: http://ovito.sourceforge.net
    {   String str = y.ToString("00.00000", Reader.cF) +", "+
           x.ToString("000.00000", Reader.cF) +", "+
           Longitude.ToString("000.00000", Reader.cF) +", "+
           z.ToString("0", Reader.cF) +", "+ v.ToString("0.00", Reader.cF);
       return str;
    }
    
    /// <summary>
    /// Follows the longitude,latitude,altitude order of KML coordinate tuples, with no spaces and
    /// altitude in whole meters.
    /// </summary>
    public String gToString() // readable by Google Earth as gps file
    {   String str = Longitude.ToString("0.00000", Reader.cF) +"," + 
    		Latitude.ToString("0.00000", Reader.cF)+
    		","+((int)z).ToString("0");
       return str;
    }
   
   /// <summary>
   /// Writes name;millis;lat;lon;alt;speed;angle, the layout the (string, int) constructor parses
   /// back, with four decimals for coordinates.
   /// </summary>
   public String getLocationToStringForSavedTrackTrk()
   {   String str = null;
       str = Name+";"+Millis.ToString(cF)+";"+Latitude.ToString("00.0000",cF)+";"+
          Longitude.ToString("00.0000",cF)+";"+Altitude.ToString("00.0",cF)+";"+
          Speed.ToString("00.0",cF)+";"+Angle.ToString("00.0",cF);
       return str;
   }
   
   // Assume: string is name, time, latitude, longitude, altitude, speed, angle
   public GeoLocation(string Trk, int col)	// Trk is String entry)
   {   string refS = Trk;
       // Spaces are removed first. The separator is ';' if one appears after the first character,
       // otherwise ','. Fields 0 to 6 are read, so a line with fewer than seven fields throws. A
       // time of zero or less is replaced by the current GPS time of day.
       try 
       {   refS = refS.Replace(" ","");
           char separator = ',';
           if (refS.IndexOf(';') > 0)
               separator = ';';
           string[] s = refS.Split(separator);
           this.Name = s[0];
           this.Millis = Int64.Parse(s[1]);
           if ( Millis <= 0) Millis = getTimeNowInMillis();
           this.Latitude = Double.Parse(s[2],Reader.cF);
           this.Longitude = Double.Parse(s[3],Reader.cF);
           this.Altitude = Double.Parse(s[4],Reader.cF);
           this.Speed = Double.Parse(s[5],Reader.cF);
           this.Angle = Double.Parse(s[6],Reader.cF);
           this.gotAngle = true;
           this.gotSpeed = true;
           this.color = col;
           this.y = Latitude; this.x = Longitude*Math.Cos(Math.PI*y/180);
           this.z = Altitude;
           this.color = 2;
           this.v = 0;
       }
       catch (Exception ex)
       {   MessageBox.Show("GeoLocation(String Trk, ..) : " + ex.Message);
           // A line that does not parse gives no point: the caller leaves it out.
           throw;
       }
   }
   
   public GeoLocation(string refS, char separator)	// refS is String entry)
   {   string[] s = refS.Split(separator);
       try 
       {   this.Name = s[0].Trim();
           this.Latitude = Double.Parse(s[1].Trim(),Reader.cF);
           this.Longitude = Double.Parse(s[2].Trim(),Reader.cF);
           if ( s.Length > 3)
               Altitude = Double.Parse(s[3].Trim(),Reader.cF);
           if ( s.Length > 4)
               this.RevDate = s[4].Trim();
           this.Millis = getTimeNowInMillis();
           this.gotAngle = false;
       }
       catch (Exception ex)
       {   MessageBox.Show("GeoLocation(String refS, ..) >"+refS+"< "+ex.Message);
       }
       this.y = Latitude; this.x = Longitude*Math.Cos(Math.PI*y/180);
       this.z = Altitude;
       this.color = 2;
       this.v = 0;
   }

   private long getTimeNowInMillis()
   {   long secInMillis;
       // Builds milliseconds since midnight from the GMT time of the shared Reader.gprmc sentence;
       // 12:30:05.250 gives 45005250.
       secInMillis = (Reader.gprmc.getGmtDateTime().Hour*3600 +
             Reader.gprmc.getGmtDateTime().Minute*60 +
             Reader.gprmc.getGmtDateTime().Second)*1000 +
             Reader.gprmc.getGmtDateTime().Millisecond;
       return secInMillis;
   }
   
   
   /// <summary>
   /// Unlike the other numeric constructors, this one leaves x, y, z and v at zero.
   /// </summary>
   public GeoLocation(GPRMCSentence gprmc, GPGGASentence gpgga)
   {	Name = "GPS";
       Latitude = gprmc.latitude;
       Longitude = gprmc.longitude;
       Altitude = gpgga.altitude;
       Angle = gprmc.course;	// magnetic course : getMagneticCourse()
       // Converts speed over ground from knots to km/h, since 1 knot is 1.852 km/h.
       Speed = gprmc.speedOverGround*1.852;
       Millis = gprmc.getGmtDateTime().Hour*3600 +
             gprmc.getGmtDateTime().Minute*60 +
             gprmc.getGmtDateTime().Second;
       Millis = Millis*1000 + gprmc.getGmtDateTime().Millisecond;
       
       this.color = 1;
       this.gotAngle = true;
       this.gotSpeed = true;
   }   

   public void setTime(long time)
   {   Millis = time;
   }

   public long getTime()
   {   return Millis;}
   
   /// <summary>
   /// en-US culture, so parsing and formatting use '.' as the decimal separator; ToString and the
   /// track line writer use it, and other methods use Reader.cF.
   /// </summary>
   public static IFormatProvider cF = System.Globalization.CultureInfo.CreateSpecificCulture("en-us");

   public string getProvider()
   {   return Name;
   }

   public void setProvider(string prov)
   {   Name = prov;
   }

   public double getLatitude()
   {   return Latitude;
   }

   public void setLatitude(double lat)
   {   Latitude = lat;}

   public double getLongitude()
   {   return Longitude;
   }

   public void setLongitude(double lon)
   {   Longitude = lon;
   }

   public double getAngle()
   {   return Angle;
   }
   
   public void setAngle(double an)
   {   Angle = an;
   }

   public double getAltitude()
   {   return Altitude;
   }

   public void setAltitude(double alt)
   {   Altitude = alt;
   }

   public double getSpeed()
   {   return Speed;
   }

   public void setSpeed(double sp)
   {   Speed = sp;
   }

   public long getDateMillis()
   {   return Millis;
   }

   public void setDateMillis(long millis)
   {   Millis = millis;
   }

   public bool hasSpeed()
   {   return gotSpeed;
   }

   public bool hasAngle()
   {   return gotAngle;
   }
}
