using UnityEngine;

/**
 * The app's information page, opened from the preview's portrait and landscape panels.
 */
public class InfoView : MonoBehaviour {
    /** back to the main view as it was left: its preview page is still the open one */
    public void OnClickBack() {
        UIController.GetInstance().OpenMainView();
    }
}
