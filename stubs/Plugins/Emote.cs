// Stand-in of the E-mote player plug-in (EmotePlayer, EmoteDevice): nothing is drawn or animated; the player
// keeps the data, placement, colours and timeline it is given, and the device is only counted as held.
using UnityEngine;

public class EmotePlayer : MonoBehaviour
{
	public static int deviceHolders { get; private set; }
	public static void requireDevice() { deviceHolders++; }
	public static void releaseDevice() { if (deviceHolders > 0) deviceHolders--; }

	public byte[] data { get; private set; }
	public float scale { get; set; } = 1;
	public Vector2 coord { get; set; }
	public Color vertexColor { get; set; } = Color.white;
	public Color mainColor { get; set; } = Color.white;
	public string timeline { get; private set; }

	public void LoadData(byte[] bytes) { data = bytes; }
	public void PlayTimeline(string label) { PlayTimeline(label, 0); }
	public void PlayTimeline(string label, int flags) { timeline = label; }
	public void Skip() { }
}

public class EmoteDevice : MonoBehaviour
{
	void Awake() { EmotePlayer.requireDevice(); }
	void OnDestroy() { EmotePlayer.releaseDevice(); }
}
