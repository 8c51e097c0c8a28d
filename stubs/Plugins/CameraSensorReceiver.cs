// Stand-in of the VR camera-sensor plug-in (CameraSensorReceiver): no head tracking; the camera follows the
// sensor transform it is given.
using UnityEngine;

public class CameraSensorReceiver : MonoBehaviour
{
	public Transform sensor;
	public Quaternion offset = Quaternion.identity;

	public void Reset() { if (sensor != null) sensor.localRotation = Quaternion.identity; }

	void LateUpdate()
	{
		if (sensor != null) transform.rotation = offset * sensor.rotation;
	}
}
