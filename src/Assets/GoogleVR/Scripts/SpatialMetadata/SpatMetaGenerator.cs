using UnityEngine;

/**
 * Writes a copy of an MP4 with Google's spherical video metadata in its video track and, if asked,
 * the default spatial audio box (SA3D) in its audio track.
 */
public class SpatMetaGenerator
{
	private string mInPath;
	private string mOutPath;
	private string mStereo;
	private string mCrop;
	private bool mSpatialAudio;

	public void Initialize(string inPath, string outPath, string stereo, string crop, bool spatialAudio)
	{
		mInPath = inPath;
		mOutPath = outPath;
		mStereo = stereo;
		mCrop = crop;
		mSpatialAudio = spatialAudio;
	}

	public void Generate()
	{
		var metadata = new SpatMetaUtil.Metadata();
		metadata.video = SpatMetaUtil.GenSphericalXML(mStereo, mCrop);
		if (string.IsNullOrEmpty(metadata.video)) {
			Debug.LogError("SpatMetaGenerator: failed to generate metadata");
			return;
		}
		if (mSpatialAudio) {
			metadata.audio = SpatMetaUtil.SPATIAL_AUDIO_DEFAULT_METADATA;
		}
		SpatMetaUtil.InjectMetadata(mInPath, mOutPath, metadata);
	}
}
