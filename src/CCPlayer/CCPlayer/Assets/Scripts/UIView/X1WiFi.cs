/**
 * A Wi-Fi network in reach, as the network list shows it.
 */
public class X1WiFi
{
    /// <summary>
    /// These are the security labels the list can show. The class itself stores capabilities and
    /// secured as they are passed and never compares them with these.
    /// </summary>
    public const string WEP = "WEP";
    public const string WPA = "WPA";
    public const string WPA2 = "WPA2";
    public const string WPA_WPA2 = "WPA/WPA2";
    public const string OPEN = "OPEN";

    private string name;
    private bool saved;
    private int strength;
    private string capabilities;
    private bool secured;

    /// <summary>
    /// The values are copied without checks.
    /// </summary>
    public X1WiFi(string name, bool saved, int strength, string capabilities, bool secured)
    {
        this.name = name;
        this.saved = saved;
        this.strength = strength;
        this.capabilities = capabilities;
        this.secured = secured;
    }

    public string getName() { return name; }
    public bool isSaved() { return saved; }
    public int getStrength() { return strength; }
    public bool getSecured() { return secured; }
}
