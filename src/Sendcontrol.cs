/*
 * Two phone panels and a test form that share state through static members of Reader, such as
 * wptpath, lastLocation, refPointLocation and WayDistance. SendSmsControl loads
 * semicolon-separated contact lines from TrackerSmsIni.ini and builds a greeting from the selected
 * line plus the current or reference position. It asks for confirmation, logs the message to
 * TrackerSmsLog.log and sends it as an SMS. RouteTrackingControl takes each new GPS fix through
 * update, filters it by distance thresholds, adds accepted fixes to the track and repaints through
 * a GeoPattern; it also reads and writes track files and KML. InputTest lists the device's input
 * methods and switches to the one picked in its list.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.WindowsMobile;
using Microsoft.WindowsMobile.PocketOutlook;

//Generell: Controlservices
//---Streckensteuerung---
/// <summary>
/// Sende-Kommandooberflaecheklasse für GPS-Informationen.
/// </summary>
public class SendSmsControl : Panel
{
    /// <summary>
    /// The en-us culture makes numbers format with a dot whatever the device locale, e.g. latitude
    /// 48.13 with "{0:000.00000}" gives "048.13000".
    /// </summary>
    IFormatProvider cF = CultureInfo.CreateSpecificCulture("en-us");
    Label header1 = null;
    Label header2 = null;
    Label PhoneNo = null;
    Label SmsText = null;
    /// <summary>
    /// Position of the shown entry in contacts; succContact and predContact wrap it around the list
    /// ends.
    /// </summary>
    int sIndex = 0;
    int sIndexMax = 0;
    string header2Text = null;
    /// <summary>
    /// Raw lines of the ini file; showContact reads field 0 as phone number, 1 as text, 2 as
    /// closing words and 3 as name.
    /// </summary>
    public List<string> contacts = new List<string>();

    Reader tr = null;
    //-------------------------------------------------------------

    //-------------------------------------------------------------

    //-------------------------------------------------------------
    public SendSmsControl(Reader r, int w, int h)    //Konstruktor
    {
        // Four labels are stacked top to bottom: three of a tenth of the height and the message
        // label of seven tenths, e.g. h = 300 gives 30, 30, 30 and 210 pixels.
        tr = r;

        this.BackColor = Color.Blue;
        this.Width = w;
        this.Height = h;
        this.Text = "SendSmsControl";

        header1 = new Label();
        header1.Size = new Size(this.Width - 2, this.Height / 10);
        header1.Location = new Point(1, 1);
        header1.BackColor = Color.Gray;
        header1.Font = new Font(FontFamily.GenericMonospace, 12, FontStyle.Regular);
        // PhoneNo and header2 copy this font below, so a panel narrower than 240 pixels shrinks
        // them too.
        if (this.Width < 240) header1.Font = new Font(FontFamily.GenericMonospace, 10, FontStyle.Regular);
        header1.Text = "SMS PhoneNo";
        this.Controls.Add(header1);

        PhoneNo = new Label();
        PhoneNo.Size = new Size(this.Width - 2, this.Height / 10);
        PhoneNo.Location = new Point(1, header1.Height + 2);
        PhoneNo.BackColor = Color.White;
        PhoneNo.Text = "";
        PhoneNo.Font = header1.Font;
        this.Controls.Add(PhoneNo);

        header2 = new Label();
        header2.Size = new Size(this.Width - 2, this.Height / 10);
        // Each label is placed below the previous one's bottom edge with a gap of one or two
        // pixels.
        header2.Location = new Point(1, PhoneNo.Location.Y + PhoneNo.Height + 1);
        header2.BackColor = Color.Gray;
        header2.Font = header1.Font;
        header2Text = "SMS Message";
        header2.Text = header2Text;
        this.Controls.Add(header2);

        SmsText = new Label();
        SmsText.Size = new Size(this.Width - 2, this.Height * 7 / 10);
        SmsText.Location = new Point(1, header2.Location.Y + header2.Height + 2);
        SmsText.BackColor = Color.White;
        // In landscape both the message and its header use smaller fonts so the text fits the
        // shorter label.
        if (Reader.LandScape)
        {
            SmsText.Font = new Font(FontFamily.GenericMonospace, 8, FontStyle.Regular);
            header2.Font = new Font(FontFamily.GenericMonospace, 10, FontStyle.Regular);
        }
        else SmsText.Font = new Font(FontFamily.GenericMonospace, 10, FontStyle.Regular);
        this.Controls.Add(SmsText);
    }				//public SendSmsControl

    /// <summary>
    /// Counts through the list up to sIndex; an index past the end, such as 0 on an empty list,
    /// gives null.
    /// </summary>
    string getContact()
    {
        int j = 0;
        foreach (string buf in contacts)
        {
            if (j == sIndex)
            {
                return buf;
            }
            j++;
        }

        return null;
    }
    /// <summary>
    /// Puts field 0 of the selected line into the phone label and builds the message text from the
    /// other fields and a position; returns 0 when no line is selected, otherwise sIndex, also
    /// after an error, which leaves a placeholder text.
    /// </summary>
    public int showContact()
    {
        string contacttext = null;
        string buf = null;
        string[] contactWords = null;

        try
        {
            string contactLine = getContact();
            if (contactLine == null) return 0;
            // A line with fewer than four fields passes here but throws at contactWords[3] below,
            // which the second catch turns into the placeholder text.
            contactWords = contactLine.Split(';');
            PhoneNo.Text = contactWords[0].Trim();
        }
        catch (Exception e) { MessageBox.Show("showContacts , fields : " + e.ToString()); SmsText.Text = "Hallo Nix da!"; return sIndex; }

        try
        {
            // The last received fix is preferred; the reference point stands in before any fix has
            // arrived.
            if (Reader.lastLocation != null)
            {
                contacttext = "(" + Reader.lastLocation.getProvider() + ": " + String.Format(cF, "{0:000.00000}°", Reader.lastLocation.getLatitude()) + "," + String.Format(cF, "{0:00.00000}°", Reader.lastLocation.getLongitude()) + "), ";
            }
            else if (Reader.refPointLocation != null)
            {
                contacttext = "(" + Reader.refPointLocation.getProvider() + ": " + String.Format(cF, "{0:000.00000}°", Reader.refPointLocation.getLatitude()) + "," + String.Format(cF, "{0:00.00000}°", Reader.refPointLocation.getLongitude()) + "), ";
            }
            else contacttext = "(noLocation found)";

            // For the line "0171;see you at;Bye;Anna" this gives "Hallo Anna, see you at
            // (provider: lat,lon), Bye".
            buf = "Hallo " + contactWords[3].Trim() + ", " + contactWords[1].Trim() + " " + contacttext + contactWords[2].Trim();
        }
        catch (Exception e) { MessageBox.Show("showContacts, new Buf: " + e.ToString()); SmsText.Text = "Hallo Nix da!"; return sIndex; }

        // The header shows the message length, e.g. 57 characters give "SMS Message (57c)".
        header2.Text = header2Text + " (" + buf.Length.ToString() + "c)";
        SmsText.Text = buf;
        return sIndex;
    }

    /// <summary>
    /// Appends two lines per sent message to the shared log: a timestamp with the length, then
    /// phone number and text followed by a blank line; returns 1 on success and 0 after reporting
    /// any failure.
    /// </summary>
    int logContact(string phoneNr, string message)
    {
        StreamWriter sw = null;
        string outPath = Reader.wptpath + "TrackerSmsLog.log";
        try
        {
            sw = new StreamWriter(outPath, true);
        }
        catch (Exception e) { MessageBox.Show("logContact, new Buf: " + e.ToString()); return 0; }

        try
        {
            sw.WriteLine(Reader.RevDateString() + " (" + message.Length.ToString() + "c)");
            sw.WriteLine(phoneNr + "; " + message + "\n");
        }
        catch (Exception e) { MessageBox.Show("logContact, Buf.append: " + e.ToString()); return 0; }
        try
        {
            sw.Close();
        }
        catch (Exception e) { MessageBox.Show("logContact, Buf.Close: " + e.ToString()); return 0; }
        return 1;			//OK
    }
    //--------------------------------------
    public int logOnReceive(string message)
    {
        StreamWriter sw = null;
        string outPath = Reader.wptpath + "TrackerSmsLog.log";
        try
        {
            sw = new StreamWriter(outPath, true);
        }
        catch (Exception e) { MessageBox.Show("logonReceive, new Buf: " + e.ToString()); return 0; }

        try
        {
            sw.WriteLine(Reader.RevDateString() + " " + message);
            sw.Close();
        }
        catch (Exception e) { MessageBox.Show("logOnReceive, Buf.append+close: " + e.ToString()); return 0; }
        return 1;			//OK
    }
    //--------
    public int succContact()
    {
        // Wraps to the first entry, e.g. with three contacts index 2 becomes 0.
        sIndex++;
        if (sIndex >= contacts.Count) sIndex = 0;
        showContact();
        return sIndex;
    }
    public int predContact()
    {
        sIndex--;
        // Wraps to the last entry, e.g. with three contacts index 0 becomes 2.
        if (sIndex < 0) sIndex = contacts.Count - 1;
        showContact();
        return sIndex;
    }
    public int getIndex()
    {
        return sIndex;
    }
    //--------
    public int readContacts()
    {
        return readContacts(0);
    }
    /// <summary>
    /// Reloads contacts from the ini file, then selects and shows the given index; the index is not
    /// checked, and one past the end leaves the labels unchanged because showContact finds no line.
    /// </summary>
    public int readContacts(int index)
    {
        StreamReader file = null;
        string inPath;
        string line;
        try
        {
            inPath = Reader.wptpath + "TrackerSmsIni.ini";
            // The list is emptied before the file is opened, so a file that cannot be opened
            // leaves no contacts.
            if (contacts.Count > 0) contacts.Clear();
            file = new StreamReader(inPath);
        }
        catch (Exception e) { MessageBox.Show("readContacts, new Buf: " + e.ToString()); return sIndex; }

        line = null;
        sIndexMax = 0;
        try
        {
            // The first line is dropped as the header that writeTrackerSmsIni writes; every later
            // line, empty ones included, becomes a contact.
            line = file.ReadLine();
            while ((line = file.ReadLine()) != null)
            {
                contacts.Add(line);
                sIndexMax++;
            }
        }
        catch (Exception e) { MessageBox.Show("readContacts, read: " + e.ToString()); return sIndex; }

        try
        {
            file.Close();
        }
        catch (Exception e) { MessageBox.Show("readContacts, close: " + e.ToString()); return sIndex; }

        sIndex = index;
        showContact();
        return sIndex;
    }
    //--------
    int writeContacts()
    {
        return sIndex;
    }
    //--------
    public int sendContact()
    {
        string phoneNr = null;
        string text = null;
        try
        {
            phoneNr = PhoneNo.Text;
            text = SmsText.Text;
        }
        catch (Exception e) { MessageBox.Show("sendContact " + e.ToString()); return sIndex; }

        if (phoneNr.Length > 0 && text.Length > 0)
        {
            // Button2 makes No the default answer, so the message goes out only on an explicit
            // Yes.
            if (MessageBox.Show(text, "SMS " + phoneNr + " (" + text.Length.ToString() + "c)", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No) return 0;

            // The message is logged before sending, so the log holds it even when sending fails.
            logContact(phoneNr, text);			//SMS-Log

            sendSMS(phoneNr, text);			// Send

        }
        else MessageBox.Show("Please enter both phone number and message.");

        return sIndex;
    }
    //--------------------------------------
    public bool sendSMS(string phone, string message)
    {
        // Opened in append mode so the SENT or NOT SENT line follows the entry logContact wrote.
        string outPath = Reader.wptpath + "TrackerSmsLog.log";
        // A log that cannot be opened has been reported by logContact already; the message is sent
        // all the same, and its SENT line goes nowhere.
        TextWriter sw = TextWriter.Null;
        try { sw = new StreamWriter(outPath, true); }
        catch (Exception) { }
        // SmsMessage and Send come from Pocket Outlook; a send failure raises an exception that
        // the catch below records and reports.
        SmsMessage sms = new SmsMessage(phone, message);
        try
        {
            // send the message
            sms.Send();
            sw.WriteLine(Reader.RevDateString() + " SENT");
        }					//try
        catch (Exception)
        {
            sw.WriteLine(Reader.RevDateString() + " ! NOT SENT !");
            sw.Close();
            MessageBox.Show("sendSMS !NOT SENT!");
            return false;
        }
        sw.Close();
        return true;
    }
    //-----------------drawingservices----------------------------------
    void drawEnvironment(Object o, EventArgs e)
    {
    }

    /// <summary>
    /// Overwrites the ini file with a header line followed by each entry of contacts, in list
    /// order.
    /// </summary>
    public void writeTrackerSmsIni()
    {
        string path = Reader.wptpath + "TrackerSmsIni.ini";
        // readContacts skips the first line as a header, so the contact lines follow one.
        using (StreamWriter sw = new StreamWriter(path))
        {
            sw.WriteLine("PhoneNo; Text; Greeting; Name");
            foreach (string contact in contacts) sw.WriteLine(contact);
            sw.Close();
        }
    }
}				//Sendcontrol
//#####################################################

//---Streckensteuerung---
/// <summary>
/// Streckendarstellungsklasse.
/// </summary>
public class RouteTrackingControl : Panel
{
    Reader tr = null;
    /// <summary>
    /// Counts consecutive fixes rejected as too far from the last one; when it reaches 60 the next
    /// such fix is accepted and the count resets.
    /// </summary>
    int OutOfLimitCount = 0;

    /// <summary>
    /// Average position set by readTrack and reference position set by update.
    /// </summary>
    double x = 0; double y = 0;

    Brush background = new SolidBrush(Color.White);
    Pen environment_pen = new Pen(Color.Black);
    Brush environment_brush = new SolidBrush(Color.Black);
    Brush map_brush1 = new SolidBrush(Color.Blue);
    Brush map_brush2 = new SolidBrush(Color.Black);
    Brush refPointBrush = new SolidBrush(Color.Red);
    Pen map_pen1 = new Pen(Color.Blue, 1);
    Pen map_pen2 = new Pen(Color.Blue, 2);
    Pen arrow_pen = new Pen(Color.Red, 2);
    Brush current = new SolidBrush(Color.Red);
    Font font = new Font("Microsoft Sans Serif", 16, FontStyle.Regular);

    /// <summary>
    /// GeoLocation objects in arrival order; painted as connected lines, written to track files and
    /// measured by sumTrack.
    /// </summary>
    public System.Collections.ArrayList points = new System.Collections.ArrayList();
    GeoPattern cPattern = null;
    /// <summary>
    /// Center chosen by centerTrack; while null, OnPaint centers on the reference point.
    /// </summary>
    GeoLocation newLocCenter = null;
    int cx = 0; int cy = 0;
    /// <summary>
    /// Grid cells along the shorter panel edge, recomputed in every OnPaint; centerTrack uses the
    /// values of the last paint.
    /// </summary>
    int interval = 5;
    int w = 0; int dw = 0;
    int scale = 0;
    int rWidth = 0; int rHeight = 0;
    double intervalBase = 0;
    int textSizeBase = 0;
    int radiusBase = 0;
    /// <summary>
    /// Passed to GeoPattern.newLatScaleValue when centerTrack fits the track to the panel.
    /// </summary>
    double KmProDw = 0.05;							//fuer Steuerung: cPattern wird hochparametriert

    //-------------------------------------------------------------

    //-------------------------------------------------------------

    //-------------------------------------------------------------
    public RouteTrackingControl(Reader t)    //Konstruktor
    {
        tr = t;
        this.BackColor = Color.White;
        cPattern = new GeoPattern("gpc");
        this.ResumeLayout();
    }				//public RouteTrackingControl

    /// <summary>
    /// Centers the view on the track and stores a matching scale number in the Reader, which the
    /// next OnPaint reads; with fewer than two points it centers on the reference point and returns
    /// false.
    /// </summary>
    public bool centerTrack()
    {
        if (points.Count < 2) { newLocCenter = Reader.refPointLocation; return false; }

        int scl = 1;
        try
        {
            newLocCenter = cPattern.centerTrackInPattern(points);
            // If centering throws, scl stays 1 and that scale is still stored below.
            scl = GeoPattern.newLatScaleValue(interval, w, newLocCenter, KmProDw);
        }
        catch (Exception e) { MessageBox.Show("tlv, centrTrack " + e.ToString()); }
        tr.setScaleNumber(scl);
        return true;
    }
    public void DeleteTrackPoints()
    {
        points.Clear();
        newLocCenter = null;
    }

    /// <summary>
    /// Derives grid, radius and text sizes from the panel and the scale number, e.g. w = 240 and
    /// scaleN = 30 give interval (int)(6 * 1.2) = 7, dw = 34, radiusBase 8 and textSizeBase 17.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        Graphics g = e.Graphics;

        //---common---
        g.FillRectangle(background, new Rectangle(0, 0, Reader.mainPanel.Width, Reader.mainPanel.Height));

        rWidth = this.Width; rHeight = this.Height;
        cx = rWidth / 2; cy = rHeight / 2;
        double kmMaximal = 150;			// km in der kuerzesten Kante gerechnet
        w = Math.Min(rWidth, rHeight);		// kuerzeste Kante
        int scaleN = tr.getScaleNumber();		//0 ..
        intervalBase = 6;
        interval = (int)(intervalBase * (1 + (double)scaleN / kmMaximal));
        dw = w / interval;

        textSizeBase = dw * 6 / 12;
        radiusBase = dw * 3 / 12;
        // Larger screens use eight cells and smaller ratios, e.g. w = 480 and scaleN = 0 give
        // interval 8, dw 60, textSizeBase 15 and radiusBase 10.
        if (w > 320)
        {				//case: PPC_QVGA==false 
            intervalBase = 8;
            interval = (int)(intervalBase * (1 + (double)scaleN / kmMaximal));
            dw = w / interval;

            textSizeBase = dw * 3 / 12;
            radiusBase = dw * 2 / 12;
        }
        double distanceBetweenTracks = 0.05;		//fuer Steuerung: deshalb ist cPattern privat und nicht mehr statisch => erweiterbar
        // For w = 240, interval 7 and scaleN 30 this is 240 / 10.5, about 22.86.
        double scale = (double)(w / (interval * scaleN * distanceBetweenTracks));
        // Marker and text shrink as the scale number grows, e.g. scaleN 30 gives factor 0.8,
        // radius (int)(8 * 0.8) = 6 and text size 13.
        int radius = (int)(radiusBase * (1 - (double)scaleN / kmMaximal));
        int textsize = (int)(textSizeBase * (1 - (double)scaleN / kmMaximal));
        // The font is rebuilt each paint because its size follows the scale number.
        font.Dispose();
        font = new Font("Microsoft Sans Serif", textsize, FontStyle.Regular);

        if (newLocCenter != null) { cPattern.setCenterLocation(g, cx, cy, newLocCenter); }
        else cPattern.setCenterLocation(g, cx, cy, Reader.refPointLocation);

        //trace lastLocation
        if (Reader.lastLocation != null)
        {
            // DrawArrow returns false when the fix lies outside the drawn area; the view is then
            // recentered on the fix and the arrow drawn again.
            if (!cPattern.DrawArrow(Reader.lastLocation, scale, 2 * radius, map_pen1, w)) //lastLocation ausserhalb Limit,
            {
                //becomes a new center
                cPattern.setCenterLocation(g, cx, cy, Reader.lastLocation);
                cPattern.DrawArrow(Reader.lastLocation, scale, 2 * radius, map_pen1, w);
            }
        }
        //trace grid
        cPattern.DrawGrid(g, rWidth, rHeight, interval, map_pen1);

        cPattern.DrawGridText(g, rWidth, rHeight, scaleN, distanceBetweenTracks, dw, font, map_brush1, map_pen1);	//Raster, wie die Gitterdarstellung

        cPattern.DrawRefPoint(Reader.refPointLocation, radius, scale, map_pen2, map_brush2, font);	  //RefPoint, RoteMarke

        //trace Route, recently measured route
        int i = 0; GeoLocation oldLoc = null;
        // The first point is paired with itself, then each point with the one before, e.g. A, B, C
        // draws A-A, A-B and B-C.
        foreach (GeoLocation pt in points)
        {
            i++;
            if (i == 1) oldLoc = pt;
            cPattern.DrawTrackLine(oldLoc, pt, scale, map_pen1);
            oldLoc = pt;
        }
    }				//OnPaint

    /// <summary>
    /// Empties the track and repaints at once so the old lines disappear.
    /// </summary>
    public void reset()
    {
        DeleteTrackPoints();
        Refresh();
    }
    //#################################################################

    public void writeTrack(string trackfile)
    {

        try
        {
            string outPath = Reader.wptpath + "Tracks\\" + trackfile;
            FileStream stream = new FileStream(outPath, FileMode.Append);
            StreamWriter trackfs = new StreamWriter(stream);

            foreach (GeoLocation pt in points)
            { trackfs.WriteLine(pt.mToString()); }

            trackfs.Close();
            stream.Close();
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error writeTrack:" + ex.Message);
        }
    }
    /// <summary>
    /// Parsing uses Reader.cF so the decimal separator does not depend on the device locale; a
    /// value that fails to parse is reported and gives 0.
    /// </summary>
    public double parseDouble(string s)
    {
        try
        {
            // The value is parsed as a double. An empty string gives 0.
            if (s.Length > 0) return Double.Parse(s, Reader.cF);
            else return 0;
        }
        catch (Exception)
        {
            MessageBox.Show("parseDouble " + s);
            return 0;
        }
    }

    /// <summary>
    /// Adds every line of SavedTrackTrk.trk that GeoLocation accepts as a type 2 location to
    /// points, after any points already held, then repaints.
    /// </summary>
    public void readTrackTrk()
    {
        int sum = 0;
        int loctype = 2;
        double pLonSum = 0;
        double pLatSum = 0;
        int pNr = 0;
        try
        {
            string inPath = Reader.wptpath + "Tracks\\SavedTrackTrk.trk";
            using (StreamReader trackfs = new StreamReader(inPath))
            {
                string line;
                while ((line = trackfs.ReadLine()) != null)
                {
                    sum++;
                    // A line that does not parse has been reported by GeoLocation and is left out.
                    try { points.Add(new GeoLocation(line, loctype)); }
                    catch (Exception) { }
                }				//while !eof

                trackfs.Close();
            }

            x = pLonSum / pNr;		//center
            y = pLatSum / pNr;
            Refresh();
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error readTrackTrk: i = " + sum + " " + ex.Message);
        }

    }				//read track.trk
    /// <summary>
    /// Reads SavedTrack.trk lines of comma-separated latitude, elevation, longitude and optional
    /// time and distance, e.g. "48.1,520,11.5,1000,0.2", appending to points; a line with fewer
    /// than three fields ends reading, and the points read so far stay.
    /// </summary>
    public void readTrack()
    {
        try
        {
            double pLat = 0;
            double pLon = 0;
            double pEle = 0;

            int sum = 0;
            double pLonSum = 0;
            double pLatSum = 0;

            string inPath = Reader.wptpath + "Tracks\\SavedTrack.trk";
            using (StreamReader trackfs = new StreamReader(inPath))
            {
                string line;
                while ((line = trackfs.ReadLine()) != null)
                {
                    double tracetime = 0;
                    double distTrack = 0;

                    string[] buf = line.Split(',');
                    pLat = parseDouble(buf[0]);
                    pEle = parseDouble(buf[1]);
                    pLon = parseDouble(buf[2]);
                    if (buf.Length > 3) tracetime = parseDouble(buf[3]);
                    if (buf.Length > 4) distTrack = parseDouble(buf[4]);

                    points.Add(new GeoLocation(pLat, pLon, tracetime, distTrack, 2));

                    sum++;
                    pLonSum += pLon;
                    pLatSum += pLat;
                }
                trackfs.Close();
            }

            // The center is the plain average of all coordinates read, e.g. longitudes 11 and 12
            // give 11.5.
            x = pLonSum / sum;		//center
            y = pLatSum / sum;
            Refresh();
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error readTrack:" + ex.Message);
        }
    }				//read track.sd


    /// <summary>
    /// FileMode.Create replaces any earlier file; readTrackTrk reads the file named SavedTrackTrk
    /// back with GeoLocation(line, 2).
    /// </summary>
    public void writeTrackTrk(string fil)
    {				//Tracks/** 
        try
        {
            string outPath = Reader.wptpath + "Tracks/" + fil + ".trk";
            FileStream stream = new FileStream(outPath, FileMode.Create);
            StreamWriter trackfs = new StreamWriter(stream);

            foreach (GeoLocation pt in points)
            { trackfs.WriteLine(pt.getLocationToStringForSavedTrackTrk()); }

            trackfs.Close();
            stream.Close();
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error writeTrackTrk:" + ex.Message);
        }

    }				//Tracks/** 
    //#################################################################

    public void writeTrackKml(string trackfile)
    {
        // An empty track writes no file at all.
        if (points.Count < 1)
        {
            return;
        }
        try
        {
            int sum = 0;
            string outPath = Reader.wptpath + "Tracks\\" + trackfile + ".kml";
            FileStream stream = new FileStream(outPath, FileMode.Create);
            StreamWriter trackfs = new StreamWriter(stream);

            trackfs.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            trackfs.WriteLine("<kml xmlns=\"http://earth.google.com/kml/2.0\">");
            trackfs.Write("<Folder>\n<name>" + Reader.RevDateString()); trackfs.WriteLine("</name>\n<open>1</open>\n");

            foreach (GeoLocation pt in points)
            {
                sum++;
                // Placemark header, view, style and line start are written with the first point
                // because name and view come from its time and position; every point then adds one
                // coordinate line.
                if (sum == 1)
                {
                    trackfs.Write("<Placemark><name>" + pt.getDateMillis().ToString() + "-" + tr.RevTimeString(pt.getDateMillis())); trackfs.WriteLine("</name>");
                    trackfs.WriteLine("<LookAt>");
                    trackfs.WriteLine("\t<longitude>" + pt.getLongitude().ToString("0.00000") + "</longitude>");
                    trackfs.WriteLine("\t<latitude>" + pt.getLatitude().ToString("0.00000") + "</latitude>");

                    trackfs.WriteLine("\t<range>10000</range>");
                    trackfs.WriteLine("\t<tilt>0</tilt>\n\t<heading>0</heading>");
                    trackfs.WriteLine("</LookAt>");
                    trackfs.WriteLine("<Style>");

                    trackfs.WriteLine("\t<LineStyle>");
                    // KML colours are ordered alpha, blue, green, red, so this is an opaque yellow
                    // line.
                    trackfs.WriteLine("\t<color>FF00FFFF</color>");
                    trackfs.WriteLine("\t<width>3</width>");
                    trackfs.WriteLine("\t</LineStyle>");
                    trackfs.WriteLine("\t<PolyStyle>");
                    trackfs.WriteLine("\t<outline>2</outline>");
                    trackfs.WriteLine("\t<fill>0</fill>");
                    trackfs.WriteLine("\t</PolyStyle>");
                    trackfs.WriteLine("</Style>");

                    trackfs.WriteLine("<LineString>");
                    trackfs.WriteLine("\t<extrude>0</extrude>");
                    trackfs.WriteLine("\t<altitudeMode>clampedToGround</altitudeMode>");
                    trackfs.WriteLine("\t<coordinates>");
                }

                trackfs.WriteLine(pt.gToString());
            }				//foreach

            trackfs.WriteLine("\t</coordinates>");
            trackfs.WriteLine("</LineString>");
            trackfs.WriteLine("</Placemark>");

            trackfs.WriteLine("</Folder>");
            trackfs.WriteLine("</kml>");

            trackfs.Close();
            stream.Close();
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error writeTrack:" + ex.Message);
        }

    }				//kml
    //#################################################################

    public void writeSavedTrackKml()
    {
        string trackfile = "SavedTrackKml";
        writeTrackKml(trackfile);
    }

    public void writeSavedTrackTrk()
    {
        string trackfile = "SavedTrackTrk";
        writeTrackTrk(trackfile);
    }
    //#################################################################

    public double sumTrack()
    {
        double s = GeoLocation.showAttribsOfTrack(points);
        if (s > 0) return s;
        return -1;
    }
    public void renew()
    {
        double s = GeoLocation.showAttribsOfTrack(points);
        if (s < 0) return;			//Strecke noch nicht gemessen

        // E.g. 12.3456 is shown as "012.346 km"; only a Yes replaces WayDistance and refreshes the
        // tacho.
        String p = String.Format("{0:000.000} km", s);
        DialogResult r = MessageBox.Show("Tracklaenge = " + p, "Neue Tracklaenge: Annehmen ?", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
        if (r == DialogResult.Yes)
        {
            Reader.WayDistance = s;

            Reader.tacho.update();
        }
    }
    //#################################################################
    /// <summary>
    /// To force a redraw, when executed.
    /// </summary>
    public void update()
    {
        y = Reader.refPointLocation.getLatitude();
        // Longitude is scaled by the cosine of latitude, e.g. 10° at latitude 60° gives 5.
        x = Reader.refPointLocation.getLongitude() * Math.Cos((Math.PI * y) / 180);		//Mittelpunkt des kartesischen System
        Refresh();			//erzwingt / veranlasst die Wiederdarstellung
    }
    /// <summary>
    /// Takes one new fix: the first fix only becomes lastLocation, later ones are filtered by
    /// distance from lastLocation, and accepted ones extend the distance and, while tracking, the
    /// track.
    /// </summary>
    public void update(GeoLocation newLocation)
    {
        double d;
        if (Reader.lastLocation == null)
        {
            Reader.lastLocation = newLocation; Refresh(); return;
        }

        d = Reader.lastLocation.distanceTo(newLocation);

        // The distance and angle to the reference point are refreshed for every fix after the
        // first, even ones the filter below rejects.
        Reader.RefPoDistance = newLocation.distanceTo(Reader.refPointLocation);
        Reader.RefPoAngle = Reader.refPointLocation.getAngle();

        // A fix closer than the threshold is dropped without a repaint and leaves OutOfLimitCount
        // unchanged.
        if (d < Reader.SchwelleDeltaWeg)			//case:Starten&Stoppen am gleichen Ort
        {
            //do nothing
        }
        else if (d > Reader.SchwelleWegZeit && OutOfLimitCount < 60)		//case: Unmoeglich (Flugzeug) oder weniger genau ~10m
        {
            OutOfLimitCount++;	//GPS-Drift, letzter wird sofort wieder gemeldet
        }
        else
        {				//normal
            OutOfLimitCount = 0;
            // d is divided by 1000 before it is added to WayDistance.
            Reader.WayDistance += d / 1000;
            Reader.lastLocation = newLocation;
            Reader.utcMillis = Reader.lastLocation.getDateMillis();
            if (Reader.TrackingOn)
            {
                points.Add(Reader.lastLocation);
                Reader.GmtDateTimeL.BackColor = Color.LightGreen;
            }
            Refresh();
        }
    }				//update
}   //RouteTrackingControl
//#####################################################

//---Hilfetabs---
/// <summary>
/// Testformular für die Eingabemethoden des inputPanel.
/// </summary>
public class InputTest : Form
{
    MainMenu mainMenu1;
    ListBox listBox1;
    TextBox textBox1;
    Microsoft.WindowsCE.Forms.InputPanel ip;

    /// <summary>
    /// Selecting index 0 fires listBox1_SelectedIndexChanged, which switches to the first listed
    /// method, or to none when only the " Ende" entry exists.
    /// </summary>
    public InputTest()
    {
        InitializeComponent();
        MinimizeBox = false;

        MessageBox.Show(ip.InputMethods.Count.ToString());
        ip.Enabled = true;

        GetInputMethods();
        listBox1.SelectedIndex = 0;

        textBox1.Focus();
    }

    // <summary>
    // Clean up any resources being used.
    // </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the menu, input panel, list and text box; it runs first in the constructor because
    /// the constructor then uses ip and listBox1.
    /// </summary>
    private void InitializeComponent()
    {
        this.mainMenu1 = new System.Windows.Forms.MainMenu();
        this.ip = new Microsoft.WindowsCE.Forms.InputPanel();

        this.listBox1 = new System.Windows.Forms.ListBox();
        this.listBox1.Location = new System.Drawing.Point(8, 40);
        this.listBox1.Size = new System.Drawing.Size(200, 80);
        this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);

        this.textBox1 = new System.Windows.Forms.TextBox();
        this.textBox1.Location = new System.Drawing.Point(8, 180);
        this.textBox1.Size = new System.Drawing.Size(200, 200);

        this.Controls.Add(this.listBox1);
        this.Controls.Add(this.textBox1);

        this.Menu = this.mainMenu1;
        this.Text = "Input Methods";
    }

    private void GetInputMethods()
    {
        this.listBox1.Items.Clear();
        foreach (Microsoft.WindowsCE.Forms.InputMethod it in this.ip.InputMethods)
        {
            this.listBox1.Items.Add(it.Name);
        }
        // " Ende" matches no input method name, so selecting it keeps the current method.
        this.listBox1.Items.Add(" Ende");
    }


    private void listBox1_SelectedIndexChanged(object sender, System.EventArgs e)
    {
        string sitem = this.listBox1.SelectedItem.ToString();
        foreach (Microsoft.WindowsCE.Forms.InputMethod it in this.ip.InputMethods)
        {

            // When several methods share the name, the last of them becomes current.
            if (it.Name == sitem) this.ip.CurrentInputMethod = it;
        }
    }
}
