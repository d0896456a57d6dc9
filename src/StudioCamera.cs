/*
 * Forces the attached camera orthographic on each gizmo draw and marks it green.
 */
using UnityEngine;

public class StudioCamera : MonoBehaviour
{
	void OnDrawGizmos()
	{
		Camera camera = gameObject.GetComponent<Camera>();
		camera.orthographic = true;
		Gizmos.color = Color.green;
		Gizmos.DrawSphere(transform.position, 0.5f);
	}
}
