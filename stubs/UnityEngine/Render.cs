// Stand-in for Unity written for this project (not Unity's code): the orthographic Camera, renderers, Material,
// Texture2D (a pixel buffer the host reads back), LineRenderer (with BakeMesh), Canvas and AudioSource.
using System;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    // Orthographic: orthographicSize is half the view height in world units; the view is Screen.width x Screen.height.
    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public int targetDisplay;
        public float aspect => Screen.width / (float)Screen.height;

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3(l.x / (2f * orthographicSize * aspect) + 0.5f, l.y / (2f * orthographicSize) + 0.5f, l.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 l = new Vector3((p.x / Screen.width - 0.5f) * 2f * orthographicSize * aspect, (p.y / Screen.height - 0.5f) * 2f * orthographicSize, p.z);
            return transform.position + transform.rotation * l;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color32[width * height]; }
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        public void SetPixels32(Color32[] colors) { Array.Copy(colors, pixels, pixels.Length); }
        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
        /// <summary>
        /// Empty: in this stub the pixel array is the only copy, so writes are seen at once, while
        /// in Unity Apply is what uploads set pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
        public Material() { }
        public Material(Material source) { color = source.color; mainTexture = source.mainTexture; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material mat;
        /// <summary>
        /// Unlike Unity, where reading material gives the renderer its own copy of the shared
        /// material, this stub returns the same object as sharedMaterial, so a change reaches every
        /// holder.
        /// </summary>
        public Material material { get { return mat ?? (mat = new Material()); } set { mat = value; } }
        public Material sharedMaterial { get { return mat; } set { mat = value; } }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] pontos = new Vector3[0];
        public Color startColor = Color.white, endColor = Color.white;
        public float startWidth = 1f, endWidth = 1f, widthMultiplier = 1f;
        public bool useWorldSpace = true;

        public int positionCount { get { return pontos.Length; } set { Array.Resize(ref pontos, Math.Max(0, value)); } }
        [Obsolete("Use positionCount")] public void SetVertexCount(int count) { positionCount = count; }
        [Obsolete("Use startColor and endColor")] public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
        public void SetPosition(int index, Vector3 position) { pontos[index] = position; }
        public Vector3 GetPosition(int index) => pontos[index];
        public void SetPositions(Vector3[] positions) { positionCount = positions.Length; Array.Copy(positions, pontos, positions.Length); }

        // A band standing vertically along the line (as tall as the line is wide), in the object's local space,
        // so that level rays hit it once a MeshCollider of this object holds it.
        public void BakeMesh(Mesh mesh, bool useTransform = false)
        {
            int n = pontos.Length;
            var v = new Vector3[2 * n];
            var tri = new int[Math.Max(0, n - 1) * 6];
            for (int i = 0; i < n; i++)
            {
                float h = (n > 1 ? Mathf.Lerp(startWidth, endWidth, i / (float)(n - 1)) : startWidth) * widthMultiplier / 2f;
                Vector3 p = pontos[i];
                Vector3 up = useWorldSpace ? Vector3.up : transform.InverseTransformDirection(Vector3.up);
                v[2 * i] = p - up * h;
                v[2 * i + 1] = p + up * h;
                if (useWorldSpace) { v[2 * i] = transform.InverseTransformPoint(v[2 * i]); v[2 * i + 1] = transform.InverseTransformPoint(v[2 * i + 1]); }
            }
            for (int i = 0; i < n - 1; i++)
            {
                int a = 2 * i;
                tri[6 * i] = a; tri[6 * i + 1] = a + 1; tri[6 * i + 2] = a + 2;
                tri[6 * i + 3] = a + 1; tri[6 * i + 4] = a + 3; tri[6 * i + 5] = a + 2;
            }
            mesh.vertices = v;
            mesh.triangles = tri;
        }
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public int targetDisplay;
        /// <summary>
        /// Empty here; in Unity it forces pending canvas layout and rebuilds at once.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    // No sound: Play is counted in playCount.
    public class AudioSource : Behaviour
    {
        public int playCount;
        public void Play() { playCount++; }
        public void Stop() { }
    }
}
