/// <summary>
/// see http://en.wikipedia.org/wiki/Global_Positioning_System
/// </summary>
public class Satellite
{
    /// <summary>
    /// Satellite record filled from GSV; updated holds the GSV cycle count from its last report,
    /// used for ageing out.
    /// </summary>
    public int azimuth = 0; //degrees (north = 0 degrees, east = 90 degrees)
    public int elevation = 0; //degrees (0 on horizon, 90 = directly overhead)
    public int num = 0; // SV prn number
    public int updated = 0; // counter
    public int signal = 0; //0 to 99
    public bool inView = false; //On if satellite is in view
    public bool usedForSolution = false;
    
    public Satellite()
    {}
    
    public Satellite(int a, int e)
    {
        azimuth = a;
        elevation = e;
    }
    
    public override string ToString() {
      return "Azimuth = " + azimuth + ", Elevation = " + elevation;
    }
    
}
