/*
 * Parses the body of a GSA sentence: the operating mode, the fix mode and up to twelve satellite
 * numbers used in the solution, recorded as flags in usedSV indexed by number.
 */
using System;
using System.IO.Ports;

/// <summary>
/// GPGSA - GPS DOP and Active Satellites
/// </summary>
public class GPGSASentence : NMEASentence {
  public string operatingmode="";
  public int gpsmode = 0;
  public bool[] usedSV = new bool[52];
  
  public override void parse(string dataStr) {
    try
    {
	    string[] strings = dataStr.Split(',');

	    if (strings.Length < 14) return;

	    operatingmode = strings[0];
	    gpsmode = parseInt(strings[1]);
	
	    // Flags are cleared on each parse so only the satellites of the latest sentence stay
	    // marked; numbers of 52 or more are ignored.
	    for(int i=0;i<usedSV.Length;i++)
	    	usedSV[i]=false;
	    
	    int anz = 12;
	    for(int i=0;i<anz;i++)
	    {
	    	string s = strings[2+i];
        	if (s.Length > 0) 
	      	{
	        	int sv = parseInt(s);
	        	if(sv < 52)
	        		usedSV[sv] = true;
	      	}    	
	   }
    
    }
    catch(Exception ex)
    {
		string pch;
		pch = ex.ToString();
		Reader.traceBox.update2Line("ERR: parseGSA : "+dataStr);
    }
  }

  public override string ToString() {
    string str = "Used SVs:";
    
    for(int i=0;i<usedSV.Length;i++)
    	if(usedSV[i])
    		str += i+", ";
    
    return str;
  }
  
}
