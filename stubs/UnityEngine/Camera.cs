// Stand-in for UnityEngine.Camera (Unity engine): holds its settings and does a camera's projection math (perspective or orthographic); renders nothing.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float depth;
        public int cullingMask = -1;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        /// <summary>
        /// Read-only here, always derived from Screen size and rect; Unity's Camera.aspect can also
        /// be set to override that ratio.
        /// </summary>
        public float aspect { get { return (float)Screen.width * rect.width / (Screen.height * rect.height); } }
        public int pixelWidth { get { return Mathf.RoundToInt(Screen.width * rect.width); } }
        public int pixelHeight { get { return Mathf.RoundToInt(Screen.height * rect.height); } }

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
        }

        public static Camera[] allCameras { get { return Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray(); } }

        // Half the view's height and width at distance 1 (perspective) or in world units (orthographic).
        private Vector2 HalfExtent()
        {
            float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        /// <summary>x and y from 0 to 1 across the view, z the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfExtent();
            float d = orthographic ? 1f : local.z;
            if (d == 0f) d = 1e-6f;
            return new Vector3(0.5f + local.x / (d * half.x) * 0.5f, 0.5f + local.y / (d * half.y) * 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtent();
            float d = orthographic ? 1f : position.z;
            var local = new Vector3((position.x - 0.5f) * 2f * half.x * d, (position.y - 0.5f) * 2f * half.y * d, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3((rect.x + v.x * rect.width) * Screen.width, (rect.y + v.y * rect.height) * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var v = new Vector3((position.x / Screen.width - rect.x) / rect.width, (position.y / Screen.height - rect.y) / rect.height, position.z);
            return ViewportToWorldPoint(v);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3((position.x / Screen.width - rect.x) / rect.width, (position.y / Screen.height - rect.y) / rect.height, position.z);
        }

        /// <summary>From the near plane through the viewport point (along the view direction when orthographic).</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            // For an orthographic camera this origin is taken at viewport z 0, on the camera's own
            // plane, while Unity starts the ray on the near clip plane; perspective rays start at
            // nearClipPlane here as in Unity.
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, orthographic ? 0f : nearClipPlane));
            Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, orthographic ? 1f : farClipPlane));
            if (orthographic) far = near + transform.rotation * Vector3.forward;
            return new Ray(near, far - near);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3((rect.x + position.x * rect.width) * Screen.width, (rect.y + position.y * rect.height) * Screen.height, position.z);
        }
    }

    public struct LayerMask
    {
        // The project's layers; Unity's built-in ones unless the host adds the project's (SetLayerName).
        private static readonly string[] names = new string[32];

        static LayerMask()
        {
            names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI";
        }

        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { value = intVal }; }

        /// <summary>Names a layer, as the project's tag and layer settings do.</summary>
        public static void SetLayerName(int layer, string name) { names[layer] = name; }

        public static int NameToLayer(string layerName) { return System.Array.IndexOf(names, layerName); }
        public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? names[layer] ?? "" : ""; }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }
}
