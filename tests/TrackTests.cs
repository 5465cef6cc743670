/*
 * Checks how the route track grows and how it is saved, loaded, measured and reset. It also checks
 * the timed interval save and the two questions asked on exit. The files are read back from the
 * Tracker folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[Collection("program")]
public class TrackTests
{
    TrackerProgram program;

    public TrackTests(TrackerProgram program)
    {
        this.program = program;
    }

    /// <summary>
    /// Builds a path inside the program's Tracker folder.
    /// </summary>
    static string tracker(string file)
    {
        return Path.Combine(TrackerProgram.folder, "Tracker", file);
    }

    [Fact]
    public void theTrackGrowsAsThePositionMovesAndSaveTrackWritesItsFiles()
    {
        program.show("TrackView");
        RouteTrackingControl track = program.view<RouteTrackingControl>();
        int points = track.points.Count;
        double way = Reader.WayDistance;
        program.receive(TrackerProgram.fix(10, 0, 0, 3.89));
        // The second move goes 10 m east with course 90, so two points are added and 0.020 km of
        // way.
        program.receive(TrackerProgram.fix(0, 10, 90, 3.89));
        Assert.Equal(points + 2, track.points.Count);
        Assert.Equal(way + 0.020, Reader.WayDistance, 3);

        // Empties the folder, so that the saved track is the only match below.
        foreach (string f in Directory.GetFiles(tracker("Tracks"))) File.Delete(f);
        program.click("SaveTrack");
        // The track and the kml file share a name that differs only in the "T.trk" and "K.kml"
        // endings.
        string trk = Directory.GetFiles(tracker("Tracks"), "*T.trk").Single();
        // The trk file holds one line for each point.
        Assert.Equal(track.points.Count, File.ReadAllLines(trk).Length);
        string kml = File.ReadAllText(trk.Replace("T.trk", "K.kml"));
        Assert.Contains(((GeoLocation)track.points[track.points.Count - 1]).gToString(), kml);
        Assert.EndsWith("</kml>", kml.Trim());
        // The third line of the ini file holds the parameter line.
        Assert.Equal(Reader.IniParameter(), File.ReadAllLines(tracker("TrackerIni.ini"))[2]);
    }

    [Fact]
    public void loadTrackReadsTheSavedTrackRenewWayLenTakesItsLengthAndResetWayClearsIt()
    {
        program.show("TrackView");
        RouteTrackingControl track = program.view<RouteTrackingControl>();
        // ResetWay asks first, and the answer Yes empties the track and sets the way to 0.
        Assert.Equal("Delete the track?", program.click("ResetWay", DialogResult.Yes)[0]);
        Assert.Empty(track.points);
        Assert.Equal(0, Reader.WayDistance);

        File.WriteAllLines(tracker("Tracks/SavedTrackTrk.trk"), new[] {
            "GPS;36000000;52.5000;13.3000;40.0;07.2;00.0", "GPS;36050000;52.5010;13.3000;42.0;07.2;00.0", "GPS;36100000;52.5010;13.3015;41.0;07.2;90.0" });
        program.click("LoadTrack");
        Assert.Equal(3, track.points.Count);

        string[] messages = program.click("RenewWayLen", DialogResult.Yes, DialogResult.Yes);
        // The loaded track goes about 111 m north (0.001 degrees) and then about 102 m east
        // (0.0015 degrees at 52.501 degrees, where a degree of longitude is about 67.8 km). That
        // adds up to about 0.213 km.
        Assert.Contains("Length = 0.21 km", messages[0]);
        Assert.Equal(0.2129, Reader.WayDistance, 3);
        // The second message shows the new way with three integer digits and three decimals.
        Assert.Equal("Tracklaenge = 000.213 km", messages[1]);
    }

    [Fact]
    public void theIntervalSaveWritesTheSavedTrackAndTheParameters()
    {
        program.receive(TrackerProgram.fix(5, 0, 0, 3.89));
        foreach (string f in new[] { "Tracks/SavedTrackTrk.trk", "Tracks/SavedTrackKml.kml", "Parameter.ini" }) File.Delete(tracker(f));
        // A short interval makes the timed save run soon; finally restores 300 so later tests are
        // not affected.
        Reader.SaveInterval = 2;
        string parameters = Reader.IniParameter();
        try
        {
            // Waits until the parameter file has all three lines, so that it is not read half
            // written.
            TrackerProgram.waitFor(() => File.Exists(tracker("Parameter.ini")) && File.ReadAllLines(tracker("Parameter.ini")).Length == 3, "the interval save");
        }
        finally
        {
            Reader.SaveInterval = 300;
        }
        Assert.Equal(parameters, File.ReadAllLines(tracker("Parameter.ini"))[2]);
        Assert.True(File.Exists(tracker("Tracks/SavedTrackTrk.trk")));
        Assert.Contains("<coordinates>", File.ReadAllText(tracker("Tracks/SavedTrackKml.kml")));
    }

    [Fact]
    public void exitAsksToSaveThenToEnd()
    {
        // Deleting the file first means that finding it afterwards proves the save ran.
        File.Delete(tracker("RefPoints.ini"));
        // Saving is answered Yes and ending is answered No.
        string[] messages = program.click("Exit", DialogResult.Yes, DialogResult.No);
        Assert.Equal(new[] { "Save ini and track files?", "End the tracker?" }, messages);
        Assert.Equal(Reader.RefPoints.Cast<GeoLocation>().Select(p => p.IniString()), File.ReadAllLines(tracker("RefPoints.ini")));
        // Because ending was refused, the window must still be visible.
        Assert.True(program.ui(() => program.reader.Visible));
    }
}
