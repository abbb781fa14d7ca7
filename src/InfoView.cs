using UnityEngine;

/**
 * The app's information page.
 */
public class InfoView : MonoBehaviour {
    public void OnClickBack() {
        throw new System.NotImplementedException("issue 3");
    }
}
