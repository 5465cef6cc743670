/// <summary>
/// Version texts; the Reader constructor writes them, in this order, into the copyright line.
/// </summary>
public class Version
{
    public const string VersionsDatum = "V 13.12.2026";
    public const string VersionsOs = ",net48";
    public const string VersionsHinweis = ",GPS Tracker";
}
