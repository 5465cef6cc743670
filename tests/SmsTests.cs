/*
 * Drives the SMS view end to end. It writes a contact file, checks the message built for each
 * contact, steps between the contacts with wrap-round, and sends twice, the second time with a log
 * that cannot be opened. The sent messages are caught from standard output.
 */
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
        // A header line followed by two contacts: number, text, greeting and name.
        File.WriteAllLines(Path.Combine(folder, "TrackerSmsIni.ini"), new[] { "PhoneNo; Text; Greeting; Name", "0111; on my way; Bye; Anna", "0222; here; Cheers; Ben" });
        program.show("Sms");
        program.click("readSms");
        Func<string[]> shown = () => program.ui(() => program.reader.ssc.Controls.Cast<Control>().Select(c => c.Text).ToArray());
        string position = "(GPS: " + Reader.lastLocation.getLatitude().ToString("000.00000", Reader.cF) + "°," + Reader.lastLocation.getLongitude().ToString("00.00000", Reader.cF) + "°), ";
        // The message is built as "Hallo", the name, the text, the position and the greeting.
        string message = "Hallo Anna, on my way " + position + "Bye";
        // The view shows a caption, the number, a caption with the message's character count, and
        // then the message.
        Assert.Equal(new[] { "SMS PhoneNo", "0111", "SMS Message (" + message.Length + "c)", message }, shown());
        program.click("succSms");
        Assert.Equal("0222", shown()[1]);
        // Succ from the last contact wraps round to the first; Pred wraps back.
        program.click("succSms");
        Assert.Equal("0111", shown()[1]);
        program.click("predSms");
        Assert.Equal("0222", shown()[1]);

        string text = shown()[3];
        TextWriter console = Console.Out;
        StringWriter sent = new StringWriter();
        // Send writes to standard output, so that output is redirected to capture both sends.
        Console.SetOut(sent);
        string log = Path.Combine(folder, "TrackerSmsLog.log");
        try
        {
            Assert.Equal(text, program.click("sendSms", DialogResult.Yes)[0]);
            // A log that cannot be opened is reported, and the message is sent all the same.
            File.Move(log, log + ".sent");
            // Moves the log away and puts a directory at its path, so that opening it fails.
            Directory.CreateDirectory(log);
            Assert.StartsWith("logContact", program.click("sendSms", DialogResult.Yes, DialogResult.OK)[1]);
        }
        finally
        {
            Console.SetOut(console);
            if (Directory.Exists(log)) Directory.Delete(log);
        }
        Assert.Equal(new[] { "SMS to 0222: " + text, "SMS to 0222: " + text }, sent.ToString().Trim().Split('\n').Select(l => l.Trim()));
        string[] lines = File.ReadAllLines(log + ".sent");
        // The log records the number and the text three lines before its last line, which ends in
        // " SENT".
        Assert.Equal("0222; " + text, lines[lines.Length - 3]);
        Assert.EndsWith(" SENT", lines[lines.Length - 1]);
    }
}
