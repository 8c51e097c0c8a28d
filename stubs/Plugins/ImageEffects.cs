// Stand-in of Unity's Standard Assets image effects (UnityStandardAssets.ImageEffects): nothing is drawn;
// the effects are only switched on and off.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class Grayscale : MonoBehaviour { }
	public class SepiaTone : MonoBehaviour { }
}
