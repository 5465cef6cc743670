using System;
using System.Windows.Forms;

/// <summary>
/// Keeps the handheld from suspending while the program runs: its timer resets the system idle
/// timer every 10 seconds.
/// </summary>
public class Form1 : Form
{
    private Timer timer = new Timer();

    public Form1()
    {
        timer.Interval = 10000;
        timer.Tick += new EventHandler(resetIdleTimer);
        timer.Enabled = true;
    }

    void resetIdleTimer(Object o, EventArgs e)
    {
        Reader.SystemIdleTimerReset();
    }
}
