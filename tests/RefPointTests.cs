/*
 * Works the reference points view through its menu: creating, selecting, saving and deleting
 * points, deleting them all, cycling with Pred and Succ, and showing distances. The view's list is
 * read back from its label to check the '>' marker and the distance columns.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[Collection("program")]
public class RefPointTests
{
    TrackerProgram program;

    public RefPointTests(TrackerProgram program)
    {
        this.program = program;
    }

    /// <summary>
    /// The label is the view's only child, and its text is the list that update builds.
    /// </summary>
    string list()
    {
        return program.ui(() => program.view<RefPointControl>().Controls[0].Text);
    }

    [Fact]
    public void createSelectSaveAndDeleteAReferencePoint()
    {
        program.show("RefPoints");
        int count = Reader.RefPoints.Count;
        program.click("Create");
        // Create appends the new point at the end and selects it.
        GeoLocation created = (GeoLocation)Reader.RefPoints[count];
        Assert.Same(created, Reader.refPointLocation);
        Assert.Equal(Reader.gprmc.latitude, created.getLatitude(), 6);

        program.click("SaveRefPoints");
        // The saved file must hold the point's ini line exactly.
        Assert.Contains(created.IniString(), File.ReadAllLines(Path.Combine(TrackerProgram.folder, "Tracker/RefPoints.ini")));
        Assert.Contains("> " + created.shortString(), list());

        program.click("Delete");
        // Delete removes the selected point.
        Assert.Equal(count, Reader.RefPoints.Count);
        Assert.DoesNotContain(created.shortString(), list());
        // A point created after a deletion is the one selected.
        program.click("Create");
        Assert.Same(Reader.RefPoints[count], Reader.refPointLocation);
        program.click("Delete");
    }

    [Fact]
    public void deletingEveryPointLeavesTheHomeLocationAsReferencePoint()
    {
        program.show("RefPoints");
        // Saves the settings first, so that the finally block can read the points back after they
        // have all been deleted.
        program.ui(() => { program.reader.writeTrackerIni(); return 0; });
        try
        {
            while (Reader.RefPoints.Count > 0) program.click("Delete");
            // With no points left, the selection falls back to the location whose provider is
            // "home".
            Assert.Equal("home", Reader.refPointLocation.getProvider());
            double way = Reader.WayDistance;
            program.receive(TrackerProgram.fix(5, 0, 0, 3.89));
            // A 5 m move adds 0.005 km to the way, so distance is still counted with the list
            // empty.
            Assert.Equal(way + 0.005, Reader.WayDistance, 3);
        }
        finally
        {
            // Restores the points and selects Start, so the later tests find the usual list.
            program.ui(() => { program.reader.readTrackerIni(); return 0; });
            program.click("Start");
        }
    }

    [Fact]
    public void succAndPredCycleRoundThePoints()
    {
        program.show("RefPoints");
        program.click("Start");
        Assert.Equal("Start", Reader.refPointLocation.getProvider());
        program.click("Pred");
        // Pred from the first point wraps round to the last one.
        Assert.Same(Reader.RefPoints[Reader.RefPoints.Count - 1], Reader.refPointLocation);
        program.click("Succ");
        Assert.Equal("Start", Reader.refPointLocation.getProvider());
        // Exactly one line carries the '>' marker.
        Assert.Single(list().Split('\n'), l => l.StartsWith(">"));
    }

    [Fact]
    public void showDistanceGivesDistanceAndBearingFromTheSelectedPoint()
    {
        program.show("RefPoints");
        program.click("Start");
        program.click("showDistance");
        string[] lines = list().Split('\n');
        // Takes the km value and the bearing; the bearing may be negative, and the "000" format
        // then prints it as, say, "-135".
        Match tower = Regex.Match(lines.Single(l => l.Contains("Tower")), "; ([0-9.]+) km (-?[0-9]+)°");
        Assert.Equal(0.602, double.Parse(tower.Groups[1].Value, Reader.cF), 2);
        Assert.Equal("042", tower.Groups[2].Value);
        Match lake = Regex.Match(lines.Single(l => l.Contains("Lake")), "; ([0-9.]+) km (-?[0-9]+)°");
        Assert.Equal(0.475, double.Parse(lake.Groups[1].Value, Reader.cF), 2);
        Assert.Equal("-135", lake.Groups[2].Value);
    }
}
