/*
 * Parses the comma-separated body of a GGA fix sentence, whose first field is the time, into
 * public fields and builds a date and time from it. parse leaves a field's earlier value in place
 * when the field is too short, and any exception is caught and the raw text traced. getGmtDateTime
 * uses the parsed time once: it clears gotTime, so a second call without a new parse falls back to
 * the device clock.
 */
using System;

/// <summary>
/// GPGGA - GPS Fix Data
/// </summary>
public class GPGGASentence : NMEASentence {
  public int hour=0;
  public int minute=0;
  public double second=0;
  public double latitude=0;
  public double longitude=0;
  public int gpsQuality=0;
  public int numOfSatsInUse=0;
  public double HDOP=0;
  public double altitude=0;
  public bool gotTime = false;
  public DateTime UTCDateTime;
  public DateTime GmtDateTime;
  
  public override void parse(string dataStr)
  {
	try
	{
	    string[] strings = dataStr.Split(',');
	    if (strings.Length < 9) return;
	
	    if (strings[0].Length > 7) {
	      hour =  parseInt(strings[0].Substring(0, 2));
	      minute = parseInt(strings[0].Substring(2, 2));
	      second = parseDouble(strings[0].Substring(4));
	      gotTime = true;
	    }
	    else
	    	gotTime = false;
	    
	    if (strings[1].Length > 5) {
	      // The field is ddmm.mmmm: two degree digits then minutes, e.g. 4807.038 gives 48 + 7.038
	      // / 60 = 48.1173.
	      latitude = parseDouble(strings[1].Substring(0, 2));
	      latitude += parseDouble(strings[1].Substring(2)) / 60.0;
	    }
	    if (strings[2].Equals("S")) {
	      latitude = -latitude;
	    }
	    if (strings[3].Length > 6) {
	      // Longitude has three degree digits; the substring helper returns marker text instead of
	      // throwing, which parseDouble turns into 0.
	      longitude = parseDouble(substring(strings[3], 0, 3));
	      longitude += parseDouble(substring(strings[3], 3)) / 60.0;
	    }
	    if (strings[4].Equals("W")) {
	      longitude = -longitude;
	    }
	    
	    gpsQuality = parseInt(strings[5]);
	    numOfSatsInUse = parseInt(strings[6]);
	    HDOP = parseDouble(strings[7]);
	    altitude = parseDouble(strings[8]);
	}
	catch(Exception ex)
	{
		string pch;
		pch = ex.ToString();
		Reader.traceBox.update2Line("ERR: parse in GGA : "+dataStr);
	}
  } //  parse
  
  public DateTime getGmtDateTime()
  {
      if (!gotTime)
      {
      	DateTime dt = DateTime.Now;
      		// A device clock reporting a year below 2000 is moved forward 2000 years.
      		if(dt.Year<2000)
      			GmtDateTime = dt.AddYears(2000);
      		else
      			GmtDateTime = dt;
      }
      else
      {
        // GGA carries no date, so today's UTC date is combined with the UTC time, then shifted by
        // UTCOffset.
        GmtDateTime = DateTime.UtcNow.Date;

        // AddHours lets a sum past 24 roll into the next day; fractional seconds are dropped.
        GmtDateTime = GmtDateTime.AddHours(hour + Reader.UTCOffset);
        GmtDateTime = GmtDateTime.AddMinutes(minute);
        GmtDateTime = GmtDateTime.AddSeconds((int)second);
      }
      gotTime = false;
      return GmtDateTime;
  }

  public override string ToString() {
    return "Latitude: " + latitude + ", Longitute: " + longitude;
  }
  
}
