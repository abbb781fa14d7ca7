// Stand-in for the renderer's PreRenderManager, which unwarps the dual fisheye picture: keeps the lens calibration (UV)
// and the picture size it is given.
public class PreRenderManager
{
    static readonly PreRenderManager instance = new PreRenderManager();

    public static PreRenderManager Instance { get { return instance; } }

    public string uv;
    public int width, height;

    public void UpdateUV(string uv)
    {
        this.uv = uv;
    }

    public void SetPreRenderTextureSize(int width, int height)
    {
        this.width = width;
        this.height = height;
    }
}
