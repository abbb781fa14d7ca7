using UnityEngine;

/**
 * Receives the camera's messages and hands them to the views.
 */
public class UNService : MonoBehaviour {
	public static UNService getInstance() {
		throw new System.NotImplementedException("issue 5");
	}
	public void disConnectDevice(int sid) {
		throw new System.NotImplementedException("issue 5");
	}
	public void deInitService() {
		throw new System.NotImplementedException("issue 5");
	}
}
