/**
 * Writes Google's spherical (and spatial audio) metadata into an MP4.
 */
public class SpatMetaGenerator
{
	public void Initialize(string inPath, string outPath, string stereo, string crop, bool spatialAudio)
	{
		throw new System.NotImplementedException("issue 8");
	}

	public void Generate()
	{
		throw new System.NotImplementedException("issue 8");
	}
}
