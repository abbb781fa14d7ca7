// Stand-in for Google Cardboard's SDK object: keeps whether VR (split-screen) mode is on.
public class Cardboard
{
    static readonly Cardboard sdk = new Cardboard();

    public static Cardboard SDK { get { return sdk; } }

    public bool VRModeEnabled { get; set; }
}
