using System.Collections;

/// <summary>
/// One sample kept in the moving-average window of Filter.
/// </summary>
class ParameterSet
{
	public double Latitude;
	public double Longitude;
	public double Course;
	public double Speed;
	public double Altitude;
	
	public ParameterSet(double lat, double lon, double alt, double course, double speed)
	{
		Latitude = lat;
		Longitude = lon;
		Course = course;
		Speed = speed;
		Altitude = alt;
	}
}

 /// <summary>
 /// Moving average over the last maxCount samples; all state is static, so every instance shares
 /// one window.
 /// </summary>
 class Filter
{
	public static int maxCountIni = 1;
	public static int maxCount = 1;
	
	private static int count = 0;
	public static double Latitude = 0;
	public static double Longitude = 0;
	public static double Course = 0;
	public static double Speed = 0;
	public static double Altitude = 0;
	
	private static ArrayList parameters = new ArrayList();
	
	/// <summary>
	/// The constructor clears the averages but not the sample list or count.
	/// </summary>
	public Filter(int c)
	{
		Latitude = 0;
		Longitude = 0;
		Course = 0;
		Speed = 0;
		Altitude = 0;
		maxCount = c;
	}
	
	/// <summary>
	/// Shrinking drops the oldest samples beyond the new size, which is at least one; growing
	/// removes nothing.
	/// </summary>
	public static void setMaxCount(int c)
	{
		if(c<1)
			c = 1;
		
		int l = maxCount - c;
		maxCount = c;
		
		for(int i=0;i<l && count > c;i++)
		{
			parameters.RemoveAt(0);
			count--;
		}
	}
	//_____________________________________________________________________________________________________________________
	public void setParameter(double lat, double lon, double alt, double course, double speed)
	{
		count++;
		
		double la=0;
		double lo=0;
		double al=0;
		double cou=0;
		double spe=0;
			
		parameters.Add(new ParameterSet(lat, lon, alt, course, speed));
		// Samples beyond maxCount are dropped, so the window takes its new size at once.
		while(count > maxCount)
		{
			parameters.RemoveAt(0);
			count--;
		}
		// Courses are taken within 180 degrees of the oldest one, so 350 and 10 give 0, not 180.
		double first = ((ParameterSet)parameters[0]).Course;
		foreach(ParameterSet p in parameters)
		{
			la += p.Latitude;
			lo += p.Longitude;
			spe += p.Speed;
			cou += p.Course + (p.Course - first > 180 ? -360 : (first - p.Course > 180 ? 360 : 0));
			al += p.Altitude;
		}
		
		// count equals the number of stored samples here, so this is a plain mean; the course is
		// brought back into 0 to 360.
		Latitude = la / count;
		Longitude = lo / count;
		Course = (cou / count + 360) % 360;
		Speed = spe / count;
		Altitude = al / count;
	}
	
}
