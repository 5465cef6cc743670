/*
 * Shows timestamped trace text in a scrolling monospaced text box that fills the panel, and
 * separately appends trace data to files. update appends text to the box, clearing it first once
 * it holds more than 5000 characters, and scrolls to the new text; update2Line wraps a line with a
 * time stamp. The file methods append to a file under Reader.wptpath whose name carries the given
 * type, so each type gets its own file.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

/// <summary>
/// Summary description for DebugAndTrace.
/// </summary>
public class DebugAndTrace : Panel
{
    // TextBox for storing and viewing traces and GPS Data
    private TextBox TraceBox = new TextBox();
    
    public DebugAndTrace(int w, int h)
    {
        BackColor = System.Drawing.Color.White;
        
        Width = w;
        Height = h;
        Name = "DebugAndTrace";
        
        // The box is inset by one pixel on each side; update sets the size again so the box
        // follows later panel size changes.
        TraceBox.Size = new Size(Width - 2, Height - 2);
        TraceBox.Location = new Point(1, 1);
        TraceBox.ScrollBars = ScrollBars.Both;
        TraceBox.Text = DateTime.Now.ToLongTimeString() + " DebugAndTrace Ini\r\n";
        TraceBox.Multiline = true;
        TraceBox.WordWrap = false;
        TraceBox.AcceptsReturn = true;
        TraceBox.Font = new Font(FontFamily.GenericMonospace, 9, FontStyle.Regular);
        
        Controls.Add(TraceBox);
    }
    
    private void drawEnvironment(object o, EventArgs e)
    {}

    //_____________________________________________________________________________________________________________________
    public void writeDebugAndTraceLine(string typ, string data)
    {
    		// Adds the full date and time and a line break, so writeDebugAndTrace receives a
    		// complete line.
    		writeDebugAndTrace(typ, DateTime.Now.ToString()+" "+data+"\r\n");
    }
    
    public void writeDebugAndTrace(string typ, string data)
    {
		    string path = Reader.wptpath+"DebugAndTrace"+typ+".tmp";
		    // Append mode creates the file when missing and adds to its end otherwise; the file is
		    // opened and closed on every call.
		    using (StreamWriter sw = new StreamWriter(path, true))
            {
			        sw.Write(data);
			        sw.Close();
		    }
    }
    public void update2Line(string str)
    {
        update("\r\n"+DateTime.Now.ToLongTimeString()+" "+str+"\r\n");
    }
    //_____________________________________________________________________________________________________________________
    public void update(string str)
    {
        // Under Mono the text box throws when its text is replaced under the last update's selection.
        TraceBox.Select(0, 0);
        // Past 5000 characters the whole history is dropped rather than trimmed.
        if (TraceBox.Text.Length > 5000)
            TraceBox.Text = "";

        TraceBox.Size = new Size(Width - 2, Height - 2);
        int start, stop;

        start = TraceBox.Text.Length;
        TraceBox.Text = TraceBox.Text + str;
        stop = TraceBox.Text.Length;

        // HideSelection false keeps the appended text highlighted after focus moves elsewhere, and
        // ScrollToCaret brings it into view.
        TraceBox.Focus();
        TraceBox.HideSelection = false;
        TraceBox.Select(start, stop + 1);
        TraceBox.ScrollToCaret();
    }


}
