// Stand-in of the E-mote player plug-in (EmotePlayer): nothing is drawn or animated; the device is only
// counted as held or released.
using UnityEngine;

public class EmotePlayer : MonoBehaviour
{
	public static int deviceHolders { get; private set; }
	public static void requireDevice() { deviceHolders++; }
	public static void releaseDevice() { if (deviceHolders > 0) deviceHolders--; }
}
