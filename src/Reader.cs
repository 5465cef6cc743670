/*
 * Runs a GPS tracker window that polls an NMEA receiver on a serial port once a second and turns
 * what it reads into positions, satellite data and saved tracks. The constructor builds the menus,
 * lays out the labels and a central panel for landscape or portrait screens, reads TrackerIni.ini
 * and a language menu file, opens the port and then enters Application.Run itself. On each timer
 * tick, run reads the raw characters and feeds them one by one through the processNMEA state
 * machine, which hands complete sentences to the GPRMC, GPGGA, GPGSV and GPGSA parsers. The parsed
 * values then drive the views, the reference-point label and the periodic file saves. Much of the
 * state lives in public static fields shared with the view controls, such as gprmc, the scale
 * numbers, RefPoints, mainPanel and the labels.
 */
using System;
using System.Collections;
using System.IO.Ports;
using System.Windows.Forms;
using System.IO;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Drawing;

/// <summary>
/// Acts as the only window and as the controller: it owns the serial port, the parser state and the
/// whole menu tree, and its constructor does not return until the window closes.
/// </summary>
public class Reader : Form
{
    [DllImport("Coredll", EntryPoint = "SystemIdleTimerReset")]
    public extern static void SystemIdleTimerReset();
    /// <summary>
    /// Invariant culture for numbers: parseDouble, dPad and IniParameter use it, so the ini files
    /// always carry '.' as the decimal point whatever the device locale is.
    /// </summary>
    public static IFormatProvider cF = CultureInfo.CreateSpecificCulture("en-us");
    /// <summary>
    /// Loaded from ini field 6 and written back by IniParameter.
    /// </summary>
    public static int UTCOffset = 1;
    public static string Language = "eng";
    /// <summary>
    /// Incremented on every tick while a port object exists, including ticks whose read fails; run
    /// uses it modulo 15 for geoPoint refreshes and modulo SaveInterval for interval saves.
    /// </summary>
    public static long TrackCount = 0;
    /// <summary>
    /// Tick counter used by updateTimeDisplay; it runs up to 60 while positions arrive and is then
    /// reset together with utcMillis.
    /// </summary>
    public static long SatsFixedCount = 0;
    public static int TrackModulo = 3;
    /// <summary>
    /// Ini fields 8 and 9; they are parsed with the en-us culture and written back with three
    /// decimals.
    /// </summary>
    public static double SchwelleDeltaWeg = 0.005;
    public static double SchwelleWegZeit = 100.0;
    /// <summary>
    /// Number of timer ticks between IntervalSaveFiles calls; at the 1000 ms interval, 300 ticks is
    /// about five minutes. readTrackerIni only replaces it with values above 30.
    /// </summary>
    public static int SaveInterval = 300;
    /// <summary>
    /// Switched by the TrackStop and TrackGo items; in this class it only picks the colour of
    /// GmtDateTimeL when the port opens, and it is saved as ini field 10.
    /// </summary>
    public static bool TrackingOn = true;
    /// <summary>
    /// While true, run echoes every raw read to traceBox and updateTimeDisplay wraps the time text
    /// in ':' or '.' markers.
    /// </summary>
    public static bool DebugOn = false;
    /// <summary>
    /// Incremented for every '$' in the raw input and decremented for each sentence whose checksum
    /// matches, so it holds the number of sentences that were started but not verified.
    /// </summary>
    public static int NmeaRecCount = 0;
    public static int DTStringIndex = 9;
    /// <summary>
    /// Consecutive failures, shared by read failures in run and open failures in connect; a
    /// successful read or open resets it to 0.
    /// </summary>
    private int TryFileOpenCount = 0;
    /// <summary>
    /// Number of satellite slots that run walks each tick, so gpgsv.satellites and gpgsa.usedSV
    /// need at least this many entries.
    /// </summary>
    public const int MAX_SATTELITES = 52;

    /// <summary>
    /// Index of the view now in mainPanel (0 to 8), set by each show handler; it is static so
    /// IniParameter can save it, and the constructor restores it through changeLayout.
    /// </summary>
    private static int cIndex = 0;
    /// <summary>
    /// An address field that reaches 10 characters abandons the sentence and returns the parser to
    /// IDLE.
    /// </summary>
    private const int MAX_COMMAND_LENGTH = 10;
    /// <summary>
    /// Cap on a sentence's data field; the layout code also uses it as a divisor of 100 for
    /// percentages and margins.
    /// </summary>
    private const int MAX_DATA_LENGTH = 100;

    /// <summary>
    /// Null until the first connect; while it is null, run does nothing.
    /// </summary>
    private SerialPort serialPort;//System.IO.Ports

    /// <summary>
    /// The views are shown in mainPanel one set at a time by the show handlers, and the constructor
    /// sizes all of them to the panel.
    /// </summary>
    private SummaryControl summary;
    private SatelliteTrackingControl satelliteTrack = new SatelliteTrackingControl();
    private RouteTrackingControl routeTrack = null;
    private SignalTrackingControl signalTrack = new SignalTrackingControl();
    private RefPointControl refPoint = null;
    private GeoPointControl geoPoint = null;
    private CourseTrackingControl courseTrack = new CourseTrackingControl();

    /// <summary>
    /// Static so other classes can log; it is created in the constructor before connect, which
    /// writes to it.
    /// </summary>
    public static DebugAndTrace traceBox;
    public SendSmsControl ssc = null;
    public static TachoControl tacho;

    /// <summary>
    /// changeLayout rejects any id above this value and keeps the current view.
    /// </summary>
    private int cIndexMax = 7;
    private Form1 preventSleep;

    /// <summary>
    /// Filled from GPRMC sentences; when filtering is on, run overwrites its position, course and
    /// speed with the smoothed values, so every later reader, such as createRefPoint, sees those.
    /// </summary>
    public static GPRMCSentence gprmc = new GPRMCSentence();
    /// <summary>
    /// gpgga supplies quality, altitude and a fallback time; each tick, gpgsa's usedSV flags are
    /// copied into gpgsv's satellite list.
    /// </summary>
    private GPGGASentence gpgga   = new GPGGASentence();
    private GPGSVSentence gpgsv   = new GPGSVSentence();
    private GPGSASentence gpgsa   = new GPGSASentence();
    /// <summary>
    /// run passes each valid position to f.setParameter and then reads the results back from the
    /// static Filter members.
    /// </summary>
    private Filter        f       = new Filter(3);

    /// <summary>
    /// Parser state, kept across ticks so a sentence split between two reads is still assembled. It
    /// starts in COMMAND, so the first characters received form an address field until a ',' or '*'
    /// or the length cap moves it on.
    /// </summary>
    private int state = (int)NMEA_PROCESSING.COMMAND;
    private string command = "";
    private string data = "";
    /// <summary>
    /// Running XOR of every character after '$' up to the '*'; it is compared with the two hex
    /// digits that follow.
    /// </summary>
    private int checksum=0;
    private int receivedChecksum;

    /// <summary>
    /// Set when the primary screen is wider than it is tall; it selects the two-column layout and
    /// the multi-line label formats.
    /// </summary>
    public static bool LandScape = false;

    private MainMenu mainMenu = new MainMenu();
    private MenuItem menuExit = new MenuItem();
    /// <summary>
    /// Dialog texts are ';'-separated: part 0 is the caption and part 1 the question, and the GPS
    /// messages also use parts 2 and 3. SmartPhoneMnu replaces these with the lines of the language
    /// file.
    /// </summary>
    private string menuSaveMessage = "Exit; Save Ini- and Track File ?";
    private string menuExitMessage = "Exit; Ende Tracker ?";
    private string menuResetTrackMessage = "Track; Delete ?";
    public string menuBackupMessage = "Backup; TrackerIni; sav; ueberschreiben ?";
    public string menuGpsConMessage = "GPS;Connect an COM; nicht gelungen.;Erneut probieren ?";
    public string menuGpsRecMessage = "GPS;Empfang an COM; nicht gelungen.;Erneut probieren ?";

    private MenuItem menuSky   = new MenuItem();
    private MenuItem menuSignal= new MenuItem();
    private MenuItem menuTacho = new MenuItem();

    private MenuItem menuCourse     = new MenuItem();
    private MenuItem menuShowCourse = new MenuItem();
    private MenuItem menuNorthDir   = new MenuItem();
    private MenuItem menuCourseDir  = new MenuItem();
    private MenuItem menuToMainFromCourse  = new MenuItem();

    private MenuItem menuItem2     = new MenuItem();
    private MenuItem menuConCom    = new MenuItem();
    private MenuItem menuDisCom    = new MenuItem();

    private MenuItem menuTrack      = new MenuItem();
    private MenuItem menuShowTrack  = new MenuItem();
    private MenuItem menuRecenter   = new MenuItem();
    private MenuItem menuScalePlus  = new MenuItem();
    private MenuItem menuScaleMinus = new MenuItem();
    /// <summary>
    /// Prefixes to which the current scale number is appended in the menu text; SmartPhoneMnu
    /// replaces them with the words from the language file.
    /// </summary>
    private string menuScalePlusRem = "ScalePlus ";
    private string menuScaleMinRem = "ScaleMin ";
    private MenuItem menuResetTrack = new MenuItem();
    private MenuItem menuRenewTrack = new MenuItem();
    private MenuItem menuSaveTrack  = new MenuItem();
    private MenuItem menuLoadTrack  = new MenuItem();
    private MenuItem menuToMainFromTrack  = new MenuItem();

    private MenuItem menuGeo          = new MenuItem();
    private MenuItem menuShowGeo      = new MenuItem();
    private MenuItem menuGeoScaleUp   = new MenuItem();
    private MenuItem menuGeoScaleDown = new MenuItem();
    private MenuItem menuGeoRefPoPlus = new MenuItem();
    private MenuItem menuGeoRefPoMinus= new MenuItem();
    private MenuItem menuGeoReset     = new MenuItem();
    private MenuItem menuGeoSumTrack  = new MenuItem();
    private MenuItem menuGeoLoadTrack  = new MenuItem();
    private string   menuGeoScaleDownRem = "GeoScaleDown ";
    private string   menuGeoScaleUpRem   = "GeoScaleUp ";
    private MenuItem menuToMainFromGeo  = new MenuItem();

    private MenuItem menuRefPoints        = new MenuItem();
    private MenuItem menuShowRefPoints    = new MenuItem();
    private MenuItem menuRefPoPlus        = new MenuItem();
    private MenuItem menuRefPoMinus       = new MenuItem();
    private MenuItem menuRefPoStart       = new MenuItem();
    private MenuItem menuRefPoMiddle      = new MenuItem();
    string menuRefPoPlusRem = "RefPoUp ";
    string menuRefPoMinRem = "RefPoDown ";
    private MenuItem menuCreateRefPoint   = new MenuItem();
    private MenuItem menuDeleteRefPoint   = new MenuItem();
    private MenuItem menuSaveRefPoints    = new MenuItem();
    private MenuItem menuDistanceRefPoints = new MenuItem();
    private MenuItem menuToMainFromRef    = new MenuItem();

    private MenuItem menuSms           = new MenuItem();
    private MenuItem menuShowSms       = new MenuItem();
    private MenuItem menuSendSms       = new MenuItem();
    private MenuItem menuSuccSms       = new MenuItem();
    private MenuItem menuPredSms       = new MenuItem();
    private MenuItem menuReadSms       = new MenuItem();
    private MenuItem menuToMainFromSms = new MenuItem();

    private MenuItem menuSpecial    = new MenuItem();
    private MenuItem menuGoExitAndSave = new MenuItem();
    private MenuItem menuGoExitNoSave = new MenuItem();
    private MenuItem menuGoRed = new MenuItem();
    private MenuItem menuGoGreen = new MenuItem();
    private MenuItem menuDebugOn = new MenuItem();
    private MenuItem menuDebugOff = new MenuItem();

    /// <summary>
    /// The background colour of GmtDateTimeL shows the state: LightGreen for an open port with
    /// tracking on, White for tracking off, DeepPink for a failed open, and LightBlue after
    /// repeated read failures closed the port.
    /// </summary>
    public static Label GmtDateTimeL = new Label();	 //GmtDateTime
    public static Label TachoL = new Label();      //Way / Dist
    private Label copyL = new Label();               //CopyRight und Hinweise;

    private static Label RefPoL = new Label();     //Dist zum Ref-Point

    /// <summary>
    /// Track and geo scale steps; see incScaleNumber for how they move. Both are at least 1 after
    /// any set or decrement.
    /// </summary>
    public static int ScaleNumber = 4;
    public static int GeoScaleNumber = 4;
    /// <summary>
    /// 1-based position in RefPoints of the selected reference point; getRefPoint wraps it into
    /// range.
    /// </summary>
    public static int RefPoNumber = 1;
    /// <summary>
    /// Number of reference points; readTrackerIni, createRefPoint and delRefPoint keep it in step
    /// with RefPoints.Count.
    /// </summary>
    private int RefPoMax = 1;
    /// <summary>
    /// Maximum number of characters in RefPoL's text; an ini value of 1 is turned into 24.
    /// </summary>
    public static int RefPoTextLn = -1;
    /// <summary>
    /// Shown by setRefPointText as RefPoDistance/1000 km and as RefPoAngle truncated to whole
    /// degrees.
    /// </summary>
    public static double RefPoDistance = 0.0;
    public static double RefPoAngle = 0.0;
    public static double WayDistance = 0.0;
    public static double speed_kmh = 0.0;
    public static bool ShowNorth = true;

    public static Panel mainPanel = new Panel();

    /// <summary>
    /// ScreenW and ScreenH are the area the layout is computed from; in landscape, ScreenW is half
    /// the window width.
    /// </summary>
    public static int ScreenW, ScreenH, PrimaryScreenW, PrimaryScreenH;
    public static GeoLocation lastLocation = null;
    /// <summary>
    /// Currently selected reference point; homeLocation takes its place when RefPoints has nothing
    /// at the requested position.
    /// </summary>
    public static GeoLocation refPointLocation = null;
    public static GeoLocation homeLocation = null;
    /// <summary>
    /// Date in milliseconds of the last position built in run; updateTimeDisplay treats a nonzero
    /// value as a position received since its last reset.
    /// </summary>
    public static long utcMillis = 0;
    public static ArrayList RefPoints = new ArrayList();
    /// <summary>
    /// Ticks every 1000 ms into run; it is enabled only once connect has opened the port and
    /// disabled again on disconnect or after failures.
    /// </summary>
    private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

    public static double earthradius = 6410000.0;

    /// <summary>
    /// Defaults that ini fields 0 and 1 overwrite; connect builds the port name from comPort, for
    /// example 7 gives "COM7".
    /// </summary>
    public static int comPort = 7;  
    public static int comBaud = 4800;  
    /// <summary>
    /// Directory prefix for every file read or written, set by getTrackerPath inside
    /// readTrackerIni; SmartPhoneMnu and the writers rely on it being set first.
    /// </summary>
    public static string wptpath;
    public static string menuSmsSendMessage = "SMS; Send to?";
    public static string menuSmsContinueMessage = "SMS; Continue ?";
    public static string menuSmsCantSendMessage = "SMS; CantSend ?";
    public static string menuSmsHelloMessage = "SMS; Hello";
    public static string menuRenewTrackMessage ="Track; 1; 2; 3; 4;;;;;;;Renew ?";
/// <summary>
/// Builds the whole UI and then runs the message loop itself, so the constructor only returns after
/// the window closes.
/// </summary>
public Reader()
    {
        System.Windows.Forms.CheckBox c = new System.Windows.Forms.CheckBox();
        c.Checked = true;

        // The timer starts disabled, and connect enables it only after the port opens, so run
        // never ticks before a port object exists.
        this.timer.Interval = 1000;
        this.timer.Enabled = false;
        this.timer.Tick += new System.EventHandler(this.run);

        menuExit.Text = "! Exit !";
        menuSignal.Text = "SignalView";
        menuSky.Text = "SatelliteView";
        menuTacho.Text = "Tacho";

        menuTrack.Text = "TrackView";
        menuShowTrack.Text = "showTrack";

        menuCourse.Text = "CourseView";
        menuShowCourse.Text = "showCourse";
        menuNorthDir.Text = "NorthDir";
        menuCourseDir.Text = "CourseDir";
        menuToMainFromCourse.Text = "MainMenu";
        menuDebugOn.Text = "DebugOn";
        menuDebugOff.Text = "DebugOff";
        menuSignal.Click += new EventHandler(showSignal_Click);
        menuSky.Click += new EventHandler(showSky_Click);
        menuTacho.Click += new EventHandler(showTacho_Click);
        menuDebugOn.Click += new EventHandler(showDebugOn_Click);
        menuRefPoints.Click += new EventHandler(showRefPoints_Click);
        menuCourse.Click += new EventHandler(showCourse_Click);
        menuTrack.Click += new EventHandler(showTrack_Click);
        menuGeo.Click += new EventHandler(showGeo_Click);
        menuSms.Click += new EventHandler(showSendSms_Click);
        // All five back-to-main items share one handler, which rebuilds the main menu bar.
        menuToMainFromCourse.Click += new EventHandler(backToMain_Click);
        menuToMainFromTrack.Click += new EventHandler(backToMain_Click);
        menuToMainFromGeo.Click += new EventHandler(backToMain_Click);
        menuToMainFromRef.Click += new EventHandler(backToMain_Click);
        menuToMainFromSms.Click += new EventHandler(backToMain_Click);
        menuExit.Click += new EventHandler(exit_Click);
        menuDebugOff.Click += new EventHandler(debugOff_Click);
        menuNorthDir.Click += new EventHandler(northDir_Click);
        menuCourseDir.Click += new EventHandler(courseDir_Click);

        menuItem2.Text = "MainMenu";
        menuConCom.Text = "ConCom";
        menuDisCom.Text = "DisCom";

        menuResetTrack.Text = "ResetWay";
	    menuRenewTrack.Text = "RenewWayLen";
        menuDisCom.Text = "DisCom";
        menuRecenter.Text = "ReCenter";
        menuScalePlus.Text = "ScalePlus";
        menuScaleMinus.Text = "ScaleMinus";
        menuSaveTrack.Text = "SaveTrack";
        menuLoadTrack.Text = "LoadTrack";
        menuToMainFromTrack.Text = "MainMenu";

        menuRefPoints.Text = "RefPoints";
        menuShowRefPoints.Text = "showRefPoints";
        menuRefPoPlus.Text = "Succ ";
        menuRefPoMinus.Text = "Pred ";
        menuRefPoStart.Text = "Start";
        menuRefPoMiddle.Text = "Middle";
        menuCreateRefPoint.Text = "Create";
        menuDeleteRefPoint.Text = "Delete";
        menuSaveRefPoints.Text = "SaveRefPoints";
        menuDistanceRefPoints.Text = "showDistance";
        menuToMainFromRef.Text = "MainMenu";

        menuSms.Text = "Sms";
        menuShowSms.Text = "showSms";
        menuSendSms.Text = "sendSms";
        menuSuccSms.Text = "succSms";
        menuPredSms.Text = "predSms";
        menuReadSms.Text = "readSms";
        menuToMainFromSms.Text = "mainMenu";
        menuShowSms.Click += new EventHandler(showSendSms_Click);
        menuSendSms.Click += new EventHandler(sendSms_Click);
        menuSuccSms.Click += new EventHandler(succSms_Click);
        menuPredSms.Click += new EventHandler(predSms_Click);
        menuReadSms.Click += new EventHandler(readSms_Click);
        menuDisCom.Click += new EventHandler(disconnectPort_Click);
        menuConCom.Click += new EventHandler(connectPort_Click);
        menuResetTrack.Click += new EventHandler(resetTrack_Click);
	    menuRenewTrack.Click += new EventHandler(renewTrack_Click);
        menuRecenter.Click += new EventHandler(reCenter_Click);
        menuScalePlus.Click += new EventHandler(scalePlus_Click);
        menuScaleMinus.Click += new EventHandler(scaleMinus_Click);
        menuRefPoPlus.Click += new EventHandler(refPoPlus_Click);
        menuRefPoMinus.Click += new EventHandler(refPoMinus_Click);
        menuRefPoStart.Click += new EventHandler(refPoStart_Click);
        menuRefPoMiddle.Click += new EventHandler(refPoMiddle_Click);
        menuCreateRefPoint.Click += new EventHandler(createRefPoint_Click);
        menuDeleteRefPoint.Click += new EventHandler(deleteRefPoint_Click);
        menuSaveRefPoints.Click += new EventHandler(saveRefPoints_Click);
        menuDistanceRefPoints.Click += new EventHandler(DistanceRefPoints_Click);
        menuSaveTrack.Click += new EventHandler(saveTrack_Click);
        menuLoadTrack.Click += new EventHandler(loadTrack_Click);

        menuGeo.Text = "GeoPoints";
        menuShowGeo.Text = "showGeoPoints";
        menuGeoScaleUp.Text = "GeoScaleUp";
        menuGeoScaleDown.Text = "GeoScaleDown";
        string t = menuGeoScaleDown.Text;
        string x = menuGeoScaleUp.Text;
        menuGeoRefPoPlus.Text  = menuRefPoPlus.Text;
        menuGeoRefPoMinus.Text = menuRefPoMinus.Text;
        menuGeoReset.Text = "GeoReset";
        menuGeoSumTrack.Text = "GeoSumTrack";
        menuGeoLoadTrack.Text = "GeoLoadTrack";
        menuToMainFromGeo.Text = "MainMenu";
        menuGeoScaleUp.Click += new EventHandler(geoScaleUp_Click);
        menuGeoScaleDown.Click += new EventHandler(geoScaleDown_Click);
        menuGeoRefPoPlus.Click += new EventHandler(refPoPlus_Click);
        menuGeoRefPoMinus.Click += new EventHandler(refPoMinus_Click);
        menuGeoReset.Click += new EventHandler(geoReset_Click);
        menuGeoSumTrack.Click += new EventHandler(geoSumTrack_Click);
        menuGeoLoadTrack.Click += new EventHandler(geoLoadTrack_Click);

        menuSpecial.Text = "Special";
        menuGoExitAndSave.Text = "GoExit+Save";
        menuGoExitNoSave.Text = "GoExit-NoSave";
        menuGoExitAndSave.Click += new EventHandler(goExitAndSave_Click);
        menuGoExitNoSave.Click += new EventHandler(goExitNoSave_Click);
        menuGoRed.Text = "TrackStop";
        menuGoGreen.Text = "TrackGo";
        menuGoRed.Click += new EventHandler(goRed_Click);
        menuGoGreen.Click += new EventHandler(goGreen_Click);

        // The Special submenu is filled once here; mainMenuItemsAdd then builds the bar with Exit
        // in slot 0 and the main submenu in slot 1, which the view handlers later replace.
        menuSpecialItemsAdd();
	    mainMenuItemsAdd();

        PrimaryScreenW = Screen.PrimaryScreen.Bounds.Width;
        PrimaryScreenH = Screen.PrimaryScreen.Bounds.Height;
        // Screens wider than 800 px are laid out as a fixed 484x322 window.
        if(PrimaryScreenW > 800)
        {
            PrimaryScreenW = 484;
            PrimaryScreenH = 322;                           
        }
        else
        {
            ScreenW = PrimaryScreenW;
            ScreenH = PrimaryScreenH;
        }

        // Landscape splits the window: the left half holds the panel and the right half the
        // labels. For example, 320x240 gives ScreenW 160 and ScreenH 240.
        if(PrimaryScreenW > PrimaryScreenH)
        {   LandScape = true;
            ScreenW = PrimaryScreenW/2;
            ScreenH = PrimaryScreenH;
        }
        // The client height is 85% of the primary height; for example, 240 becomes 204.
        ClientSize = new System.Drawing.Size(PrimaryScreenW, PrimaryScreenH*85/MAX_DATA_LENGTH);

        if (ScreenW > 480) this.Font = new Font("Microsoft Sans Serif", 24, FontStyle.Bold);
        else if (ScreenW > 240) this.Font = new Font("Microsoft Sans Serif", 12, FontStyle.Regular);
        else this.Font = new Font("Microsoft Sans Serif", 11, FontStyle.Bold);

        string vBetriebss = Environment.OSVersion.Version.ToString();
        
        copyL.Text  = Version.VersionsDatum;
        copyL.Text += Version.VersionsOs;
        copyL.Text += Version.VersionsHinweis;
        copyL.Text+=",WM"+vBetriebss.Substring(0,3)+",Res:"+ScreenW.ToString()+"x"+ScreenH.ToString();
        // ym is a margin unit of 1% of ScreenW (240 gives 2), and smlH is one label row of
        // ScreenH/15 (320 gives 21).
        int ym = ScreenW/MAX_DATA_LENGTH;
        int smlH = ScreenH/15;
        int smlW = (ScreenW-2*ym)/4;
        int MrgnP = mainPanel.Size.Width/50;
        if(LandScape == true)
        {
        // Landscape uses finer rows of ScreenH/40, because the right-hand labels are stacked
        // several rows tall.
        smlH = ScreenH/40;

        // x0 is the left column, holding the panel; x1 starts the right column just past its
        // ScreenW width.
        int smlX = ScreenW;
        int x0 = ym;
        int x1 = x0+smlX;
        GmtDateTimeL.Location = new System.Drawing.Point(x1+ym, 4*ym);
        GmtDateTimeL.Size = new System.Drawing.Size(smlX-2*ym,6*smlH+ym);
        GmtDateTimeL.TextAlign = ContentAlignment.TopCenter;
        this.Font = new Font("Microsoft Sans Serif", 12, FontStyle.Bold);
        GmtDateTimeL.Font = this.Font;
        // Local time with a four-digit year stands here until the first tick replaces it through
        // updateTimeDisplay.
        string s = System.DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
        GmtDateTimeL.Text = s;
        GmtDateTimeL.BackColor = Color.White;

        mainPanel.Location = new System.Drawing.Point(x0, 2*ym);
        // The panel takes 31/40 of the height in landscape.
        mainPanel.Size = new System.Drawing.Size(smlX, ScreenH*31/40);
        mainPanel.BackColor = Color.Gray;

        // Each right-column label is placed below the previous one plus a gap of a few ym, so the
        // order of these blocks matters.
        copyL.Location = new System.Drawing.Point(x1, GmtDateTimeL.Location.Y+GmtDateTimeL.Height+2*ym);
	unchecked{ copyL.Size = new System.Drawing.Size(smlX,2*smlH/2+2);}
        copyL.TextAlign = ContentAlignment.TopCenter;
        if(ScreenW > 480) copyL.Font = new Font("Microsoft Sans Serif", 12, FontStyle.Regular);
        else              copyL.Font = new Font("Microsoft Sans Serif", 5, FontStyle.Regular);
        copyL.BackColor = Color.LightGray;

        TachoL.Location = new System.Drawing.Point(x1, copyL.Location.Y+copyL.Height+4*ym);
        TachoL.Size = new System.Drawing.Size(smlX,11*smlH - ym);
        TachoL.TextAlign = ContentAlignment.TopCenter;
        TachoL.Font = new Font("Microsoft Sans Serif", 12, FontStyle.Bold);
        TachoL.BackColor = Color.LightBlue;
	    // The initial format is wrapped in a try, and any failure is reported in a dialog instead
	    // of ending the constructor.
	    try
	    {
	        {   TachoL.Text = String.Format("{0:0000.00} km\n {1:000}°\n {2:000.0} kmh",0.0,0,0.0);}
	    }
	    catch(Exception e)
	    {
	        {   MessageBox.Show("Error r, String.Format(.., ): " + e.ToString());}
	    }

        RefPoL.Location = new System.Drawing.Point(x1, TachoL.Location.Y+TachoL.Height+3*ym);
        RefPoL.Size = new System.Drawing.Size(smlX,11*smlH - ym);
        RefPoL.TextAlign = ContentAlignment.TopCenter;
        RefPoL.Font = TachoL.Font;
        RefPoL.BackColor = Color.LightGreen;
        {   RefPoL.Text = String.Format("{0:0000.00} km\n {1:000}°\n ",0.0,0) + ("Ref Point Na");}
        }
        else
        {
        GmtDateTimeL.Location = new System.Drawing.Point(ym, ym);
        GmtDateTimeL.Size = new System.Drawing.Size(ScreenW-2*ym, smlH);
        GmtDateTimeL.TextAlign = ContentAlignment.TopCenter;
        GmtDateTimeL.Font = this.Font;
        GmtDateTimeL.Text = System.DateTime.Now.ToString("dd.MM.yy HH:mm:ss");
        GmtDateTimeL.BackColor = Color.White;

        mainPanel.Location = new System.Drawing.Point(ym, GmtDateTimeL.Location.Y+GmtDateTimeL.Size.Height+ym);
        // Panel height is two thirds of ScreenH minus one row and two margins; for example, 320
        // with smlH 21 and ym 2 gives 213-21-4 = 188.
        mainPanel.Size = new System.Drawing.Size(ScreenW-2*ym, ScreenH*2/3-smlH-2*ym);
        mainPanel.BackColor = Color.Gray;

        copyL.Location = new System.Drawing.Point(ym, mainPanel.Location.Y+mainPanel.Height);
        copyL.Size = new System.Drawing.Size(4*smlW, smlH/2+2);
        if(ScreenW > 480) copyL.Font = new Font("Microsoft Sans Serif", 12, FontStyle.Regular);
        else              copyL.Font = new Font("Microsoft Sans Serif", 7, FontStyle.Regular);
        copyL.BackColor = Color.LightGray;

        TachoL.Location = new System.Drawing.Point(0, mainPanel.Location.Y+mainPanel.Height+copyL.Size.Height);
        TachoL.Size = new System.Drawing.Size(ScreenW, smlH);
        TachoL.Font = GmtDateTimeL.Font;
        TachoL.BackColor = Color.White;
        TachoL.Text = String.Format("{0:0000.00} km {1:000}° {2:000.0} kmh",0.0,0,0.0);

        RefPoL.Location = new System.Drawing.Point(0, TachoL.Location.Y+TachoL.Height);
        RefPoL.Size = new System.Drawing.Size(ScreenW, smlH);
        RefPoL.Font = TachoL.Font;
        RefPoL.BackColor = Color.White;
        RefPoL.Text = String.Format("{0:0000.00} km {1:000}° ",0.0,0) + "RefPoInit000000";
        }

        // Fixed location that setRefPoint falls back to when no stored reference point matches.
        homeLocation = new GeoLocation("home", 52.5, 13.3, 50.0, "1102011200");

		   // Views fill the panel inside an MrgnP margin, except signalTrack, which takes the top
		   // third, and summary, which sits below it.
		   satelliteTrack.Size = new Size(mainPanel.Size.Width-2*MrgnP, mainPanel.Size.Height-2*MrgnP);
		   satelliteTrack.Location = new Point(MrgnP, MrgnP);

           signalTrack.Size = new System.Drawing.Size(mainPanel.Size.Width-2*MrgnP, mainPanel.Size.Height/3-2*MrgnP);
           signalTrack.Location = new System.Drawing.Point(MrgnP, MrgnP);

	       summary = new SummaryControl(mainPanel.Size.Width - 2*MrgnP, mainPanel.Size.Height*2/3 - MrgnP);
	       summary.Location = new System.Drawing.Point(MrgnP, signalTrack.Size.Height + 2 * MrgnP);

           tacho = new TachoControl(mainPanel.Size.Width-2*MrgnP, mainPanel.Size.Height-2*MrgnP);
           tacho.Location = new System.Drawing.Point(MrgnP, MrgnP);

           courseTrack.Size = new System.Drawing.Size(mainPanel.Size.Width-2*MrgnP, mainPanel.Size.Height-2*MrgnP);
           courseTrack.Location = new System.Drawing.Point(MrgnP, MrgnP);

           routeTrack = new RouteTrackingControl(this);
           routeTrack.Size = new System.Drawing.Size(mainPanel.Size.Width-2*MrgnP, mainPanel.Size.Height-2*MrgnP);
           routeTrack.Location = new System.Drawing.Point(MrgnP, MrgnP);

           geoPoint = new GeoPointControl(this);
           geoPoint.Size = new System.Drawing.Size(mainPanel.Size.Width-2*MrgnP, mainPanel.Size.Height-2*MrgnP);
           geoPoint.Location = new System.Drawing.Point(MrgnP, MrgnP);

           refPoint = new RefPointControl(mainPanel.Size.Width-2*MrgnP, mainPanel.Size.Height-2*MrgnP);
           refPoint.Location = new System.Drawing.Point(MrgnP, MrgnP);

           ssc = new SendSmsControl(this, mainPanel.Size.Width-2*MrgnP, mainPanel.Size.Height-2*MrgnP);
           ssc.Location = new System.Drawing.Point(MrgnP, MrgnP);

           traceBox = new DebugAndTrace(mainPanel.Size.Width-2*MrgnP, mainPanel.Size.Height-2*MrgnP);

            preventSleep = new Form1();
		this.Controls.Add( GmtDateTimeL);
		this.Controls.Add( mainPanel);
        this.Controls.Add(copyL);
        this.Controls.Add(TachoL);
        this.Controls.Add(RefPoL);
		Menu = mainMenu;
		this.Text = "TrackGIn";
		this.Name = "Reader";

        // Must run before SmartPhoneMnu, because it sets wptpath and Language, which together name
        // the menu file.
        readTrackerIni();

        Label jk = copyL;    
        jk.Text += ",Com"+comPort.ToString();

        SmartPhoneMnu();
        // Applies the loaded scale and reference point so the menu texts and RefPoL show them from
        // the start.
        setScaleNumber(ScaleNumber);
        setRefPoint(RefPoNumber);

        // The port opens before the window is shown, so any retry dialogs from connect appear
        // first.
        connect(comPort,true);
        // Restores the view saved as ini field 13; an out-of-range value keeps cIndex as it is.
        cIndex = changeLayout(cIndex);
        // Blocks here running the message loop until Application.Exit.
        Application.Run(this);
    }

    protected override void Dispose( bool disposing )
    {
        base.Dispose (disposing);
    }
    /// <summary>
    /// Left-pads by prefixing ten zeros and keeping the last cols characters; failures are logged
    /// to traceBox, and whatever s holds at that moment is returned.
    /// </summary>
    public string dPad(double d, int cols, int dec)
    {
        string s = null;
        try
        {   string f = "%3."+dec.ToString()+"f";
            s = String.Format(cF, f,d);
            s = "0000000000"+s;
            s = s.Substring(s.Length - cols);
        }
        catch(Exception e)
        {   traceBox.update("Error r, dPad:"+e.ToString());}
        return s;
    }  
    /// <summary>
    /// Puts the sign first, then the last f digits of the zero-padded absolute value; for example,
    /// -42 with f 4 gives "-0042", 42 gives " 0042", and 12345 with f 3 gives " 345".
    /// </summary>
    public string iSPad(int ii, int f)
    {
        string s0 = " ";
        string s = null;  
        if(ii<0) {s0 = "-"; ii = -ii;}
        s = "0000000"+ii.ToString();
        return s0+s.Substring(s.Length - f);
    }  
    /// <summary>
    /// Zero-pads to width f by keeping the last f characters; for example, iPad(7,2) gives "07".
    /// Larger numbers lose their leading digits.
    /// </summary>
    public string iPad(int i, int f)
    {
        string s = null;
        try
        {
            s = "0000000000"+i.ToString();
            s = s.Substring(s.Length - f);
        }
        catch(Exception e)
        {   traceBox.update("Error r, iPad:"+e.ToString());
        }
        return s;
    }
	/// <summary>
	/// Clears every view submenu first, because the view handlers' add methods append without
	/// clearing; the bar then holds Exit at index 0 and the main submenu at index 1.
	/// </summary>
	private void mainMenuItemsAdd()
	{
		this.mainMenu.MenuItems.Clear();
        menuItem2.MenuItems.Clear();
        menuRefPoints.MenuItems.Clear();
        menuCourse.MenuItems.Clear();
        menuTrack.MenuItems.Clear();
        menuGeo.MenuItems.Clear();
        menuSms.MenuItems.Clear();

        this.menuItem2.MenuItems.Add(this.menuRefPoints);
		this.menuItem2.MenuItems.Add(this.menuSignal);
		this.menuItem2.MenuItems.Add(this.menuSky);
		this.menuItem2.MenuItems.Add(this.menuCourse);
		this.menuItem2.MenuItems.Add(this.menuTrack);
		this.menuItem2.MenuItems.Add(this.menuGeo);
        this.menuItem2.MenuItems.Add(this.menuSms);
        this.menuItem2.MenuItems.Add(this.menuTacho);
        this.menuItem2.MenuItems.Add(this.menuSpecial);
        this.mainMenu.MenuItems.Add(this.menuExit);
		this.mainMenu.MenuItems.Add(this.menuItem2);
	}
	/// <summary>
	/// Swaps whatever occupies slot 1 for the main submenu.
	/// </summary>
	private void mainMenuItems2Add()
	{
		this.mainMenu.MenuItems.RemoveAt(1);
        this.mainMenu.MenuItems.Add(this.menuItem2);
	}
	/// <summary>
	/// Each view submenu begins with its back-to-main item, followed by the view's actions in
	/// display order.
	/// </summary>
	private void menuRefPointsMenuItemsAdd()
    {
        this.menuRefPoints.MenuItems.Add(this.menuToMainFromRef);
        this.menuRefPoints.MenuItems.Add(this.menuRefPoMinus);
        this.menuRefPoints.MenuItems.Add(this.menuRefPoPlus);
        this.menuRefPoints.MenuItems.Add(this.menuRefPoStart);
        this.menuRefPoints.MenuItems.Add(this.menuRefPoMiddle);
        this.menuRefPoints.MenuItems.Add(this.menuCreateRefPoint);
        this.menuRefPoints.MenuItems.Add(this.menuDeleteRefPoint);
        this.menuRefPoints.MenuItems.Add(this.menuSaveRefPoints);
        this.menuRefPoints.MenuItems.Add(this.menuDistanceRefPoints);
	}
	private void menuCourseMenuItemsAdd()
	{
        this.menuCourse.MenuItems.Add(this.menuToMainFromCourse);
		this.menuCourse.MenuItems.Add(this.menuCourseDir);
		this.menuCourse.MenuItems.Add(this.menuNorthDir);
	}
	private void menuTrackMenuItemsAdd()
	{
        this.menuTrack.MenuItems.Add(this.menuToMainFromTrack);
		this.menuTrack.MenuItems.Add(this.menuScaleMinus);
        this.menuTrack.MenuItems.Add(this.menuScalePlus);
        this.menuTrack.MenuItems.Add(this.menuRecenter);
        this.menuTrack.MenuItems.Add(this.menuSaveTrack);
        this.menuTrack.MenuItems.Add(this.menuLoadTrack);
	    this.menuTrack.MenuItems.Add(this.menuRenewTrack);
		this.menuTrack.MenuItems.Add(this.menuResetTrack);
	}
	private void menuGeoMenuItemsAdd()
	{
        this.menuGeo.MenuItems.Add(this.menuToMainFromGeo);
        this.menuGeo.MenuItems.Add(this.menuGeoScaleDown);
        this.menuGeo.MenuItems.Add(this.menuGeoScaleUp);
        this.menuGeo.MenuItems.Add(this.menuGeoRefPoMinus);
        this.menuGeo.MenuItems.Add(this.menuGeoRefPoPlus);
        this.menuGeo.MenuItems.Add(this.menuGeoLoadTrack);
        this.menuGeo.MenuItems.Add(this.menuGeoSumTrack);
        this.menuGeo.MenuItems.Add(this.menuGeoReset);
	}
    private void menuSendSmsItemsAdd()
    {
        this.menuSms.MenuItems.Add(this.menuToMainFromSms);
        this.menuSms.MenuItems.Add(this.menuSendSms);
        this.menuSms.MenuItems.Add(this.menuSuccSms);
        this.menuSms.MenuItems.Add(this.menuPredSms);
        this.menuSms.MenuItems.Add(this.menuReadSms);
    }
    private void menuSpecialItemsAdd()
    {
        this.menuSpecial.MenuItems.Add(this.menuGoExitAndSave);
        this.menuSpecial.MenuItems.Add(this.menuGoExitNoSave);
        this.menuSpecial.MenuItems.Add(this.menuGoRed);
        this.menuSpecial.MenuItems.Add(this.menuGoGreen);
        this.menuSpecial.MenuItems.Add(this.menuDebugOn);
        this.menuSpecial.MenuItems.Add(this.menuDebugOff);
        this.menuSpecial.MenuItems.Add(this.menuConCom);
    }

    /// <summary>
    /// Local time as yyMMddHHmm, ten digits, used as a file-name stem and timestamp; createRefPoint
    /// takes characters 2 to 9, the MMddHHmm part.
    /// </summary>
    public static string RevDateString()
    {
        return System.DateTime.Now.Year.ToString("0000").Substring(2,2)+
        System.DateTime.Now.Month.ToString("00")+
        System.DateTime.Now.Day.ToString("00")+
                System.DateTime.Now.Hour.ToString("00")+System.DateTime.Now.Minute.ToString("00");
    }
    /// <summary>
    /// Converts milliseconds to HHmmss without wrapping at 24 h; for example, 3,723,000 ms is 3723
    /// s, which gives sec 3, mins 2, hours 1 and "010203". Hours of 100 or more keep only their
    /// last two digits.
    /// </summary>
    public string RevTimeString(long millis)
    {
       string s = null;
       long secs = millis/1000;
       int sec =   (int)secs             % 60;
       int mins =  (int)(secs/60)        % 60;
       int hours = (int)((secs/(60*60))        );
       s = iPad(hours,2)+iPad(mins,2)+iPad(sec,2);
       return s;
    }

    /// <summary>
    /// The track file names share the current date stem and differ only by the T or K suffix.
    /// </summary>
    private void writeIniAndTrackFiles()
    {
        string daten = RevDateString();
        routeTrack.writeTrackTrk(daten+"T");
        routeTrack.writeTrackKml(daten+"K");
        writeTrackerIni();
        writeParameter();
        writeRefPoints();

    }

	/// <summary>
	/// Asks two independent questions, both defaulting to No: whether to save, then whether to
	/// exit. Saving and then answering No leaves the app running.
	/// </summary>
	void exit_Click(Object sender, EventArgs e)
	{
		string[] titles = menuSaveMessage.Split(';');
		DialogResult res  = MessageBox.Show(titles[1].Trim(), titles[0].Trim(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
		if(res == DialogResult.Yes)
		{
            writeIniAndTrackFiles();
		}
		titles = menuExitMessage.Split(';');
		res  = MessageBox.Show(titles[1].Trim(), titles[0].Trim(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
		if(res == DialogResult.No) return;
		Application.Exit();
	}
	void goExitAndSave_Click(Object sender, EventArgs e)
	{
        writeIniAndTrackFiles();
		Application.Exit();
	}
	void goExitNoSave_Click(Object sender, EventArgs e)
	{
	    Application.Exit();
	}
	/// <summary>
	/// TrackStop only clears the flag and whitens the date label; run itself does not read
	/// TrackingOn.
	/// </summary>
	void goRed_Click(Object sender, EventArgs e)
	{
        GmtDateTimeL.BackColor = Color.White;
	    TrackingOn = false;
	}
	void goGreen_Click(Object sender, EventArgs e)
	{
        GmtDateTimeL.BackColor = Color.LightGreen;
		TrackingOn = true;
	}
    /// <summary>
    /// Calls a show handler directly with null sender and args, which those handlers never read.
    /// Ids outside 0 to cIndexMax return the current cIndex unchanged.
    /// </summary>
    private int changeLayout(int id)
    {
        object sender = null;
        EventArgs e = null;
        if(!(id >= 0 && id <= cIndexMax)) { return cIndex;}

        switch(id)
        {
            case 0:
                showSignal_Click(sender, e);
                return id;
            case 1:
                showSky_Click(sender, e);
                return id;
            case 2:
                showCourse_Click(sender, e);
                return id;
            case 3:
                showTrack_Click(sender, e);
                return id;
            case 4:
                showGeo_Click(sender, e);
                return id;
            case 5:
                showRefPoints_Click(sender, e);
                return id;
            case 6:
                showTacho_Click(sender, e);
                return id;
            case 7:
                showSendSms_Click(sender, e);
                return id;
            case 8:
                showDebugOn_Click(sender, e);
                return id;
            default:
                return cIndex;
        }
    }

    /// <summary>
    /// Each view handler replaces slot 1 of the bar with its own submenu, and RemoveAt(1) expects
    /// mainMenuItemsAdd to have built both slots. This one reuses the reference-point submenu.
    /// </summary>
    void showSignal_Click(Object sender, EventArgs e)
    {
        cIndex = 0;
        this.mainMenu.MenuItems.RemoveAt(1);
        this.menuRefPointsMenuItemsAdd();
        this.mainMenu.MenuItems.Add(this.menuRefPoints);

        mainPanel.Controls.Clear();
        mainPanel.Controls.Add(signalTrack);
        mainPanel.Controls.Add(summary);
        mainPanel.Refresh();
    }
    /// <summary>
    /// The Sky and Tacho views keep the full main menu and rebuild it.
    /// </summary>
    void showSky_Click(Object sender, EventArgs e)
    {
       cIndex = 1;
        this.mainMenuItemsAdd();

        mainPanel.Controls.Clear();
        mainPanel.Controls.Add(satelliteTrack);
        mainPanel.Refresh();
    }
    void showCourse_Click(Object sender, EventArgs e)
    {
        cIndex = 2;
        this.mainMenu.MenuItems.RemoveAt(1);
        this.menuCourseMenuItemsAdd();
        this.mainMenu.MenuItems.Add(this.menuCourse);

        mainPanel.Controls.Clear();
        mainPanel.Controls.Add(courseTrack);
        mainPanel.Refresh();
    }
    void showTrack_Click(Object sender, EventArgs e)
    {
        cIndex = 3;
        this.mainMenu.MenuItems.RemoveAt(1);
        this.menuTrackMenuItemsAdd();
        this.mainMenu.MenuItems.Add(this.menuTrack);

        mainPanel.Controls.Clear();
         mainPanel.Controls.Add(routeTrack);
        mainPanel.Refresh();
    }
    void showGeo_Click(Object sender, EventArgs e)
    {
        cIndex = 4;
        this.mainMenu.MenuItems.RemoveAt(1);
        this.menuGeoMenuItemsAdd();
        this.mainMenu.MenuItems.Add(this.menuGeo);
        // Any failure while switching to the geo view or refreshing it is swallowed, leaving the
        // panel as it is at that point.
        try
        {
        mainPanel.Controls.Clear();
        mainPanel.Controls.Add(geoPoint);
        if(mainPanel != null) mainPanel.Refresh();
        if(geoPoint != null) geoPoint.update();
        }
	        catch(Exception){}
	}
    void showRefPoints_Click(Object sender, EventArgs e)
    {
        cIndex = 5;
        // A guard that the other handlers lack; it is checked before removing slot 1.
        if(this.mainMenu.MenuItems.Count > 0) this.mainMenu.MenuItems.RemoveAt(1);
	    this.menuRefPointsMenuItemsAdd();
        this.mainMenu.MenuItems.Add(this.menuRefPoints);

        mainPanel.Controls.Clear();
        mainPanel.Controls.Add(refPoint);
        mainPanel.Refresh();
	    if(refPoint != null) refPoint.update(null);
    }
    void showTacho_Click(Object sender, EventArgs e)
    {
        cIndex = 6;
        this.mainMenuItemsAdd();

        mainPanel.Controls.Clear();
        mainPanel.Controls.Add(tacho);
        mainPanel.Refresh();
    }
    void showSendSms_Click(Object sender, EventArgs e)
    {
        cIndex = 7;
        this.mainMenu.MenuItems.RemoveAt(1);
        this.menuSendSmsItemsAdd();
        this.mainMenu.MenuItems.Add(this.menuSms);

        mainPanel.Controls.Clear();
        mainPanel.Controls.Add(ssc);
	    // Contacts are loaded on the first visit to the SMS view and again whenever the list is
	    // empty.
	    if(ssc.contacts.Count <= 0) ssc.readContacts();
        mainPanel.Refresh();
    }
    /// <summary>
    /// Opens the trace view without touching the menu bar, and sets cIndex to 8.
    /// </summary>
    void showDebugOn_Click(Object sender, EventArgs e)
    {
        cIndex = 8;
        DebugOn = true;
        copyL.BackColor = Color.LightPink;
        mainPanel.Controls.Clear();
        mainPanel.Controls.Add(traceBox);
        traceBox.update2Line("Begin DebugAndTrace");
        mainPanel.Refresh();
    }
     /// <summary>
     /// Brings the trace view into the panel if it isn't there, so the closing line can be seen.
     /// </summary>
     void debugOff_Click(Object sender, EventArgs e)
    {
        DebugOn = false;
        copyL.BackColor = Color.White;
        if(!mainPanel.Controls.Contains(traceBox))
        {
            mainPanel.Controls.Clear();
            mainPanel.Controls.Add(traceBox);
            cIndex = 8;
        }
        traceBox.update2Line("End DebugAndTrace");
    }
  void geoScaleUp_Click(Object sender, EventArgs e)
	{
		incGeoScaleNumber();
		// The menu texts show the new scale so both items always display the current value.
		menuGeoScaleUp.Text = menuGeoScaleUpRem + " " + getGeoScaleNumber().ToString();
		menuGeoScaleDown.Text = menuGeoScaleDownRem  + " " + getGeoScaleNumber().ToString();
		if(geoPoint != null) geoPoint.update();
	}
  void geoScaleDown_Click(Object sender, EventArgs e)
	{
		decGeoScaleNumber();
		menuGeoScaleUp.Text = menuGeoScaleUpRem + getGeoScaleNumber().ToString();
		menuGeoScaleDown.Text = menuGeoScaleDownRem + getGeoScaleNumber().ToString();
		if(geoPoint != null)geoPoint.update();
	}
	void geoReset_Click(Object sender, EventArgs e)
	{
	    if(geoPoint != null)geoPoint.reset();
	}
	public void setGeoScaleNumber(int i)
    {
        if(i<1) i=1;
        GeoScaleNumber = i;
    }
    public int getGeoScaleNumber()
    {
        return GeoScaleNumber;
    }
  /// <summary>
  /// Steps by 1 up to 5 and by 5 above it; for example, 4 becomes 5, then 10, then 15.
  /// </summary>
  public int incGeoScaleNumber()
    {
		if(GeoScaleNumber < 5) GeoScaleNumber++;
		else GeoScaleNumber+=5;
		return GeoScaleNumber;
    }
    /// <summary>
    /// The mirror of incGeoScaleNumber: 15 becomes 10, then 5, then 4, clamped at 1.
    /// </summary>
    public int decGeoScaleNumber()
    {
		if(GeoScaleNumber <= 5) GeoScaleNumber--;
		else GeoScaleNumber-=5;
		if(GeoScaleNumber < 1) GeoScaleNumber = 1;
		return GeoScaleNumber;
    }
	public void setScaleNumber(int i)
    {
        if(i<1) i=1;
        ScaleNumber = i;
    }
    public int getScaleNumber()
    {
        return ScaleNumber;
    }

    /// <summary>
    /// Same stepping as the geo scale, but stepping from 5 or more also calls
    /// Filter.setMaxCount(1); run applies the smoothing filter only while Filter.maxCount is above
    /// 1.
    /// </summary>
    public int incScaleNumber()
    {
		if(ScaleNumber < 5) ScaleNumber++;
		else
		{   ScaleNumber+=5;
		    Filter.setMaxCount(1);
		}
		return ScaleNumber;
    }
    /// <summary>
    /// Filter.maxCountIni is restored only when the scale is at or below 5 before the step; for
    /// example, 10 to 5 leaves the filter setting as it is, and 5 to 4 restores it.
    /// </summary>
    public int decScaleNumber()
    {
		if(ScaleNumber <= 5)
		{   ScaleNumber--;
		    Filter.setMaxCount(Filter.maxCountIni);
		}
		else ScaleNumber-=5;
		if(ScaleNumber < 1) ScaleNumber = 1;
		return ScaleNumber;
    }

	void geoSumTrack_Click(Object sender, EventArgs e)
	{
       if(geoPoint != null)
        {
		geoPoint.sumTrack();
        geoPoint.update();
        }
	}
	void geoLoadTrack_Click(Object sender, EventArgs e)
	{
       if(geoPoint != null)
        {
        geoPoint.readTrackTrk();
        geoPoint.centerGeoTrack();
        geoPoint.update();
        }
	}


  /// <summary>
  /// On success both items show the port; on failure a '!' is added to the connect text.
  /// </summary>
  void connectPort_Click(Object sender, EventArgs e)
  {
    if(connect(comPort,true))
    {
		menuConCom.Text = "conCom "+comPort.ToString();
		menuDisCom.Text = "disCon "+comPort.ToString();
    }
    else menuConCom.Text = "conCom!"+comPort.ToString();
  }
  void disconnectPort_Click(Object sender, EventArgs e)
  {
    // The port number is ignored when disconnecting.
    if(connect(0,false))
    {
		menuConCom.Text = "conCom"+comPort.ToString();
		menuDisCom.Text = "disCon"+comPort.ToString();
    }
    else menuDisCom.Text = "disCon"+"! + comPort.ToString()";
  }

	/// <summary>
	/// Confirmation defaults to No; Yes zeroes the shared WayDistance before the route view resets.
	/// </summary>
	void resetTrack_Click(Object sender, EventArgs e)
	{
		string[] titles = menuResetTrackMessage.Split(';');
		DialogResult res = MessageBox.Show(titles[1].Trim(), titles[0].Trim(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
		if(res == DialogResult.No)return;
		WayDistance = 0.0;
		routeTrack.reset();
	}
	void renewTrack_Click(Object sender, EventArgs e)
	{
		routeTrack.renew();
	}

	void reCenter_Click(Object sender, EventArgs e)
	{
		routeTrack.centerTrack();
	}
	void scalePlus_Click(Object sender, EventArgs e)
	{
		incScaleNumber();
		menuScalePlus.Text = menuScalePlusRem +" " + getScaleNumber().ToString();
		menuScaleMinus.Text = menuScaleMinRem  + " " + getScaleNumber().ToString();
		if(routeTrack != null)routeTrack.update();
	}
	void scaleMinus_Click(Object sender, EventArgs e)
	{
		decScaleNumber();
		menuScaleMinus.Text = menuScaleMinRem + " " + getScaleNumber().ToString();
		menuScalePlus.Text = menuScalePlusRem + " " + getScaleNumber().ToString();
		if(routeTrack != null)routeTrack.update();
	}

	/// <summary>
	/// Writes the same set of files as saving on exit.
	/// </summary>
	void saveTrack_Click(Object sender, EventArgs e)
	{
        writeIniAndTrackFiles();
    }
    void loadTrack_Click(Object sender, EventArgs e)
    {
        routeTrack.readTrackTrk();
    }
    void sendSms_Click(Object sender, EventArgs e)
    {
        {ssc.sendContact();}
    }
    void succSms_Click(Object sender, EventArgs e)
    {
        {ssc.succContact();}
    }
    void predSms_Click(Object sender, EventArgs e)
    {
        {ssc.predContact();}
    }
    void readSms_Click(Object sender, EventArgs e)
    {
        {ssc.readContacts(ssc.getIndex());}
    }

    /// <summary>
    /// Wraps the index: below 1 goes to the last point and above Count goes to 1; with 3 points, 0
    /// gives 3 and 4 gives 1. On a match it stores the wrapped value in RefPoNumber. An empty list
    /// returns null and leaves RefPoNumber alone.
    /// </summary>
    private  GeoLocation getRefPoint(int rp)
    {
	if(rp < 1) rp = RefPoints.Count;
        if(rp > RefPoints.Count) rp = 1;
		 int i = 0;        
        foreach(GeoLocation loc in RefPoints)
         {
             i++;
             if(i == rp)
             {
                 RefPoNumber = rp;
                 return loc;
             }
         }
	return null;
    }

    private void delRefPoint(int rp)
    {
		 int i = 0; 
        // The method returns right after Remove, so the foreach enumerator is never advanced over
        // the changed list.
        foreach(GeoLocation loc in RefPoints)
         {
             i++;
             if(i == rp)
             {   RefPoints.Remove(loc);
                 RefPoMax--;
                 return;
             }
         }
    }
/// <summary>
/// Shows the distance in km and the whole-degree bearing, followed by the provider name of
/// refPointLocation, cut to RefPoTextLn characters. run calls it on every tick that has a position.
/// </summary>
private void setRefPointText()
    {
if(LandScape == true) RefPoL.Text = String.Format("{0:0000.00} km\n {1:000}°\n ",RefPoDistance/1000.0,(int)RefPoAngle)+refPointLocation.getProvider();
     else      RefPoL.Text = String.Format("{0:0000.00} km {1:000}° ",RefPoDistance/1000.0,(int)RefPoAngle)+refPointLocation.getProvider();
if(RefPoL.Text.Length > RefPoTextLn)  RefPoL.Text  = RefPoL.Text.Substring(0,RefPoTextLn);
    }
    /// <summary>
    /// Negative indexes become 1, while 0 passes through to getRefPoint, which wraps it to the last
    /// point. The chosen point is flagged, the menus are relabelled, and only the views now in the
    /// panel are refreshed.
    /// </summary>
    private void setRefPoint(int r)
    {
	GeoLocation loc = null;
	if(r < 0) r = 1;
        try{  loc = getRefPoint(r);}
	catch(Exception e){MessageBox.Show("setRefPoint: r = "+r.ToString()+", e "+e.Message); return;}

        // An empty RefPoints makes loc null here; the home location then stands in for a reference
        // point.
        if(loc == null) loc = homeLocation;
        loc.OnOff = true;
	refPointLocation = loc;

        menuRefPoPlus.Text  = menuRefPoPlusRem+" "+RefPoNumber.ToString();
        menuRefPoMinus.Text = menuRefPoMinRem+" "+RefPoNumber.ToString();
        menuGeoRefPoPlus.Text = menuRefPoPlus.Text;
        menuGeoRefPoMinus.Text = menuRefPoMinus.Text;

        setRefPointText();
        
	if(refPoint != null)
	{ 	if(mainPanel.Controls.Contains(refPoint))refPoint.update(null);
        }
        if(geoPoint != null)
        {   if(mainPanel.Controls.Contains(geoPoint))geoPoint.update();
	        
        }

    }
    /// <summary>
    /// Clears OnOff on the point at position rp and briefly makes it refPointLocation; the
    /// setRefPoint call that follows in every caller selects the new point.
    /// </summary>
    void resetRefPoint(int rp)
    {
		 int i = 0; 
        foreach(GeoLocation loc in RefPoints)
         {
             i++;
             if(i == rp)
             {   loc.OnOff = false;
                 refPointLocation = loc;
                 return;
             }
         }
    }
    void refPoPlus_Click(Object sender, EventArgs e)
    {
        resetRefPoint(RefPoNumber);
        // Pre-increments the shared RefPoNumber; getRefPoint then wraps it and writes the wrapped
        // value back.
        setRefPoint(++RefPoNumber);
    }
    void refPoMinus_Click(Object sender, EventArgs e)
    {
        resetRefPoint(RefPoNumber);
        setRefPoint(--RefPoNumber);
    }
    void refPoStart_Click(Object sender, EventArgs e)
    {
        resetRefPoint(RefPoNumber);
        setRefPoint(RefPoNumber = 1);
    }
    void refPoMiddle_Click(Object sender, EventArgs e)
    {
        resetRefPoint(RefPoNumber);
        // Selects RefPoMax/2; for example, 5 points give 2, while 1 point gives 0, which wraps to
        // the last.
        setRefPoint(RefPoNumber = RefPoMax/2);
    }
    void createRefPoint_Click(Object sender, EventArgs e)
    {
	 string refpname = "Wpt";
	 // The pre-increment here is what counts the new point in RefPoMax; the name is then set to
	 // 'p' plus the MMddHHmm part of RevDateString.
	 refpname += (++RefPoMax).ToString("0000");
	 refpname = 'p'+RevDateString().Substring(2,8);
      // Takes the latest and possibly filtered position from the shared gprmc and gpgga, even on
      // ticks without valid reception.
      refPointLocation = new GeoLocation(refpname, gprmc.latitude, gprmc.longitude, gpgga.altitude, RevDateString()); 
      RefPoints.Add(refPointLocation);
	 resetRefPoint(RefPoNumber);
	 // RefPoMax now equals the position of the new point, which was appended last, so it becomes
	 // the selection.
	 setRefPoint(RefPoMax);
      showRefPoints_Click(sender, e);
    }
    void deleteRefPoint_Click(Object sender, EventArgs e)
    {
	    delRefPoint(RefPoNumber);
	    // Selects the previous point; deleting the first gives 0, which wraps to the last.
	    setRefPoint(--RefPoNumber);
        refPoint.update(null);
    }
    void saveRefPoints_Click(Object sender, EventArgs e)
    {
         // Only acts while the reference-point view is visible. It writes that view's file and
         // reloads RefPoints from it, so the list matches what was saved.
         if(!mainPanel.Controls.Contains(refPoint)) return;
         refPoint.writeRefPointsIni();
         RefPoints.Clear();
         refPoint.readRefPointsIni();
setRefPoint(RefPoNumber);
    }
    void DistanceRefPoints_Click(Object sender, EventArgs e)
    {
        refPoint.update(refPointLocation);
    }

	void CourseBackToMain_Click(Object sender, EventArgs e)
	{
	mainMenuItemsAdd();
	}
	void TrackBackToMain_Click(Object sender, EventArgs e)
	{
	mainMenuItemsAdd();
	}
	void GeoBackToMain_Click(Object sender, EventArgs e)
	{
	mainMenuItemsAdd();
	}
	void backToMain_Click(Object sender, EventArgs e)
	{
	mainMenuItemsAdd();
	}
	void northDir_Click(Object sender, EventArgs e)
	{   ShowNorth = true;	}
	void courseDir_Click(Object sender, EventArgs e)
	{   ShowNorth = false;	}


    void updateTimeDisplay(GPRMCSentence gprmc)
    {
        string s = null;
        string Dforms = "dd.MM.yy HH:mm:ss";
        char ch = '-';
        char cc = '.';
        // The time source is chosen in order: RMC time, then GGA time, then the device clock.
        if(gprmc.gotTime) s = gprmc.getGmtDateTime().ToString(Dforms);
        else if(gpgga.gotTime) s =  gpgga.getGmtDateTime().ToString(Dforms);
        else s = System.DateTime.Now.ToString(Dforms);

        // Erstmal zaehlen bis Empfang kommt.
       if(utcMillis > 0 && SatsFixedCount < 60)
       { SatsFixedCount++;
       }
       else
       {
        int ss = System.DateTime.Now.Second;
        if(ss%2==0) {ch = '_';cc = ':';}
        s = ch+s+ch;
        utcMillis = 0;
        SatsFixedCount = 0;
       }
        if(DebugOn)s = cc+s+cc;
        GmtDateTimeL.Text = s;
    }    
    /// <summary>
    /// Timer handler. It reads from the port on the UI thread, waiting up to ReadTimeout, and then
    /// parses, updates the displays and handles periodic saves; each failed read is counted.
    /// </summary>
    public void run(Object o,EventArgs e)
    {
        if(serialPort == null)
        {
        }
        else
        {   TrackCount++;
            string inString = "";
            int oldTimeout = serialPort.ReadTimeout; 
        try {
                char[] inChar = new char[512];
                int count=512;
                int bytesRead,i;
                inString = "";
                // Returns at most 512 characters, whatever the port has buffered; sentences cut at
                // the end finish on the next tick, because the parser state persists.
                bytesRead = serialPort.Read(inChar, 0, count);

                for(i=0; i<bytesRead; i++)
                {   char c = inChar[i];
                    inString = inString+c;
                }
                if(DebugOn)
                { if(inString != "") traceBox.update(inString);
                else traceBox.update("\r\ninString = ><\r\n");
                }
                // Counts sentence starts in the raw text for NmeaRecCount before parsing.
                for(i=0; i<inString.Length;i++) if(inString[i] == '$') NmeaRecCount++;
                TryFileOpenCount = 0;
            }
            catch (Exception ee)
            {   TryFileOpenCount++;
                traceBox.writeDebugAndTraceLine("Nmea", "Exception in run: TFOCount "+TryFileOpenCount.ToString()+" Timeout ="+oldTimeout.ToString()+"\r\n inString >"+inString+"< , "+ee.Message);
                // After 5 failed reads in a row, the timer stops, the track is saved under a fixed
                // name and the port is closed. A reconnect dialog is offered only while the count
                // is below 10.
                if(TryFileOpenCount >= 5)
                {
                    timer.Enabled = false;
                    routeTrack.writeTrackTrk("SavedTrack");
			        GmtDateTimeL.BackColor = Color.LightBlue;
                    serialPort.Close();
                    traceBox.update2Line("SerPortClosed "+TryFileOpenCount.ToString());
                    if(TryFileOpenCount < 10)
                    {char cc = ';';
                    string[] titles = menuGpsRecMessage.Split(cc);
                    String message = titles[1].Trim() + comPort.ToString() +" "+ titles[2].Trim()+"\r\n"+titles[3].Trim();
                    if(DialogResult.Yes == MessageBox.Show(message, titles[0], MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)) 
                        {   connect(comPort,true);  }}
                }
                // A failed read skips all parsing and display work for this tick.
                return;
            }

		// The sentences are parsed and the time and satellite views refreshed even when there is
		// no usable position.
		parse(inString);
		updateTimeDisplay(gprmc); 

		// Copies whether each satellite slot was used for the solution from GSA into GSV's list,
		// so the views see both in one structure.
		for(int ii = 0; ii < MAX_SATTELITES; ii++)
                {	gpgsv.satellites[ii].usedForSolution = gpgsa.usedSV[ii];
		}
		signalTrack.update(gpgsv.satellites, (int)gpgsv.satsInView);
   
        summary.update(gprmc, gpgga, gpgsv);
		satelliteTrack.update(gpgsv.satellites, (int)gpgsv.satsInView);

		// Without a GGA quality or with a latitude of exactly 0.0, position work stops here, so
		// the route, tacho and reference-point label keep their last values.
		if(gpgga.gpsQuality == 0 || gprmc.latitude == 0.0) return; //!!! Vorrang GGA vor RMC
		if(Filter.maxCount > 1) 
		{   
			// Smoothed values replace the raw ones in the shared sentence objects; course is
			// truncated to whole degrees.
			f.setParameter(gprmc.latitude, gprmc.longitude, gpgga.altitude, gprmc.course, gprmc.speedOverGround); //_vor routeTrack.update
			gprmc.latitude          = Filter.Latitude;
			gprmc.longitude         = Filter.Longitude;
			gprmc.course            = (int)Filter.Course;
			gprmc.speedOverGround     = Filter.Speed;
			gpgga.altitude          = Filter.Altitude;
		}
        // Built from both sentences after filtering; its date also resets the timing in
        // updateTimeDisplay.
        GeoLocation currentLocation =  new GeoLocation(gprmc, gpgga);
             utcMillis = currentLocation.getDateMillis();
		   if(routeTrack != null) 
		   {
			 routeTrack.update(currentLocation);
		   }
		if(courseTrack != null) { courseTrack.update();}
		// The geo view is refreshed only every 15th tick; TrackCount also counts ticks that had no
		// position.
		if(TrackCount%15 == 0  && geoPoint != null) { geoPoint.update();}

		// Interval saves depend on the tick count, not on elapsed positions, so ticks without
		// reception also move the next save closer.
		if(TrackCount%SaveInterval == 0 ) 
		   {   
            IntervalSaveFiles();
		   }
        setRefPointText();
	        tacho.update();
		mainPanel.Refresh();	//notig,sonst angezeigte mainPanel nur wenn übermainPanel verdeckt.
		
       	this.ResumeLayout();
		}
    }


    /// <summary>
    /// Diagnostic handler that shows the sender, the event and BytesToRead in a dialog.
    /// </summary>
    public void SerialDataReceived(System.Object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
    {
        MessageBox.Show("Object sender = "+ sender +"\nSerialDataReceivedEvent "+e +", Bytes: "+serialPort.BytesToRead);
    }
    /// <summary>
    /// With con true it opens a port with fixed settings (8 data bits, 1 stop bit, RTS and DTR on)
    /// and starts the timer. With con false it stops the timer and closes the port, which requires
    /// that an earlier connect created it.
    /// </summary>
    public bool connect(int port,bool con)
    {
        if(con == true) //Then connect
        {	
              // A port still open is closed first, so the device is free for the new one.
              if(serialPort != null) serialPort.Close();
              serialPort = new System.IO.Ports.SerialPort();
              serialPort.BaudRate = comBaud; //4800
              serialPort.PortName = "COM" + port.ToString();
              serialPort.DataBits = 8;
              serialPort.StopBits = System.IO.Ports.StopBits.One;
              serialPort.RtsEnable = true;
              serialPort.DtrEnable = true;
              // A receiver that stops sending fails the read after 2 s, which run counts as a
              // failed read, instead of holding the window for ever.
              serialPort.ReadTimeout = 2000;
            traceBox.update2Line("Connect, SerialPort : " + serialPort.ToString());
        try
        {   
            serialPort.Open();
            // The timer starts only after Open succeeds, so run never reads from a closed port.
            timer.Enabled = true; //Aufruf: run();
            if(TrackingOn == true)GmtDateTimeL.BackColor = Color.LightGreen;
            else 		GmtDateTimeL.BackColor = Color.White;
         TryFileOpenCount = 0;
         traceBox.update2Line("SerPortOpen in connect TryFile "+TryFileOpenCount.ToString());
            return true;
        }
        catch(Exception)
        {   
            // A failed open stops the timer and turns the date label pink before asking about a
            // retry.
            TryFileOpenCount++;
            timer.Enabled = false;
			GmtDateTimeL.BackColor = Color.DeepPink;
            serialPort.Close();
            traceBox.update2Line("SerPortClosed in connect TryFile "+TryFileOpenCount.ToString());
            // On a failed open the user is asked to retry only for the first 4 failures. A Yes
            // recurses into connect, so each refusal or success unwinds the nesting, and the retry's
            // result is returned.
            if(TryFileOpenCount < 5)
            {
            char cc = ';';
            string[] titles = menuGpsConMessage.Split(cc);
            string message = titles[1].Trim() + comPort.ToString() +" "+ titles[2].Trim()+"\r\n"+titles[3].Trim();
            if(DialogResult.Yes == MessageBox.Show(message, titles[0], MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)) 
        {               return connect(comPort,true);}}
            return false;
        }
        }
        else      //Then disconnect
        {   timer.Enabled = false;
            serialPort.Close();
            return true;
        }
    }//connect

    /// <summary>
    /// Parses as float and widens to double, so values carry single precision; for example, "0.005"
    /// becomes about 0.004999999888. An empty string gives 0.0, and unparsable text shows a dialog
    /// and also gives 0.0.
    /// </summary>
    public double parseDouble(string s)
    {
        try
        {
        if(s.Length > 0) return float.Parse(s, cF);
        return 0.0;
        }
        catch(Exception)
      {
        {   MessageBox.Show("parseDouble "+s);return 0.0;}
      }
    } 
    public string getTrackerPath()
    {
        try
        {
            // Checks the storage roots in a fixed order and takes the first that exists. A bare
            // \Tracker directory gives the root, and when none exists the path is left relative;
            // "Tracker\" is then appended in every case.
            if(Directory.Exists("\\CF-Karte")) wptpath = "\\CF-Karte\\";
            else if(Directory.Exists("\\SD-Karte")) wptpath = "\\SD-Karte\\";
            else if(Directory.Exists("\\Storage Card")) wptpath = "\\Storage Card\\";
            else if(Directory.Exists("\\Speicherkarte")) wptpath = "\\Speicherkarte\\";
            else if(Directory.Exists("\\Bereitgestellte Datenträger\\")) wptpath = "\\Bereitgestellte Datenträger\\";
            else if(Directory.Exists("\\Storage")) wptpath = "\\Storage\\";
            else if(Directory.Exists("\\SD-MMCard")) wptpath = "\\SD-MMCard\\";
            else if(Directory.Exists("\\Interner Speicher")) wptpath = "\\Interner Speicher\\";
            else if(Directory.Exists("\\SDMMC")) wptpath = "\\SDMMC\\";
            else if(Directory.Exists("\\Tracker")) wptpath = "\\";
            else wptpath = "";
            wptpath +=  "Tracker\\";
        }
        catch(Exception e)
        {
            MessageBox.Show("Error getTrackerPath:"+e.Message);
		// On an exception the caller gets an empty string.
		return "";
        }
	return wptpath;
    }
    public void readTrackerIni()
    {
        string inFile = getTrackerPath() + "TrackerIni.ini";
        char sep = ',';
        RefPoMax = 0;
        int i = 0;
        // The reader is opened outside the try, so a missing TrackerIni.ini throws out of this
        // method and out of the constructor.
        StreamReader sr  = new StreamReader(inFile);
        try
        {
            string b = null;
            if ((b = sr.ReadLine()) != null)
            {
                // The first line is a header; a ';' anywhere after its first character switches
                // the separator from ',' to ';'. The second line holds column names and is
                // skipped, and the third holds the parameters by position.
                int j = b.IndexOf(';');
                if(j > 0) sep = ';';
                b = sr.ReadLine();
                b = sr.ReadLine();
                String[] s = b.Split(sep);
                // Field order matches IniParameter. int.Parse and bool.Parse accept the spaces
                // written after each ';'.
                comPort = int.Parse(s[0]);
                comBaud = int.Parse(s[1]);
                ScaleNumber = int.Parse(s[2]);
                RefPoNumber= int.Parse(s[3]);
                ShowNorth = bool.Parse(s[4]);
                Language = s[5].Trim();
                UTCOffset = int.Parse(s[6]);
                GeoScaleNumber = int.Parse(s[7]);
                SchwelleDeltaWeg = parseDouble(s[8]);
                SchwelleWegZeit = parseDouble(s[9]);
                TrackingOn = bool.Parse(s[10]);
                RefPoTextLn = int.Parse(s[11]);
                if(RefPoTextLn == 1) RefPoTextLn = 24; 
                DebugOn = bool.Parse(s[12]);
	    // Fields 13 to 15 are optional: a parse failure stops at that field, keeps the values set
	    // so far and leaves the rest at their defaults.
	    try
	    { cIndex = int.Parse(s[13]);
	      int saveIntv = int.Parse(s[14]);
              if(saveIntv > 30) SaveInterval = saveIntv;
	      if(s.Length > 14)  Filter.maxCountIni = int.Parse(s[15]); }
	    catch(Exception){}
	    // Runs whether or not the optional fields parsed, so the filter always starts from
	    // maxCountIni.
	    Filter.setMaxCount(Filter.maxCountIni);
            }
            try
            {
	            // Every following line with at least three fields becomes a reference point
	            // appended to RefPoints; the list isn't cleared first, and RefPoMax counts only
	            // what this loop adds.
	            while ((b = sr.ReadLine()) != null)
                {
                    String[] s = b.Split(sep);
                    if(s.Length < 3) continue;
			 	    RefPoints.Add(new GeoLocation(b,sep));
				    RefPoMax++;
                }
                sr.Close();
            }
            catch(Exception e)
            {
                MessageBox.Show("Error SmartPhone.ini: RefPoMax "+RefPoMax.ToString()+", e "+e.Message);
            }
        }
        finally             {    if (sr != null)      ((IDisposable)sr).Dispose();    }
    }
    /// <summary>
    /// Reads the menu file named after Language, for example "TrackerMnu.eng" in the tracker
    /// directory. Its lines are in a fixed order: three header lines, one line per menu group, then
    /// a block of dialog messages. Everything sits in one try, so a short or malformed file leaves
    /// each label after the failing line with its earlier text.
    /// </summary>
    public void SmartPhoneMnu()
    {
		string inFile = wptpath + "TrackerMnu."+Language;

        try
        {   StreamReader sr  = new StreamReader(inFile);
            try
            {
                string b = null;
		char cc = ',';
                b = sr.ReadLine();
                int j = b.IndexOf(';');
                if(j > 0) cc = ';';
                b = sr.ReadLine();
                b = sr.ReadLine();
                {   string[] s = b.Split(cc);
                menuExit.Text=s[0].Trim(); menuItem2.Text=s[1].Trim();
                }
                b = sr.ReadLine();
                {   string[] s = b.Split(cc);
                menuToMainFromRef.Text=menuItem2.Text;
                menuRefPoints.Text= s[0].Trim(); menuShowRefPoints.Text=s[1].Trim();
	        menuRefPoMinus.Text= s[2].Trim()+" "+RefPoNumber.ToString();  menuRefPoPlus.Text=s[3].Trim()+" "+RefPoNumber.ToString();
        	menuGeoRefPoPlus.Text  = menuRefPoPlus.Text;
        	menuGeoRefPoMinus.Text = menuRefPoMinus.Text;
	        // The prefixes are stored too, so later renumbering by setRefPoint uses the localized
	        // words.
	        menuRefPoMinRem = s[2].Trim(); 	menuRefPoPlusRem = s[3].Trim();
                menuRefPoStart.Text= s[4].Trim(); menuRefPoMiddle.Text=s[5].Trim();
                menuCreateRefPoint.Text= s[6].Trim(); menuDeleteRefPoint.Text=s[7].Trim();
                menuSaveRefPoints.Text= s[8].Trim(); menuDistanceRefPoints.Text=s[9].Trim();
                }

                b = sr.ReadLine();
                {   string[] s = b.Split(cc);
                menuSignal.Text= s[0].Trim();
                }
                b = sr.ReadLine();
                {   string[] s = b.Split(cc);
                menuSky.Text= s[0].Trim();
                }

                b = sr.ReadLine();
                {   string[] s = b.Split(cc);
                menuToMainFromCourse.Text=menuItem2.Text;
                menuCourse.Text= s[0].Trim(); menuShowCourse.Text=s[1].Trim();
                menuCourseDir.Text=s[2].Trim(); menuNorthDir.Text=s[3].Trim();
                }

                b = sr.ReadLine();
                {   string[] s = b.Split(cc);
                menuToMainFromTrack.Text=menuItem2.Text;
                menuTrack.Text= s[0].Trim(); menuShowTrack.Text=s[1].Trim();
	        menuScaleMinus.Text=s[2].Trim()+" "+ScaleNumber.ToString(); menuScalePlus.Text=s[3].Trim()+" "+ScaleNumber.ToString();;
	        menuScaleMinRem = s[2].Trim(); 	menuScalePlusRem = s[3].Trim();
                menuRecenter.Text=s[4].Trim(); menuSaveTrack.Text=s[5].Trim();
                menuLoadTrack.Text=s[6].Trim(); menuRenewTrack.Text=s[7].Trim(); menuResetTrack.Text=s[8].Trim();
                }
                b = sr.ReadLine();
                {   string[] s = b.Split(cc);
                menuToMainFromGeo.Text=menuItem2.Text;
                menuGeo.Text= s[0].Trim(); menuShowGeo.Text=s[1].Trim();
	        menuGeoScaleDown.Text=s[2].Trim()+" "+GeoScaleNumber.ToString(); menuGeoScaleUp.Text=s[3].Trim()+" "+GeoScaleNumber.ToString();;
	        menuGeoScaleDownRem = s[2].Trim(); 	menuGeoScaleUpRem = s[3].Trim();
		menuGeoLoadTrack.Text= s[4].Trim(); menuGeoSumTrack.Text=s[5].Trim();
		menuGeoReset.Text= s[6].Trim();
            }
                b = sr.ReadLine();
                {   string[] s = b.Split(cc);
                menuSms.Text= s[0].Trim();
		// The SMS submenu labels are set only when the line has all six fields.
		if(s.Length > 5)
		{  menuToMainFromSms.Text=menuItem2.Text;
                menuShowSms.Text=s[1].Trim(); menuSendSms.Text=s[2].Trim();
                menuSuccSms.Text=s[3].Trim(); menuPredSms.Text=s[4].Trim(); menuReadSms.Text=s[5].Trim();
		}
                }
                b = sr.ReadLine();
                {   string[] s = b.Split(cc);
                menuSpecial.Text= s[0].Trim();
                menuGoExitAndSave.Text=s[1].Trim(); menuGoExitNoSave.Text=s[2].Trim(); 
	        menuGoRed.Text=s[3].Trim(); menuGoGreen.Text=s[4].Trim(); menuDebugOn.Text=s[5].Trim(); menuDebugOff.Text=s[6].Trim();
		 menuConCom.Text=s[7].Trim();
                }
                b = sr.ReadLine(); // Line layout ignored
                b = sr.ReadLine();
                {   string[] s = b.Split(cc);
                // This line localizes the captions of the summary view's fields.
                summary.latitudeL.Text= s[0].Trim(); summary.longitudeL.Text=s[1].Trim();
                summary.altitudeL.Text= s[2].Trim(); summary.modeL.Text=s[3].Trim();
				summary.qualityL.Text= s[4].Trim(); summary.usedSatsL.Text=s[5].Trim();
				summary.viewedSatsL.Text= s[6].Trim();
                }
		b = sr.ReadLine(); // Line layout 1 ignored
		// From here each line is a complete ';'-separated dialog string, taken whole in the order
		// the dialog fields are declared.
		menuSmsSendMessage = sr.ReadLine();
		menuSmsContinueMessage = sr.ReadLine();
		menuSmsCantSendMessage = sr.ReadLine();
		menuSmsHelloMessage = sr.ReadLine();
		menuResetTrackMessage = sr.ReadLine();
		menuRenewTrackMessage = sr.ReadLine();
                menuSaveMessage = sr.ReadLine();
                menuExitMessage = sr.ReadLine();
                b = sr.ReadLine(); // Line layout ignored
                 menuBackupMessage = sr.ReadLine();
                b = sr.ReadLine(); // Line layout ignored
                 menuGpsConMessage = sr.ReadLine();
                menuGpsRecMessage = sr.ReadLine();
            sr.Close();
            }
            finally             {    if (sr != null)      ((IDisposable)sr).Dispose();    }
           }
        catch(Exception e)
        {
            MessageBox.Show("Error SmartPhoneMnu.ini:"+e.Message+" "+inFile);
        }
    }
/// <summary>
/// First ini line; its ';' after the first character makes readTrackerIni use ';' as the separator.
/// The timestamp uses the device's culture.
/// </summary>
public static string IniHeader1()
    {
        return "TrackerIni.ini; "+System.DateTime.Now.ToString()+";  Separator ; WindowsMobile";
    }
    /// <summary>
    /// Column names, skipped on reading; they list the same order as IniParameter.
    /// </summary>
    public static string IniHeader2()
    {
        return "Port; Baud; Scale; RefPoint; NorthDir; Lang; UTCOffset; GeoScale; Schw.DeltaWeg; Schw.WegZeit; TrackingOn; RefPoTextLn; DebugOn; cIndex; SaveIntervl;FilterIni;Dummies";
    }
    /// <summary>
    /// One ';'-separated line whose positions 0 to 15 must match the indexes readTrackerIni reads,
    /// followed by two filler fields. Doubles are written with en-us and three decimals, so 0.005
    /// gives "0.005", and bools are written as True or False.
    /// </summary>
    public static string IniParameter()
    {
        int iCiTmp = 0;
        iCiTmp = cIndex;
        return ""+comPort+"; "+comBaud+"; "+ScaleNumber+"; "+RefPoNumber+"; "+ShowNorth+"; "+Language+"; "+ UTCOffset+";"+ GeoScaleNumber+";"+SchwelleDeltaWeg.ToString("0.000",cF)+";"+
            SchwelleWegZeit.ToString("0.000",cF)+";"+ TrackingOn+";"+RefPoTextLn+"; "+DebugOn+";"
	     +  iCiTmp+";"+SaveInterval+";"+Filter.maxCountIni+";1; 1";
    }
    /// <summary>
    /// The same three lines start both Parameter.ini and TrackerIni.ini.
    /// </summary>
    public void writeParameterBuf(StreamWriter sw)
    {
        sw.WriteLine(IniHeader1());
        sw.WriteLine(IniHeader2());
        sw.WriteLine(IniParameter());
    }
    /// <summary>
    /// FileMode.Create overwrites the file; each point is written as its IniString on one line.
    /// </summary>
    public void writeRefPoints()
    {
        string outFile = wptpath+"RefPoints.ini";
        FileStream fos = new FileStream(outFile, FileMode.Create);
        using(StreamWriter sw = new StreamWriter(fos))
        {
            writeRefPointsBuf(sw);
            sw.Close();
        }
    }


    public void writeRefPointsBuf(StreamWriter sw)
    {
      foreach(GeoLocation loc in RefPoints)
      {
        sw.Write(loc.IniString()); sw.WriteLine();
      }
    }
    public void writeParameter()
    {
      string outFile = wptpath + "Parameter.ini";
      FileStream fos = new FileStream(outFile, FileMode.Create);
      using( StreamWriter sw = new StreamWriter(fos))
      {
       writeParameterBuf(sw);
       sw.Close();
       }
    }
    /// <summary>
    /// Periodic save from run, covering only the saved track files and Parameter.ini, not
    /// TrackerIni.ini or the reference points.
    /// </summary>
    public void IntervalSaveFiles()
    {
        routeTrack.writeSavedTrackKml();
        routeTrack.writeSavedTrackTrk();
        writeParameter();
    }

    /// <summary>
    /// Writes parameters and then reference points into one file, the layout readTrackerIni reads
    /// back at start-up; errors are shown in a dialog instead of being thrown.
    /// </summary>
    public void writeTrackerIni()
    {
        try
        {
        string outFile = wptpath+"TrackerIni.ini";
        FileStream fos = new FileStream(outFile,FileMode.Create);
        using( StreamWriter sw = new StreamWriter(fos))
        {
         writeParameterBuf(sw);
         writeRefPointsBuf(sw);
         sw.Close();
    }
        }
        catch(Exception e)
        {
        MessageBox.Show("Error SmartPhoneExit:"+e.Message);
        }
    }
    /// <summary>
    /// Feeds the characters in order; the parser state carries over between calls.
    /// </summary>
    private void parse(string buf)
    {
        for (int i=0; i<buf.Length; i++)
        {
            processNMEA(buf.ToCharArray()[i]);
	}
    }

    /// <summary>
    /// States of the sentence parser, kept in the int field state.
    /// </summary>
    private enum NMEA_PROCESSING
    {
        COMMAND,
        DATA,
        IDLE,
        CHECKSUM_1,
        CHECKSUM_2
    };

    /// <summary>
    /// Assembles one NMEA sentence at a time: '$' starts it, the address runs up to the first ','
    /// or '*', and the data runs to '*' or CR. Every character after '$' up to the '*' is XORed
    /// into checksum.
    /// </summary>
    private void processNMEA(char currentChar)
    {
        switch (state)	{
         case (int) NMEA_PROCESSING.IDLE   :
			if(currentChar == '$') {
				checksum = 0;
				data = "";
				command = "";
				state = (int) NMEA_PROCESSING.COMMAND;
			}
			break;
		case (int) NMEA_PROCESSING.COMMAND:
			// Characters build the address, for example "GPRMC"; the terminating ',' is included
			// in the checksum as the protocol requires.
			if(currentChar != ',' && currentChar != '*') {
				command += currentChar;
				checksum ^= currentChar;
				if (command.Length >= MAX_COMMAND_LENGTH) {
					state = (int) NMEA_PROCESSING.IDLE;
				}
			} else {
				checksum ^= currentChar;
				state = (int) NMEA_PROCESSING.DATA;
			}
			break;
		case (int) NMEA_PROCESSING.DATA   :
			if(currentChar == '*')
            {
				state = (int) NMEA_PROCESSING.CHECKSUM_1;
			}
            else
            {
				// A sentence that ends in CR without a '*' is processed without any checksum test.
				if(currentChar == '\r') //CR = Check Record = Now parse it
			    {
					processCommand(command,data);
					state = (int) NMEA_PROCESSING.IDLE;
				}else
                {   checksum ^= currentChar;
					data += currentChar;
					if(data.Length >= MAX_DATA_LENGTH) {
						state = (int) NMEA_PROCESSING.IDLE;
					}
				}
			}
			break;
		case (int) NMEA_PROCESSING.CHECKSUM_1   :
			// Reads one hex digit: '0' to '9' by value, anything else as uppercase A to F. For
			// example, "3F" gives 3<<4 = 48, then 48|15 = 63.
			if(currentChar - '0' <= 9) {
				receivedChecksum = (currentChar - '0')<<4;
			} else {
				receivedChecksum = (currentChar - 'A'+10)<<4;
			}
			state = (int) NMEA_PROCESSING.CHECKSUM_2;
			break;
		case (int) NMEA_PROCESSING.CHECKSUM_2   :
			if(currentChar - '0' <= 9) {
			     receivedChecksum |= (currentChar - '0');
			} else {
			     receivedChecksum |= (currentChar - 'A'+10);
			}
			// On a match the sentence is processed and removed from the unverified count; on a
			// mismatch both values are logged and the sentence is dropped. The trailing CR LF is
			// then ignored in IDLE until the next '$'.
			if ( checksum == receivedChecksum) {
				NmeaRecCount--;
				processCommand(command, data);
			}else {
                 traceBox.update2Line("CHECKSUM_2 = "+receivedChecksum.ToString()+"/"+checksum.ToString());	
			}

			state = (int) NMEA_PROCESSING.IDLE;
			break;
		default :
			state = (int) NMEA_PROCESSING.IDLE;
			break;
		}
	}

	/// <summary>
	/// Dispatches on the address without '$'; addresses other than the four listed are ignored.
	/// </summary>
	private void processCommand(string command, string dat) {
		switch(command)
    {
			case "GPRMC":
				gprmc.parse(dat);
				break;
			case "GPGGA":
				gpgga.parse(dat);
				break;
			case "GPGSV":
				gpgsv.parse(dat);
				break;
		case "GPGSA":
		    gpgsa.parse(dat);
		  break;
		}
	}
	/// <summary>
	/// The constructor runs the whole message loop, so Exit is only reached after the window has
	/// closed.
	/// </summary>
	private static void Main() {
		new Reader();
      Application.Exit();
	}
}
