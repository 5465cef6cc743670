/*
 * Feeds raw receiver text through the program and checks what the decoder makes of it. The cases
 * are a sentence cut by a read boundary, the decimals of the minutes, and a sentence whose
 * checksum does not match.
 */
using Xunit;

[Collection("program")]
public class ReceiveTests
{
    TrackerProgram program;

    public ReceiveTests(TrackerProgram program)
    {
        this.program = program;
    }

    [Fact]
    public void aSentenceSplitAcrossTwoReadsIsDecoded()
    {
        // The expected latitude lies 15 m north, at about 111320 m per degree of latitude.
        double north = Reader.lastLocation.getLatitude() + 15 / 111320.0;
        // The first 30 characters end one read of 512, the rest begins the next.
        program.receive(new string('\n', 512 - 30) + TrackerProgram.fix(15, 0, 0, 3.89));
        Assert.Equal(north, Reader.gprmc.latitude, 4);
    }

    [Fact]
    public void theMinutesKeepAllTheirDecimals()
    {
        program.receive(TrackerProgram.sentence("GPRMC,120000.000,V,5230.01234,N,01318.01234,E,0.00,0.0,131226,,,N"));
        // 5230.01234 is 52 degrees and 30.01234 minutes, so the latitude is 52 + 30.01234 / 60,
        // checked to 12 decimals.
        Assert.Equal(52 + 30.01234 / 60, Reader.gprmc.latitude, 12);
        Assert.Equal(13 + 18.01234 / 60, Reader.gprmc.longitude, 12);
    }

    [Fact]
    public void aSentenceWithAWrongChecksumIsNotTaken()
    {
        double north = Reader.lastLocation.getLatitude() + 10 / 111320.0;
        string good = TrackerProgram.fix(10, 0, 0, 3.89);
        string wrong = TrackerProgram.fix(30, 0, 0, 3.89).Split('\n')[0];
        // Replaces the character three from the end of the first line with a different digit, so
        // the checksum no longer matches.
        wrong = wrong.Substring(0, wrong.Length - 3) + (wrong[wrong.Length - 3] == '0' ? "1" : "0") + wrong.Substring(wrong.Length - 2) + "\n";
        program.receive(good + wrong);
        // Only the good sentence counts, so the latitude is 10 m north and not 30 m.
        Assert.Equal(north, Reader.gprmc.latitude, 4);
    }
}
