/*
 * Works the special menu items of the Tacho view. It checks that pausing the track stops new
 * points but not the way distance, that debug output shows the received sentences, and that
 * connecting again still decodes.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

[Collection("program")]
public class SpecialMenuTests
{
    TrackerProgram program;

    public SpecialMenuTests(TrackerProgram program)
    {
        this.program = program;
    }

    [Fact]
    public void trackStopStopsAddingPointsAndTrackGoResumes()
    {
        program.show("Tacho");
        // The track control is a private field of Reader, so it is read through reflection.
        RouteTrackingControl track = program.ui(() => (RouteTrackingControl)typeof(Reader).GetField("routeTrack", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(program.reader));
        int points = track.points.Count;
        double way = Reader.WayDistance;
        program.click("TrackStop");
        program.receive(TrackerProgram.fix(10, 0, 0, 3.89));
        Assert.Equal(points, track.points.Count);
        // While the track is stopped the way still grows by 0.010 km for a 10 m move, but no point
        // is added.
        Assert.Equal(way + 0.010, Reader.WayDistance, 3);
        program.click("TrackGo");
        program.receive(TrackerProgram.fix(10, 0, 0, 3.89));
        Assert.Equal(points + 1, track.points.Count);
    }

    [Fact]
    public void debugOnShowsWhatIsReceived()
    {
        program.show("Tacho");
        program.click("DebugOn");
        try
        {
            program.receive(TrackerProgram.fix(5, 0, 0, 3.89));
            string trace = program.ui(() => program.view<DebugAndTrace>().Controls[0].Text);
            Assert.Contains("Begin DebugAndTrace", trace);
            // The trace must show the raw sentence as it was received.
            Assert.Contains("$GPRMC,12", trace);
        }
        finally
        {
            // Debug output is switched off even when an assertion fails, so that later tests are
            // not traced.
            program.click("DebugOff");
        }
        Assert.Contains("End DebugAndTrace", program.ui(() => program.view<DebugAndTrace>().Controls[0].Text));
    }

    [Fact]
    public void conComConnectsAgain()
    {
        program.show("Tacho");
        program.click("ConCom");
        // The last item of the last submenu under the second main menu item must read "conCom 7".
        Assert.Equal("conCom 7", program.ui(() => program.reader.Menu.MenuItems[1].MenuItems.Cast<MenuItem>().Last().MenuItems.Cast<MenuItem>().Last().Text));
        double north = Reader.lastLocation.getLatitude() + 10 / 111320.0;
        program.receive(TrackerProgram.fix(10, 0, 0, 3.89));
        Assert.Equal(north, Reader.gprmc.latitude, 4);
    }
}
