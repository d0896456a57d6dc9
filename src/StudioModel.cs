/*
 * Holds the studio settings for one model: which renderer gives its size, which local axis is its
 * real front, where its pivot sits, and how to shape its ground shadow. Bounds come from the
 * skinned renderer first, then the mesh renderer, else an empty Bounds. OnDrawGizmos derives
 * RealCenter and RealBottom from the pivot and bounds height, and RealForward and RealRight from
 * the forward choice, drawing both the transform's and the real arrows. SetShadow reads
 * RealCenter, which only OnDrawGizmos assigns in this class.
 */
using UnityEngine;

public class StudioModel : MonoBehaviour
{
	public enum Forward
	{
		PositiveZ, NegativeZ, PositiveX, NegativeX,
	}

	public enum Pivot
	{
		Center, Bottom
	}

	public enum ShadowType
	{
		None, Circle, Ellipse,
	}

	public AnimationClip targetAnimClip;

	public FrameUpdater customizer;

	public SkinnedMeshRenderer skinRndr;

	public MeshRenderer meshRndr;

	/// <summary>
	/// Which local axis is the model's actual front, mapped to RealForward and RealRight in
	/// OnDrawGizmos.
	/// </summary>
	public StudioModel.Forward forward = StudioModel.Forward.PositiveZ;

	public Pivot pivot = Pivot.Bottom;

	public Vector3 RealCenter { get; set; }

	public Vector3 RealBottom { get; set; }

	public Vector3 OriForward { get; set; }

	public Vector3 OriRight { get; set; }

	public Vector3 RealForward { get; set; }

	public Vector3 RealRight { get; set; }

	public GameObject shadow;

	public ShadowType shadowType = ShadowType.Ellipse;

	public float rotateShadow;

	public float circleScale = 1.0f;

	public float majorScale = 1.0f;

	public float minorScale = 1.0f;

	/// <summary>
	/// World-space bounds; with neither renderer set the empty Bounds has zero size, so gizmo
	/// radius and arrow lengths become zero.
	/// </summary>
	public Bounds GetBounds()
	{
		if(skinRndr != null)
		{
			return skinRndr.bounds;
		}
		else if(meshRndr != null)
		{
			return meshRndr.bounds;
		}

		return new Bounds();
	}

	public Bounds GetLocalBounds()
	{
		if(skinRndr != null)
		{
			return skinRndr.localBounds;
		}
		else if(meshRndr != null)
		{
			return meshRndr.bounds;
		}

		return new Bounds();
	}

	void OnDrawGizmos()
	{
		try
		{
			Gizmos.color = Color.yellow;
			// One twentieth of the bounds diagonal, e.g. size (2,4,2) gives magnitude about 4.9
			// and radius about 0.245.
			float radius = GetBounds().size.magnitude / 20;
			Gizmos.DrawSphere(transform.position, radius);
			// With the transform at height 1 and bounds height 4, a Center pivot puts the bottom
			// at y -1, and a Bottom pivot puts the center at y 3.
			if (pivot == Pivot.Center)
			{
				RealCenter = transform.position;
				RealBottom = new Vector3(transform.position.x, transform.position.y - GetBounds().size.y / 2, transform.position.z);
			}
			else if (pivot == Pivot.Bottom)
			{
				RealBottom = transform.position;
				RealCenter = new Vector3(transform.position.x, transform.position.y + GetBounds().size.y / 2, transform.position.z);
			}
			
			//magenta indicates real center
			Gizmos.color = Color.magenta;
			Gizmos.DrawSphere(RealCenter, radius);

			OriForward = transform.forward;
			OriRight = transform.right;
	
			//original forward vector
			Gizmos.color = Color.yellow;
			float forwardLength = GetBounds().size.magnitude;
			Vector3 oriForLineEnd = transform.position + transform.forward * forwardLength;
			Gizmos.DrawLine(transform.position, oriForLineEnd);
			// Arrowhead barbs are a tenth of the shaft length, stepped back along the arrow and
			// out to each side.
			float tmpLen = forwardLength / 10f;
			Vector3 oriForTmpPoint = oriForLineEnd + (-transform.forward) * tmpLen;
			Vector3 oriForTmpPointRi = oriForTmpPoint + transform.right * tmpLen;
			Vector3 oriForTmpPointLe = oriForTmpPoint + (-transform.right) * tmpLen;
			Gizmos.DrawLine(oriForLineEnd, oriForTmpPointRi);
			Gizmos.DrawLine(oriForLineEnd, oriForTmpPointLe);


			// Each case keeps RealRight a quarter turn clockwise from RealForward seen from above,
			// e.g. front +X gives right -Z; the default leaves the previous values.
			switch (forward)
			{
				case Forward.PositiveZ:
					RealForward = transform.forward;
					RealRight = transform.right;
					break;
				case Forward.NegativeZ:
					RealForward = -transform.forward;
					RealRight = -transform.right;
					break;
				case Forward.PositiveX:
					RealForward = transform.right;
					RealRight = -transform.forward;
					break;
				case Forward.NegativeX:
					RealForward = -transform.right;
					RealRight = transform.forward;
					break;
				default:
					break;
			}

			//real forward direction
			Gizmos.color = Color.magenta;
			Vector3 endPoint = RealCenter + RealForward * forwardLength;
			Gizmos.DrawLine(RealCenter, endPoint);
			Vector3 tmpPoint = endPoint + (-RealForward) * tmpLen;
			Vector3 tmpPointRi = tmpPoint + RealRight * tmpLen;
			Vector3 tmpPointLe = tmpPoint + (-RealRight) * tmpLen;
			Gizmos.DrawLine(endPoint, tmpPointRi);
			Gizmos.DrawLine(endPoint, tmpPointLe);
		}
		catch (System.NullReferenceException)
		{
		}
		catch(System.IndexOutOfRangeException)
		{
		}
		catch(UnassignedReferenceException)
		{
		}
	}

	/// <summary>
	/// When running is true the shadow keeps its position and only its scale and rotation change; a
	/// missing shadow, shadow renderer or skinned renderer leaves it untouched.
	/// </summary>
	public void SetShadow(bool running)
	{
		try
		{
			if (shadow == null)
				return;

			Renderer shadowRenderer = shadow.GetComponent<Renderer>();

			if (skinRndr == null || shadowRenderer == null)
				return;

			if (shadowType == ShadowType.None)
			{
				shadow.SetActive(false);
				return;
			}

			// Resetting to unit scale stops repeated calls from compounding the multiplied scale
			// below.
			shadow.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

			if (!running)
				shadow.transform.position = new Vector3(RealCenter.x, RealCenter.y - GetBounds().size.y / 2, RealCenter.z);

			//scale shadow
			if (shadowType == ShadowType.Circle)
			{
				// A model 2 wide and 1 deep under a shadow 4 wide gives scale 0.5, times
				// circleScale.
				float maxScale = Mathf.Max(GetLocalBounds().size.x, GetLocalBounds().size.z);
				float scale = maxScale / shadowRenderer.bounds.size.x;
				scale *= circleScale;
				shadow.transform.localScale = new Vector3(shadow.transform.localScale.x * scale, 1.0f, shadow.transform.localScale.z * scale);
			}
			else if(shadowType == ShadowType.Ellipse)
			{
				shadow.transform.localRotation = Quaternion.identity;
				// Ratios x 2/4 = 0.5 and z 1/4 = 0.25 make x the major axis, so x gets majorScale
				// and z minorScale.
				float xScale = GetLocalBounds().size.x / shadowRenderer.bounds.size.x;
				float zScale = GetLocalBounds().size.z / shadowRenderer.bounds.size.z;
				
				if (xScale >= zScale)
				{
					xScale *= majorScale;
					zScale *= minorScale;
				}
				else
				{
					xScale *= minorScale;
					zScale *= majorScale;
				}

				shadow.transform.localScale = new Vector3(shadow.transform.localScale.x * xScale, 1.0f, shadow.transform.localScale.z * zScale);

				shadow.transform.localRotation = Quaternion.identity;
				
				// Only positive angles rotate the shadow, in degrees about world up through its
				// own position.
				if (rotateShadow > 0)
					shadow.transform.RotateAround(shadow.transform.position, Vector3.up, rotateShadow);
			}

			shadow.SetActive(true);
		}
		catch (System.NullReferenceException ex)
		{
			throw ex;
		}
		catch (UnassignedReferenceException ex)
		{
			throw ex;
		}
	}
}
