/*
 * Declares an empty MonoBehaviour that has no fields or behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayDevMp4View : MonoBehaviour {
}
