/*
 * Parses the body of an RMC sentence, starting at the time field, into time, status, position,
 * speed, course, date, declination and mode fields, and turns time and date into a DateTime
 * shifted by Reader.UTCOffset. Short position fields keep their earlier values, and exceptions are
 * caught and the raw text traced. gotTime stays set only when both a time and a six-character date
 * are present; getGmtDateTime clears it and falls back to the device clock when it is not set.
 */
using System;

/// <summary>
/// GPRMC - Recommended Minimum Specific GPS/TRANSIT Data.
/// ex: "$GPRMC,235947.000,V,0000.0000,N,00000.0000,E,,,041299,,*1D"
/// </summary>
public class GPRMCSentence : NMEASentence {
  public int hour=1;
  public int minute=1;
  public double second=1;
  
  public string status="";
  
  public double latitude=0;
  public double longitude=0;
  public double speedOverGround = 0;
  public int course=0;
  public int day = 1;
  public int month = 1;
  public int year = 9;
  
  public bool gotTime = false;
  public double declination = 0;
  
  public string modus="";
  public DateTime UTCDateTime;
  public DateTime GmtDateTime;
  
  public override void parse(string dataStr)
  {
    try
    	{
	    string[] strings = dataStr.Split(',');

	    if (strings.Length < 11) return;

	    //0:time
	    if (strings[0].Length > 7) {
	      hour = parseInt(strings[0].Substring(0, 2));
	      minute = parseInt(strings[0].Substring(2, 2));
	      second = parseDouble(strings[0].Substring(4));
	      gotTime = true;
	    }
	    else
	    	gotTime = false;
	     
	    status = strings[1];
	    
	    //2:latitude
	    if (strings[2].Length > 5) {
	      // Same ddmm.mmmm layout as GGA: degrees from the first two digits, minutes divided by
	      // 60.
	      latitude = parseDouble(strings[2].Substring(0, 2));
	      latitude += parseDouble(strings[2].Substring(2)) / 60.0;
	    }
	    if (strings[3].Equals("S")) {
	      latitude = -latitude;
	    }
	    //4:longitude
	    if (strings[4].Length > 6) {
	      longitude = parseDouble(substring(strings[4], 0, 3));
	      longitude += parseDouble(substring(strings[4], 3)) / 60.0;
	    }
	    if (strings[5].Equals("W")) {
	      longitude = -longitude;
	    }

	    speedOverGround = parseDouble(strings[6]);
	
	    // The course is truncated to whole degrees, e.g. 84.7 becomes 84.
	    course   =  (int)parseDouble(strings[7]);
	
	    // A date arriving without a valid time is not read, and gotTime is cleared so
	    // getGmtDateTime falls back to the device clock.
	    if (strings[8].Length == 6 && gotTime) {
	      day = parseInt(strings[8].Substring(0, 2));
	      month = parseInt(strings[8].Substring(2, 2));
	      year = parseInt(strings[8].Substring(4, 2));
	    }
	    else
	    	gotTime = false;
	
	    declination = parseDouble(strings[9]);
	
	    modus = strings[10];
    }
    catch(Exception ex)
	{
		string pch;
		pch = ex.ToString();
		Reader.traceBox.update("\r\nERR:parse in GPRMC: "+dataStr+"\r\n");
	}
  } // parse
  public DateTime getGmtDateTime()
  {
      if (!gotTime)
      {
      	DateTime dt = DateTime.Now;
      		if(dt.Year<2000)
      			GmtDateTime = dt.AddYears(2000);
      		else
      			GmtDateTime = dt;
      }
      else
      {
        // The date field is ddmmyy and the two-digit year is added to 2000, e.g. 230309 gives 23
        // March 2009.
        UTCDateTime = new DateTime(year + 2000, month, day, hour, minute, (int)second);
        GmtDateTime = UTCDateTime.AddHours(Reader.UTCOffset);
      }
      gotTime = false;
      return GmtDateTime;
  }
  

  public override string ToString() {
    // Status A marks a valid fix; any other value is reported as not valid.
    if (status.Equals("A"))
      return "Valid position, Lat: " + latitude + ", Lon: " + longitude;
    else
      return "Position not valid, Lat: " + latitude + ", Lon: " + longitude;
  }
  
}
