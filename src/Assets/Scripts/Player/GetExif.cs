using UnityEngine;

/**
 * Reads the lens calibration (UV) a photo or video carries in its metadata.
 */
public class GetExif : MonoBehaviour {
    public string GetUVInfo(string path) {
        throw new System.NotImplementedException("issue 7");
    }
}
