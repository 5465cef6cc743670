/*
 * Shows the latest position data as a table of seven rows, with a caption label on the left and a
 * value label on the right. The constructor sets the panel's size, sets English caption texts and
 * lays out each row with addRow. After that, update copies values from the three decoded sentences
 * into the value labels.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Summary of the signal view: one row a value, the caption on the left (its text comes from the
/// language file) and the value of the last sentences on the right.
/// </summary>
public class SummaryControl : Panel
{
    /// <summary>
    /// Public so their text can be replaced after construction; the constructor only sets English
    /// defaults.
    /// </summary>
    public Label latitudeL = new Label();
    public Label longitudeL = new Label();
    public Label altitudeL = new Label();
    public Label modeL = new Label();
    public Label qualityL = new Label();
    public Label usedSatsL = new Label();
    public Label viewedSatsL = new Label();

    /// <summary>
    /// Value labels; only update writes them.
    /// </summary>
    Label latitude = new Label();
    Label longitude = new Label();
    Label altitude = new Label();
    Label mode = new Label();
    Label quality = new Label();
    Label usedSats = new Label();
    Label viewedSats = new Label();

    public SummaryControl(int w, int h)
    {
        this.BackColor = Color.White;
        // Width and Height must be set before the addRow calls, because addRow sizes each row from
        // them.
        this.Width = w;
        this.Height = h;

        latitudeL.Text = "Latitude";
        longitudeL.Text = "Longitude";
        altitudeL.Text = "Altitude";
        modeL.Text = "Mode";
        qualityL.Text = "Quality";
        usedSatsL.Text = "Sats used";
        viewedSatsL.Text = "Sats in view";

        addRow(0, latitudeL, latitude);
        addRow(1, longitudeL, longitude);
        addRow(2, altitudeL, altitude);
        addRow(3, modeL, mode);
        addRow(4, qualityL, quality);
        addRow(5, usedSatsL, usedSats);
        addRow(6, viewedSatsL, viewedSats);
    }

    /// <summary>
    /// Splits the height into seven equal rows, with the caption in the left half and the value in
    /// the right half. For example, at 200 by 140 each row is 20 high, so row 3 starts at y 60; the
    /// caption sits at x 2 and the value at x 100, both 98 wide.
    /// </summary>
    void addRow(int row, Label caption, Label value)
    {
        int rowH = Height / 7;
        caption.Location = new Point(2, row * rowH);
        caption.Size = new Size(Width / 2 - 2, rowH);
        value.Location = new Point(Width / 2, row * rowH);
        value.Size = new Size(Width / 2 - 2, rowH);
        Controls.Add(caption);
        Controls.Add(value);
    }

    /// <summary>
    /// All three sentences are dereferenced, so none may be null.
    /// </summary>
    public void update(GPRMCSentence gprmc, GPGGASentence gpgga, GPGSVSentence gpgsv)
    {
        // The format pads to two integer digits and five decimals, so 52.5 shows as "52.50000".
        latitude.Text = gprmc.latitude.ToString("00.00000", Reader.cF);
        longitude.Text = gprmc.longitude.ToString("000.00000", Reader.cF);
        altitude.Text = gpgga.altitude.ToString("0.0", Reader.cF) + " m";
        mode.Text = gprmc.modus;
        quality.Text = gpgga.gpsQuality.ToString();
        usedSats.Text = gpgga.numOfSatsInUse.ToString();
        viewedSats.Text = gpgsv.satsInView.ToString();
    }
}
