/*
 * Drives the geo points view through the running program. One test loads a saved track, which must
 * be centred at a scale that fits it and must disappear again on reset. The other checks how the
 * scale buttons step.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[Collection("program")]
public class GeoPointTests
{
    TrackerProgram program;

    public GeoPointTests(TrackerProgram program)
    {
        this.program = program;
    }

    /// <summary>
    /// Renders the view and looks at five pixels on the middle row, from two left to two right of
    /// the centre, for the track pen's green. The small span allows for where the two-pixel track
    /// line falls.
    /// </summary>
    bool trackAtTheCentre()
    {
        GeoPointControl geo = program.view<GeoPointControl>();
        Bitmap b = program.render(geo);
        return Enumerable.Range(-2, 5).Any(d => b.GetPixel(geo.Width / 2 + d, geo.Height / 2).ToArgb() == Color.Green.ToArgb());
    }

    [Fact]
    public void geoLoadTrackCentresOnTheSavedTrackAtAFittingScaleAndGeoResetDropsIt()
    {
        // 3.3 km from south to north, far from the reference points.
        File.WriteAllLines(Path.Combine(TrackerProgram.folder, "Tracker/Tracks/SavedTrackTrk.trk"), new[] {
            "GPS;36000000;52.6000;13.3000;40.0;07.2;00.0", "GPS;36600000;52.6150;13.3000;40.0;07.2;00.0", "GPS;37200000;52.6300;13.3000;40.0;07.2;00.0" });
        program.show("GeoPoints");
        program.click("GeoLoadTrack");
        // 8 grid cells of 10 * 0.05 km show 4 km.
        Assert.Equal(10, Reader.GeoScaleNumber);
        Assert.True(trackAtTheCentre());
        // The dialog of the sum is answered with No, and its text must give the track's length.
        Assert.Contains("Length = 3.34 km", program.click("GeoSumTrack", DialogResult.No)[0]);

        program.click("GeoReset");
        // After the reset the view centres on the reference point again, far from the track, so no
        // green is left at the centre.
        Assert.False(trackAtTheCentre());
    }

    [Fact]
    public void geoScaleStepsByOneUpToFiveThenByFive()
    {
        program.show("GeoPoints");
        program.ui(() => { program.reader.setGeoScaleNumber(4); return 0; });
        // From 4, one step goes up by one to 5 and the next goes up by five to 10; stepping down
        // retraces 10, 5, 4.
        program.click("GeoScaleUp");
        program.click("GeoScaleUp");
        Assert.Equal(10, Reader.GeoScaleNumber);
        program.click("GeoScaleDown");
        program.click("GeoScaleDown");
        Assert.Equal(4, Reader.GeoScaleNumber);
    }
}
