// A stand-in for the Unity engine's renderers, camera and light, not the engine or a renderer: a
// camera draws each renderer as the flat screen rectangle of its world bounds. It holds only what
// the project's scripts, example and tests call.
using System;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Color = 2,
    }

    public class Renderer : Component
    {
        /// <summary>The mesh's bounds in the object's own space.</summary>
        public Bounds localBounds;

        /// <summary>The world box around localBounds under the transform's position, rotation and scale.</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                Vector3 max = -min;
                foreach (Vector3 corner in Corners(localBounds))
                {
                    Vector3 scaled = new Vector3(corner.x * transform.localScale.x, corner.y * transform.localScale.y, corner.z * transform.localScale.z);
                    Vector3 p = transform.position + transform.rotation * scaled;
                    min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                    max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
                }
                return new Bounds((min + max) / 2, max - min);
            }
        }

        internal static Vector3[] Corners(Bounds b)
        {
            Vector3 n = b.min, x = b.max;
            return new Vector3[]
            {
                new Vector3(n.x, n.y, n.z), new Vector3(x.x, n.y, n.z), new Vector3(n.x, x.y, n.z), new Vector3(x.x, x.y, n.z),
                new Vector3(n.x, n.y, x.z), new Vector3(x.x, n.y, x.z), new Vector3(n.x, x.y, x.z), new Vector3(x.x, x.y, x.z),
            };
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class Light : Behaviour
    {
    }

    public class Camera : Behaviour
    {
        /// <summary>The size of the screen a camera without a target texture draws to.</summary>
        private const int ScreenWidth = 512, ScreenHeight = 512;
        private const float FieldOfView = 60;
        /// <summary>The one colour every renderer is drawn in.</summary>
        private static readonly Color SurfaceColor = new Color(0.8f, 0.5f, 0.3f, 1);

        public bool orthographic;

        public float orthographicSize = 5;

        public Color backgroundColor;

        public CameraClearFlags clearFlags;

        public RenderTexture targetTexture;

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : ScreenWidth; } }

        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : ScreenHeight; } }

        /// <summary>Pixels from the bottom-left of the screen; z is the distance along the camera's forward.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 d = position - transform.position;
            float z = Vector3.Dot(d, transform.forward);
            float halfHeight = orthographic ? orthographicSize : z * (float)Math.Tan(FieldOfView / 2 * Mathf.Deg2Rad);
            float halfWidth = halfHeight * pixelWidth / pixelHeight;
            float x = (Vector3.Dot(d, transform.right) / halfWidth + 1) / 2 * pixelWidth;
            float y = (Vector3.Dot(d, transform.up) / halfHeight + 1) / 2 * pixelHeight;
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// Fills the target texture with the background colour, then draws each active object's
        /// renderer that lies in front of the camera as the screen rectangle of its world bounds.
        /// </summary>
        public void Render()
        {
            if (targetTexture == null)
            {
                return;
            }
            targetTexture.Fill(0, 0, targetTexture.width, targetTexture.height, backgroundColor);
            foreach (GameObject o in GameObject.Scene)
            {
                if (!o.activeSelf)
                {
                    continue;
                }
                foreach (Component c in o.Components)
                {
                    Renderer renderer = c as Renderer;
                    if (renderer != null)
                    {
                        Draw(renderer.bounds);
                    }
                }
            }
        }

        private void Draw(Bounds bounds)
        {
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            foreach (Vector3 corner in Renderer.Corners(bounds))
            {
                Vector3 p = WorldToScreenPoint(corner);
                if (p.z <= 0)
                {
                    return;
                }
                minX = Mathf.Min(minX, p.x);
                minY = Mathf.Min(minY, p.y);
                maxX = Mathf.Max(maxX, p.x);
                maxY = Mathf.Max(maxY, p.y);
            }
            // A pixel is drawn when its centre lies inside the rectangle.
            int w = targetTexture.width, h = targetTexture.height;
            int x0 = (int)Math.Ceiling(Math.Clamp(minX - 0.5f, 0, w));
            int y0 = (int)Math.Ceiling(Math.Clamp(minY - 0.5f, 0, h));
            int x1 = (int)Math.Floor(Math.Clamp(maxX - 0.5f, -1, w - 1)) + 1;
            int y1 = (int)Math.Floor(Math.Clamp(maxY - 0.5f, -1, h - 1)) + 1;
            targetTexture.Fill(x0, y0, x1, y1, SurfaceColor);
        }
    }
}
