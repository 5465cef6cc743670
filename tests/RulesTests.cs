/*
 * Checks single rules on small inputs: zero distance, the averaging filter, the round trip of a
 * track-file line, the settings file, and the input method list.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[Collection("program")]
public class RulesTests
{
    TrackerProgram program;

    public RulesTests(TrackerProgram program)
    {
        this.program = program;
    }

    [Fact]
    public void aPointAtTheSameCoordinatesIsNoDistanceAway()
    {
        GeoLocation a = new GeoLocation("a", 52.5, 13.3, 40, "");
        GeoLocation b = new GeoLocation("b", 52.5, 13.3, 40, "");
        // Identical coordinates must give exactly 0, not a rounding remainder.
        Assert.Equal(0, a.distanceTo(b));
    }

    [Fact]
    public void theFilterAveragesTheLastSamplesAndShrinksFromTheOldest()
    {
        double[] means = program.ui(() =>
        {
            // With three samples kept, the latitudes 2, 3 and 4 average to 3. After setMaxCount(2)
            // the next sample drops the oldest, leaving 4 and 5, which average to 4.5; the
            // longitudes 40 and 50 average to 45.
            Filter f = new Filter(3);
            try
            {
                foreach (int i in new[] { 1, 2, 3, 4 }) f.setParameter(i, 10 * i, 0, 0, 0);
                double three = Filter.Latitude;
                Filter.setMaxCount(2);
                f.setParameter(5, 50, 0, 0, 0);
                double[] last = { three, Filter.Latitude, Filter.Longitude, 0 };
                // Courses of 350 and 10 must average to 0 and not to 180.
                f.setParameter(6, 60, 0, 350, 0);
                f.setParameter(7, 70, 0, 10, 0);
                last[3] = Filter.Course;
                return last;
            }
            finally
            {
                // The maximum count is static, so it is put back even when the body throws.
                Filter.setMaxCount(Filter.maxCountIni);
            }
        });
        // Courses either side of north average to north.
        Assert.Equal(new[] { 3.0, 4.5, 45.0, 0 }, means);
    }

    [Fact]
    public void aTrackPointSurvivesItsTrackFileLine()
    {
        GeoLocation p = new GeoLocation(52.512345, 13.298765, 41.5, 87, 7.25, 1);
        p.setTime(36001000);
        // The track line keeps four decimals for the coordinates and one for the speed. So
        // 52.512345 comes back as 52.5123, and 7.25 comes back as 7.3.
        GeoLocation q = new GeoLocation(p.getLocationToStringForSavedTrackTrk(), 2);
        Assert.Equal(new[] { 36001000, 52.5123, 13.2988, 41.5, 7.3, 87 }, new[] { q.getTime(), q.getLatitude(), q.getLongitude(), q.getAltitude(), q.getSpeed(), q.getAngle() }.Select(v => System.Math.Round((double)v, 4)));
    }

    [Fact]
    public void theSettingsAndReferencePointsSurviveTrackerIni()
    {
        string[] before = null, after = null;
        program.ui(() =>
        {
            before = new[] { Reader.IniParameter() }.Concat(Reader.RefPoints.Cast<GeoLocation>().Select(p => p.IniString())).ToArray();
            program.reader.writeTrackerIni();
            // Clearing the points first proves that reading the file brings them back.
            Reader.RefPoints.Clear();
            program.reader.readTrackerIni();
            after = new[] { Reader.IniParameter() }.Concat(Reader.RefPoints.Cast<GeoLocation>().Select(p => p.IniString())).ToArray();
            return 0;
        });
        Assert.Equal(before, after);
    }

    [Fact]
    public void theInputTestListsTheInputMethodsWhenConstructed()
    {
        InputTest form = null;
        // This machine's input panel lists no input methods, so the first message is "0" and the
        // list holds only the " Ende" entry.
        Assert.Equal("0", program.run(() => form = new InputTest(), DialogResult.OK)[0]);
        Assert.Equal(new object[] { " Ende" }, program.ui(() => ((ListBox)form.Controls[0]).Items.Cast<object>().ToArray()));
        program.ui(() => { form.Dispose(); return 0; });
    }
}
