/*
 * Checks the state reached at start-up and after the receiver was lost. This covers the time and
 * speed shown, the reference point line, the menu labels, the lost-receiver message with its saved
 * track and trace, and decoding after silent reads.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[Collection("program")]
public class StartTests
{
    TrackerProgram program;

    public StartTests(TrackerProgram program)
    {
        this.program = program;
    }

    [Fact]
    public void theReceiversPositionReachesTheWindow()
    {
        // The walk starts at 10:00 UTC on 13.12.26 at 7.2 km/h; UTCOffset 1.
        Assert.Contains("13.12.26 11:00:", program.startTime);
        Assert.Contains("007.2 kmh", program.startTacho);
        // The display is wider than high: the reference-point line takes three rows, as the tacho line.
        Label refPoint = program.ui(() => (Label)typeof(Reader).GetField("RefPoL", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
        Assert.Equal(3, program.ui(() => refPoint.Text).Split('\n').Length);
    }

    [Fact]
    public void theMenusAreLabelledFromTheLanguageFile()
    {
        program.show("Tacho");
        Assert.Equal(new[] { "Exit", "Menu" }, program.ui(() => new[] { program.reader.Menu.MenuItems[0].Text, program.reader.Menu.MenuItems[1].Text }));
        program.show("TrackView");
        // The third item of the TrackView menu carries the scale number after its label.
        Assert.Equal("ScalePlus 4", program.ui(() => program.reader.Menu.MenuItems[1].MenuItems[2].Text));
    }

    [Fact]
    public void aLostReceiverSavesTheTrackAndOffersARetry()
    {
        Assert.Equal("Reception at COM7 failed.\r\nTry again?", program.lostMessage);
        Assert.Contains("52.50", File.ReadAllText(Path.Combine(TrackerProgram.folder, "Tracker/Tracks/SavedTrack.trk")));
        // Splitting on the trace entry and subtracting one counts its occurrences, which must be
        // five.
        Assert.Equal(5, program.lostTrace.Split(new[] { "Exception in run: TFOCount" }, System.StringSplitOptions.None).Length - 1);
        Assert.Contains("TFOCount 5", program.lostTrace);
        // The retry reconnected: the program decodes again.
        double north = Reader.lastLocation.getLatitude() + 20 / 111320.0;
        program.receive(TrackerProgram.fix(20, 0, 0, 3.89));
        Assert.Equal(north, Reader.gprmc.latitude, 4);
    }

    [Fact]
    public void aSilentReceiverFailsTheReadsAndTheNextSentencesAreDecoded()
    {
        // Two reads return nothing, and decoding must carry on with the next sentence.
        program.silence(2);
        double north = Reader.lastLocation.getLatitude() + 10 / 111320.0;
        program.receive(TrackerProgram.fix(10, 0, 0, 3.89));
        Assert.Equal(north, Reader.gprmc.latitude, 4);
    }
}
