// Stand-in for UnityEngine's rendering components: Camera (orthographic screen-to-world mapping,
// Camera.main by the MainCamera tag), Renderer, SpriteRenderer, Material, Shader and Font. Nothing
// is drawn.
using System.Linq;

namespace UnityEngine
{
	public class Material : Object
	{
		public Material(Material source) { if (source != null) color = source.color; }
		public Material(Shader shader) { }
		public Color color { get; set; } = Color.white;
	}

	public class Shader : Object
	{
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Font : Object { }


	public class Camera : Behaviour
	{
		[SerializeField] bool m_Orthographic = true;
		[SerializeField] float m_OrthographicSize = 5f;

		public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
		public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
		public float fieldOfView { get; set; } = 60f;
		public float depth { get; set; }
		public float nearClipPlane { get; set; } = 0.3f;
		public float aspect { get { return Screen.height == 0 ? 1f : (float)Screen.width / Screen.height; } }

		/// <summary>The first enabled camera tagged MainCamera.</summary>
		public static Camera main
		{
			get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")); }
		}


		/// <summary>Orthographic mapping: the screen's height spans twice orthographicSize around the camera.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float unit = m_OrthographicSize / (Screen.height / 2f);
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * unit, c.y + (p.y - Screen.height / 2f) * unit, c.z + p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			float unit = m_OrthographicSize / (Screen.height / 2f);
			Vector3 c = transform.position;
			return new Vector3((w.x - c.x) / unit + Screen.width / 2f, (w.y - c.y) / unit + Screen.height / 2f, w.z - c.z);
		}

		/// <summary>The ray from the screen point along the camera's view (z).</summary>
		public Ray ScreenPointToRay(Vector3 p)
		{
			Vector3 origin = ScreenToWorldPoint(p);
			return new Ray(new Vector3(origin.x, origin.y, transform.position.z), Vector3.forward);
		}
	}

	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public int sortingOrder { get; set; }
		public Material material { get; set; }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class SpriteRenderer : Renderer
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] Color m_Color = Color.white;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }

		/// <summary>The sprite's bounds placed at the object's position and scaled by its scale.</summary>
		public override Bounds bounds
		{
			get
			{
				if (m_Sprite == null) return new Bounds(transform.position, Vector3.zero);
				Bounds b = m_Sprite.bounds;
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.position + Vector3.Scale(b.center, s), Vector3.Scale(b.size, s));
			}
		}
	}
}
