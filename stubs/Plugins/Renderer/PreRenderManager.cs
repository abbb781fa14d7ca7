// Stand-in for the renderer's PreRenderManager, which unwarps the dual fisheye picture: keeps the lens calibration (UV)
// and the picture size it is given, and logs the calibration it is told to use.
public class PreRenderManager
{
    static readonly PreRenderManager instance = new PreRenderManager();

    public static PreRenderManager Instance { get { return instance; } }

    public string uv;
    public int width, height;

    public void UpdateUV(string uv)
    {
        this.uv = uv;
        UnityEngine.Debug.Log("PreRenderManager: UV " + uv);
    }

    public void SetPreRenderTextureSize(int width, int height)
    {
        this.width = width;
        this.height = height;
    }
}
