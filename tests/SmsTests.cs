using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[Collection("program")]
public class SmsTests
{
    TrackerProgram program;

    public SmsTests(TrackerProgram program)
    {
        this.program = program;
    }

    [Fact]
    public void theSmsViewBuildsTheMessageOfEachContactAndSendsIt()
    {
        string folder = Path.Combine(TrackerProgram.folder, "Tracker");
        File.WriteAllLines(Path.Combine(folder, "TrackerSmsIni.ini"), new[] { "PhoneNo; Text; Greeting; Name", "0111; on my way; Bye; Anna", "0222; here; Cheers; Ben" });
        program.show("Sms");
        program.click("readSms");
        Func<string[]> shown = () => program.ui(() => program.reader.ssc.Controls.Cast<Control>().Select(c => c.Text).ToArray());
        string position = "(GPS: " + Reader.lastLocation.getLatitude().ToString("000.00000", Reader.cF) + "°," + Reader.lastLocation.getLongitude().ToString("00.00000", Reader.cF) + "°), ";
        string message = "Hallo Anna, on my way " + position + "Bye";
        Assert.Equal(new[] { "SMS PhoneNo", "0111", "SMS Message (" + message.Length + "c)", message }, shown());
        program.click("succSms");
        Assert.Equal("0222", shown()[1]);
        program.click("succSms");
        Assert.Equal("0111", shown()[1]);
        program.click("predSms");
        Assert.Equal("0222", shown()[1]);

        string text = shown()[3];
        TextWriter console = Console.Out;
        StringWriter sent = new StringWriter();
        Console.SetOut(sent);
        try
        {
            Assert.Equal(text, program.click("sendSms", DialogResult.Yes)[0]);
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Equal("SMS to 0222: " + text, sent.ToString().Trim());
        string[] log = File.ReadAllLines(Path.Combine(folder, "TrackerSmsLog.log"));
        Assert.Equal("0222; " + text, log[log.Length - 3]);
        Assert.EndsWith(" SENT", log[log.Length - 1]);
    }
}
