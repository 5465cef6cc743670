/*
 * Drives the one running program shared by the "program" collection: each test opens its view
 * through the menu, feeds sentences with receive, which waits until the program has handled them,
 * and then checks label texts or pixels of the rendered control. The tests share one window and
 * one last position, so each opens its own view first and builds its fixes relative to wherever
 * the walk stands.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[Collection("program")]
public class ViewTests
{
    TrackerProgram program;

    public ViewTests(TrackerProgram program)
    {
        this.program = program;
    }

    /// <summary>
    /// Satellites 3 and 8 used, 9 and 10 not, in six GSV cycles, so that the ones of earlier
    /// sentences age out.
    /// </summary>
    static string satellites()
    {
        // GSA names 03 and 08 as used; each GSV lists all four satellites with elevation, azimuth
        // and signal strength.
        string s = TrackerProgram.sentence("GPGSA,A,3,03,08,,,,,,,,,,,2.0,1.2,1.6");
        for (int i = 0; i < 6; i++)
            s += TrackerProgram.sentence("GPGSV,1,1,04,03,30,090,45,08,60,180,35,09,45,270,25,10,10,000,15");
        return s;
    }

    /// <summary>
    /// Checks the 3x3 pixels around the point to allow a pixel of rounding; the point must lie at
    /// least one pixel inside the bitmap, or GetPixel throws.
    /// </summary>
    static bool near(Bitmap b, int x, int y, Color c)
    {
        for (int dx = -1; dx <= 1; dx++)
            for (int dy = -1; dy <= 1; dy++)
                if (b.GetPixel(x + dx, y + dy).ToArgb() == c.ToArgb()) return true;
        return false;
    }

    [Fact]
    public void theSignalViewShowsTheSentencesValuesAndTheUsedSatellites()
    {
        program.show("SignalView");
        // The gga argument sets quality 2, five satellites used and altitude 123.4, which the
        // summary must show.
        program.receive(satellites() + TrackerProgram.fix(5, 5, 45, 2.0, "2,05,1.2,123.4"));
        string[] summary = program.ui(() => program.view<SummaryControl>().Controls.Cast<Control>().Select(c => c.Text).ToArray());
        Assert.Equal(new[] { "Latitude", Reader.gprmc.latitude.ToString("00.00000", Reader.cF), "Longitude", Reader.gprmc.longitude.ToString("000.00000", Reader.cF),
            "Altitude", "123.4 m", "Mode", Reader.gprmc.modus, "Quality", "2", "Sats used", "5", "Sats in view", "4" }, summary);

        SignalTrackingControl bars = program.view<SignalTrackingControl>();
        Bitmap b = program.render(bars);
        // Bars are a quarter of the width each, sampled at their centres, just above the label row
        // at the bottom.
        int barW = bars.Width / 4, y = bars.Height - new Font("Microsoft Sans Serif", 7).Height - 2;
        Assert.Equal(new[] { true, true, false, false }, Enumerable.Range(0, 4).Select(i => near(b, i * barW + barW / 2, y, Color.Green)).ToArray());
        Assert.True(near(b, 3 * barW + barW / 2, y, Color.Gray));
    }

    [Fact]
    public void theSatelliteViewPlacesTheSatellitesByAzimuthAndElevation()
    {
        program.show("SatelliteView");
        program.receive(satellites());
        SatelliteTrackingControl sky = program.view<SatelliteTrackingControl>();
        Bitmap b = program.render(sky);
        // A satellite at elevation e lies (90 - e)/90 of rr from the centre, so satellite 3 at
        // elevation 30 sits 60/90 of rr east.
        int cx = sky.Width / 2, cy = sky.Height / 2, rr = System.Math.Min(sky.Width, sky.Height) / 2 - sky.Width / 20;
        // 3: azimuth 90, elevation 30, used; 8: 180, 60, used; 9: 270, 45, not used.
        Assert.True(near(b, cx + rr * 60 / 90, cy, Color.Red));
        Assert.True(near(b, cx, cy + rr * 30 / 90, Color.Red));
        Assert.True(near(b, cx - rr * 45 / 90, cy, Color.Yellow));
        // North of the centre must stay empty, or satellite 8 was drawn upward instead of south.
        Assert.False(near(b, cx, cy - rr * 30 / 90, Color.Red));
    }

    [Fact]
    public void theCourseViewPointsTheArrowAlongTheCourse()
    {
        program.show("CourseView");
        program.click("CourseDir");
        program.receive(TrackerProgram.fix(0, 10, 90, 3.89));
        CourseTrackingControl dial = program.view<CourseTrackingControl>();
        int cx = dial.Width / 2, cy = dial.Height / 2, rr = System.Math.Min(dial.Width, dial.Height) / 2 - dial.Width / 10;
        // The course arrow's tip is at 7/8 of the dial's radius.
        Assert.True(near(program.render(dial), cx + rr * 7 / 8 - 2, cy, Color.Yellow));
        // With the same course-90 fix, the tip moves from the right to the top.
        program.click("NorthDir");
        Bitmap b = program.render(dial);
        Assert.True(near(b, cx, cy - rr * 7 / 8 + 2, Color.Yellow));
        Assert.False(near(b, cx + rr * 7 / 8 - 2, cy, Color.Yellow));
    }

    [Fact]
    public void theTachoShowsSpeedCourseAndWay()
    {
        program.show("Tacho");
        // 5.4 knots times 1.852 is 10.0008 km/h, shown as "010.0 kmh".
        program.receive(TrackerProgram.fix(-10, 0, 180, 5.4));
        string[] labels = program.ui(() => Reader.tacho.Controls.Cast<Control>().Select(c => c.Text).ToArray());
        Assert.Equal("010.0 kmh", labels[0]);
        Assert.StartsWith("180°/", labels[1]);
        Assert.Equal(Reader.WayDistance.ToString("000.00 km", Reader.cF), labels[2]);
        Assert.Contains("180° 010.0 kmh", program.ui(() => Reader.TachoL.Text.Replace("\n", "")));
    }
}
