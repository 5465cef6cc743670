using System;

/// <summary>
/// GPGSV: Satellites in View
/// </summary>
public class GPGSVSentence : NMEASentence {
	/// <summary>
	/// n counts GSV cycles: it goes up each time message 1 of a set arrives.
	/// </summary>
	int n = 0;
	
  public int totalNumOfMsg = 0;
  public int msgNum = 0;
  public int satsInView = 0;
  public Satellite[] satellites = new Satellite[52]; // PRN can go up to 52
  
  private bool[] updated = new bool[52]; //boolean values are initialized to false
  
  public GPGSVSentence()
  {
  	for (int i = 0; i < satellites.Length; i++) satellites[i] = new Satellite();
  }
  
  public override void parse(string dataStr)
  {
    string[] strings = dataStr.Split(',');

    // Each sentence carries up to four satellites, four fields each, after three header fields.
    if (strings.Length < 7) return;

    totalNumOfMsg = parseInt(strings[0]);
    msgNum = parseInt(strings[1]);

    if(msgNum == 1)
  		n++;
    
    satsInView = parseInt(strings[2]);
    
    for (int i = 0; i < 4; i++) {
      int num = 0;
      int elevation = 0;
      int azimuth = 0;
      int signal = 0;
      // Index of the signal field of satellite i: 6, 10, 14, 18; num, elevation and azimuth sit at
      // the three fields before it.
      int elemIndex = 6 + (i * 4); // 3 is the offset for the first non-satellite data
      
      try {
          // A short final group ends parsing for this sentence, so the ageing pass below is
          // skipped for it.
          if (elemIndex > strings.Length - 1)
          {
            // The CheckSum item is missing. NavMAN does this. The partial sentence
            // will be dragged out in parse().
            return;
          }
        
          num = parseInt(strings[elemIndex - 3]);
          elevation = parseInt(strings[elemIndex - 2]);
          azimuth = parseInt(strings[elemIndex - 1]);
          signal = parseInt(strings[elemIndex]);
			
      }
      catch(Exception ex)
      {
			string pch;
			pch = ex.ToString();
			Reader.traceBox.update("\r\nERR: parse in GSV i = "+i.ToString()+"\r\n"+dataStr+"\r\n");
			return;
      }

      // The array is indexed by PRN, so numbers outside 0..51 would go out of range; such a
      // sentence is logged and dropped.
      if (num >= 52 || num < 0)
      {	
          Reader.traceBox.update("\r\nGSV num: "+num.ToString()+"\r\n");
          Reader.traceBox.update(dataStr+"\r\n");
          return;
      }
      
      satellites[num].num = num;
      satellites[num].updated = n;
      // Elevation 0 does not mark a satellite in view, and it does not overwrite a stored
      // elevation.
      if(elevation > 0)
      {
      	satellites[num].elevation = elevation;
      	satellites[num].inView = true;
      }
      satellites[num].azimuth = azimuth;
      satellites[num].signal = signal;
    }
    
	//beam off old satellites - dazu brauche ich ein globales n
    for (int i = 0; i < satellites.Length; i++) 
    {
    	// A satellite not reported for more than five cycles is counted out of view.
    	if(satellites[i].inView && (satellites[i].updated < n-5))
    		satellites[i].inView = false;
    }
    
    satsInView = 0;
    foreach(Satellite s in satellites)
		{
			if(s.inView)
				satsInView++;
		}
  } //  parse
  public override string ToString() {
    return satsInView+" SVs in view";
  }
  
}
