using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// The program as a user starts it: a working folder holding a copy of the data folder, the
/// receiver stand-in replaying the recorded walk on COM7, and Reader.Main on a thread of its own.
/// Reader keeps its window's labels in statics, so a test run starts it once. Once it shows a
/// position, the stand-in is stopped (the lost receiver) and the retry is answered with a feeder
/// that the tests write to.
/// </summary>
public class TrackerProgram : IDisposable
{
    public static string folder;
    public Reader reader;
    public string startTime, startTacho, lostMessage, lostTrace;
    Process receiver;
    Thread program;
    Stream feed;
    long blocks = 0, ticks;
    object feedLock = new object();
    bool running = true;

    public TrackerProgram()
    {
        string bin = Path.GetDirectoryName(typeof(TrackerProgram).Assembly.Location) + "/";
        folder = Path.Combine(Path.GetTempPath(), "tracker-" + Guid.NewGuid().ToString("N"));
        foreach (string f in Directory.GetFiles(Path.Combine(bin, "Tracker"), "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(folder, f.Substring(bin.Length));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(f, to);
        }
        Environment.CurrentDirectory = folder;
        receiver = start("bash", Path.Combine(bin, "gps-receiver.sh") + " 7 " + Path.Combine(bin, "walk.nmea"));
        waitFor(() => File.Exists("COM7"), "the receiver's port");

        program = new Thread(() =>
        {
            EventHandler started = null;
            started = (o, e) => { Application.Idle -= started; reader = (Reader)Reader.mainPanel.FindForm(); };
            Application.Idle += started;
            typeof(Reader).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        });
        program.SetApartmentState(ApartmentState.STA);
        program.IsBackground = true;
        program.Start();
        waitFor(() => reader != null && Reader.WayDistance > 0.005, "a walk from the receiver");
        startTime = ui(() => Reader.GmtDateTimeL.Text);
        startTacho = ui(() => Reader.TachoL.Text);

        receiver.Kill();
        Form lost = waitForDialog();
        lostMessage = messageOf(lost);
        lostTrace = File.ReadAllText("Tracker/DebugAndTraceNmea.tmp");
        receiver = start("socat", "pty,raw,echo=0,link=COM7 STDIO");
        waitFor(() => File.Exists("COM7"), "the feeder's port");
        feed = receiver.StandardInput.BaseStream;
        ticks = Reader.TrackCount;
        // The sentence cut off by the loss is dropped by what follows it.
        send("\n");
        answer(lost, DialogResult.Yes);
        new Thread(heartbeat) { IsBackground = true }.Start();
    }

    static Process start(string file, string arguments)
    {
        ProcessStartInfo p = new ProcessStartInfo(file, arguments);
        p.UseShellExecute = false;
        p.RedirectStandardInput = true;
        p.EnvironmentVariables.Remove("LD_PRELOAD");
        return Process.Start(p);
    }

    public void Dispose()
    {
        running = false;
        reader.BeginInvoke(new MethodInvoker(Application.Exit));
        receiver.Kill();
        if (program.Join(10000)) Directory.Delete(folder, true);
    }

    public static void waitFor(Func<bool> condition, string what)
    {
        for (int i = 0; i < 300; i++)
        {
            if (condition()) return;
            Thread.Sleep(100);
        }
        throw new TimeoutException("waited in vain for " + what);
    }

    public T ui<T>(Func<T> f)
    {
        return (T)reader.Invoke(f);
    }

    /// <summary>
    /// The program reads the port 512 characters a tick. Every write is a whole number of such
    /// blocks, padded with line feeds (skipped between sentences), so a sentence lies where the
    /// test puts it, and tick n after the reconnection reads block n.
    /// </summary>
    public long send(string sentences)
    {
        lock (feedLock)
        {
            string s = sentences + new string('\n', (512 - sentences.Length % 512) % 512);
            byte[] b = System.Text.Encoding.ASCII.GetBytes(s);
            feed.Write(b, 0, b.Length);
            feed.Flush();
            blocks += b.Length / 512;
            return blocks;
        }
    }

    /// <summary>
    /// A tick waiting for a block gets one, so the window never waits on the port.
    /// </summary>
    void heartbeat()
    {
        while (running)
        {
            Thread.Sleep(50);
            lock (feedLock) if (Reader.TrackCount - ticks > blocks) send("\n");
        }
    }

    /// <summary>
    /// Sends the sentences and waits until the program has read and handled them.
    /// </summary>
    public void receive(string sentences)
    {
        long last = send(sentences);
        waitFor(() => Reader.TrackCount - ticks > last, "the program to read the sentences");
    }

    /// <summary>
    /// Sends nothing until the program has traced the given number of failed reads, which read no
    /// block.
    /// </summary>
    public void silence(int reads)
    {
        Func<int> failed = () => File.ReadAllText("Tracker/DebugAndTraceNmea.tmp").Split(new[] { "Exception in run" }, StringSplitOptions.None).Length;
        lock (feedLock)
        {
            int before = failed();
            waitFor(() => failed() >= before + reads, "reads that fail");
            ticks += failed() - before;
        }
    }

    public static string sentence(string body)
    {
        int c = 0;
        foreach (char ch in body) c ^= ch;
        return "$" + body + "*" + c.ToString("X2") + "\r\n";
    }

    /// <summary>
    /// Runs the action in the window's thread and answers the dialogs that it opens, one answer
    /// each; returns their texts.
    /// </summary>
    public string[] run(MethodInvoker action, params DialogResult[] answers)
    {
        IAsyncResult done = reader.BeginInvoke(action);
        string[] messages = new string[answers.Length];
        for (int i = 0; i < answers.Length; i++)
        {
            Form dialog = waitForDialog();
            messages[i] = messageOf(dialog);
            answer(dialog, answers[i]);
        }
        if (!done.AsyncWaitHandle.WaitOne(30000))
            throw new TimeoutException("no end, dialogs: " + ui(() => string.Join(" | ", Application.OpenForms.Cast<Form>().Where(f => f != reader).Select(messageOf))));
        reader.EndInvoke(done);
        return messages;
    }

    /// <summary>
    /// Clicks the menu item whose text starts with the given one (the first such item without
    /// items of its own).
    /// </summary>
    public string[] click(string text, params DialogResult[] answers)
    {
        MenuItem item = ui(() => find(reader.Menu.MenuItems, text));
        Assert.True(item != null, "no menu item " + text);
        return run(item.PerformClick, answers);
    }

    /// <summary>
    /// Goes back to the main menu, where it can, and opens a view.
    /// </summary>
    public void show(string view)
    {
        if (ui(() => find(reader.Menu.MenuItems, "Menu")) != null) click("Menu");
        click(view);
    }

    public T view<T>() where T : Control
    {
        return ui(() => Reader.mainPanel.Controls.OfType<T>().First());
    }

    public Bitmap render(Control c)
    {
        return ui(() =>
        {
            Bitmap b = new Bitmap(c.Width, c.Height);
            c.DrawToBitmap(b, new Rectangle(0, 0, c.Width, c.Height));
            return b;
        });
    }

    /// <summary>
    /// RMC and GGA of a fix the given metres north and east of the last position; gga holds the
    /// quality, satellites used, HDOP and altitude.
    /// </summary>
    public static string fix(double north, double east, int course, double knots, string gga = "1,06,1.2,40.0")
    {
        double lat = Reader.lastLocation.getLatitude() + north / 111320.0;
        double lon = Reader.lastLocation.getLongitude() + east / (111320.0 * Math.Cos(lat * Math.PI / 180));
        second++;
        string time = "12" + (second / 60 % 60).ToString("00") + (second % 60).ToString("00") + ".000";
        string position = degrees(lat, "00") + ",N," + degrees(lon, "000") + ",E";
        return sentence("GPRMC," + time + ",A," + position + "," + knots.ToString("0.00", Reader.cF) + "," + course + ".0,131226,,,A")
            + sentence("GPGGA," + time + "," + position + "," + gga + ",M,44.0,M,,");
    }

    static int second = 0;

    static string degrees(double d, string format)
    {
        return ((int)d).ToString(format) + ((d - (int)d) * 60).ToString("00.0000", Reader.cF);
    }

    static MenuItem find(Menu.MenuItemCollection items, string text)
    {
        foreach (MenuItem m in items)
        {
            if (m.MenuItems.Count == 0 && m.Text.StartsWith(text)) return m;
            MenuItem sub = find(m.MenuItems, text);
            if (sub != null) return sub;
        }
        return null;
    }

    Form waitForDialog()
    {
        Form dialog = null;
        waitFor(() => (dialog = ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != reader && f.Visible))) != null, "a dialog");
        return dialog;
    }

    static string messageOf(Form dialog)
    {
        FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
        return text == null ? dialog.Text : (string)text.GetValue(dialog);
    }

    void answer(Form dialog, DialogResult result)
    {
        reader.BeginInvoke(new MethodInvoker(() => dialog.DialogResult = result));
    }
}

[CollectionDefinition("program")]
public class ProgramCollection : ICollectionFixture<TrackerProgram>
{
}
