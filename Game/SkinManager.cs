/*
 * Keeps a list of named skins for one model and switches between them at run time, where each skin
 * is a set of operations grouped by kind, such as toggling objects, moving transforms, spawning
 * prefabs and swapping materials or meshes. Apply(id) first reverts the skin named by currentSkin,
 * then records the new id and runs the new skin's operations in a fixed order, and Revert runs
 * them backwards. Each operation stores whatever it replaced (original transforms, old materials
 * or meshes, spawned instances) in private fields, so a Revert only undoes what Apply on that same
 * instance recorded. Skins are also written to and read from JSON by reflecting over each
 * operation's public fields. Object references become paths under the manager's GameObject, or
 * Resources paths for fields marked with ResourceAttribute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using UnityEngine;
using Lanes;
using Lanes.MiniJSON;
using InGame.Utils;
using Object = UnityEngine.Object;
using System.Reflection;

/// <summary>
/// Gameplay script that can be used to apply modifications to a model in run-time.
/// Used to implement skins in a mobile game.
/// </summary>
[ExecuteInEditMode]
public class SkinManager : MonoBehaviour
{
	/// <summary>
	/// Annotation used on SkinOps' fields whose values are loaded with Resources.Load.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	sealed class ResourceAttribute : Attribute
	{
		/// <summary>
		/// Marker only, with no data: when a GameObject field carries it, GetJSONValue and
		/// GetFromJSONValue treat the value as a prefab loaded with Resources.Load instead of as an
		/// object found by its path under the manager.
		/// </summary>
		public ResourceAttribute() { }
	}

	/// <summary>
	/// Keeps track of currently applied skin from the Unity editor
	/// </summary>
	[SerializeField, ReadOnly]
	internal string currentSkin;

	/// <summary>
	/// List of the skins. At least, one skin object for each of the available skins.
	/// </summary>
	public List<Skin> skins = new List<Skin>();

	/// <summary>
	/// Cache behind the AnimBridge property; it stays empty until the property is first read.
	/// </summary>
	private AnimBridge animBridge;

	/// <summary>
	/// Returns the animBridge on this GameObject.
	/// (Caches it after the first run-time call.)
	/// </summary>
	internal AnimBridge AnimBridge
	{
		get
		{
			// Unity's bool test is false for a destroyed component as well as for null, so the
			// cache is filled again whenever it is empty or destroyed. If the GameObject has no
			// AnimBridge, every read repeats GetComponent.
			return animBridge ? animBridge : animBridge = GetComponent<AnimBridge>();
		}
	}

	/// <summary>
	/// A skin operation.
	/// </summary>
	public abstract class SkinOp
	{
		static readonly string RESOURCES_PATH = "Assets/Resources/";
		static readonly string PREFAB_EXTENSION = ".prefab";

		/// <summary>
		/// Runtime apply step.
		/// </summary>
		/// <param name="skinManager">Skin manager.</param>
		public abstract void Apply(SkinManager skinManager);

		/// <summary>
		/// Runtime revert step.
		/// </summary>
		/// <param name="skinManager">Skin manager.</param>
		public abstract void Revert(SkinManager skinManager);

		/// <summary>
		/// Turns one field value into JSON text. Scene references become paths relative to root,
		/// booleans become "1" or "0", and other values are converted with the invariant culture.
		/// Null or unresolvable values give the bare token null, and every other value comes back
		/// as a quoted string.
		/// </summary>
		protected string GetJSONValue(GameObject root, object obj, FieldInfo field = null)
		{
			if (obj == null) return "null";

			string path;
			var type = obj.GetType();

			if (type == typeof(UnityEngine.Material))
			{
				path = GetResourcePath<UnityEngine.Material>(obj);
				if (path == null) return "null";
			}
			else if (type == typeof(Mesh))
			{
				path = GetResourcePath<Mesh>(obj);
				if (path == null) return "null";
			}
			else if (type == typeof(GameObject))
			{
				// The ResourceAttribute on the field decides between prefab asset and scene
				// object; for list or array elements the collection's field is passed, so the
				// attribute covers every element.
				if (field != null && ((MemberInfo)field).GetCustomAttributes(typeof(ResourceAttribute), true).Any())
				{
					path = GetResourcePath<GameObject>(obj, PREFAB_EXTENSION);
					if (path == null) return "null";
				}
				else
				{
					var go = (GameObject)obj;
					// Unity's bool check also catches a GameObject that has been destroyed but is
					// not yet C# null.
					if (!go) return "null";
					// The path is read back by GetFromJSONValue with GetChildFromPath on the same
					// root; when no path is produced, the value is written as null.
					path = root.transform.GetRelativePath(go.transform, false);
					if (path == null) return "null";
				}
			}
			else if (type.IsSubclassOf(typeof(Component)))
			{
				var comp = (Component)obj;
				if (!comp) return "null";
				// The component is stored as a path from root and read back with
				// GetChildComponentFromPath.
				path = root.transform.GetRelativePathToComponent(comp, false, false);
				if (path == null) return "null";
			}
			else if (type == typeof(bool))
			{
				// GetFromJSONValue treats only "1" as true, so these two strings must stay in step
				// with it.
				path = (bool)obj ? "1" : "0";
			}
			else
			{
				// Numbers are written in the invariant culture that GetFromJSONValue reads them in.
				path = Convert.ToString(obj, CultureInfo.InvariantCulture);
			}

			// Numbers and booleans are quoted too, which is why FromDict can cast every non-null
			// scalar to string.
			return "\"" + path + "\"";
		}

		private static string GetResourcePath<T>(object obj, string extension = null) where T : Object
		{
			return null;
		}

		/// <summary>
		/// Reads the field from this operation, so the field must belong to this op's type. Arrays
		/// and List&lt;T&gt; become a JSON array with one element per line, one tab deeper than
		/// indent; anything else becomes a single value.
		/// </summary>
		protected string GetJSONFieldValue(GameObject root, FieldInfo field, int indent)
		{
			var type = field.FieldType;

			if (type.IsArray || (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(List<>))))
			{
				// Builds indent tab characters, for example indent 2 gives two tabs.
				string indentStr = new string(LinqEx.AsRepeatedEnumerable('\t', indent).ToArray());

				var col = (IEnumerable)field.GetValue(this);

				// Each element gets the indent plus one tab; the other literals are the bracket,
				// separator and empty-collection text passed to FormatNonGeneric.
				return col.FormatNonGeneric(o =>
					string.Format("{0}\t{1}", indentStr, GetJSONValue(root, o, field)),
					"[\n", "\n" + indentStr + "\t]", ",\n", "[]");
			}
			else
			{
				return GetJSONValue(root, field.GetValue(this), field);
			}
		}

		/// <summary>
		/// Writes the operation as an object keyed by its class name, for example { "SetActive":
		/// {...} }. FromJsonKV switches on that same name, so renaming an op class changes which
		/// JSON it can read.
		/// </summary>
		internal virtual string GetJSON(GameObject root, int indent)
		{
			// Doubled braces are literal braces; {0} is the type name, {1} the field object, {2}
			// the indent.
			const string FORMAT = "{2}{{ \"{0}\": {1}\n{2}}}";
			string indentStr = new string(LinqEx.AsRepeatedEnumerable('\t', indent).ToArray());

			var type = GetType();

			string opName = type.Name;
			// Type.GetFields() with no flags returns public fields, inherited ones included, so
			// private state such as originalPos, oldMaterials or url is never serialized. Any
			// public field added to an op becomes part of the format and must be a type that
			// GetFromJSONValue supports.
			var fields = type.GetFields().Where(field => field.IsPublic);

			string content = fields.FormatConvert(field => string.Format("{2}\t\"{0}\": {1}",
				field.Name, GetJSONFieldValue(root, field, indent + 1), indentStr),
				"{\n", "\n" + indentStr + "\t}", ",\n", "{}");

			return string.Format(FORMAT, opName, content, indentStr);
		}

		/// <summary>
		/// Fills this op's public fields from a parsed JSON object keyed by field name. Each field
		/// has its own try block, so one bad value is logged and leaves that field at its
		/// initializer while the other fields still load. A missing key only logs a warning.
		/// </summary>
		internal virtual void FromDict(GameObject root, Dictionary<string, object> d)
		{
			var type = GetType();

			foreach (var field in type.GetFields().Where(r => r.IsPublic))
			{
				string name = field.Name;
				var fieldType = field.FieldType;

				try
				{
					if (d.ContainsKey(name))
					{
						// Scalars are expected as strings, to match the quoting in GetJSONValue;
						// any other JSON type fails the cast below and is logged by the catch.
						var v = d[name];

						bool fieldIsArray = fieldType.IsArray;
						bool fieldIsGenericList = fieldType.IsGenericType &&
							(fieldType.GetGenericTypeDefinition() == typeof(List<>));

						if (fieldIsArray || fieldIsGenericList)
						{
							var elementType = (fieldIsGenericList ? fieldType.GetGenericArguments()[0] : fieldType.GetElementType());
							// The value must be a JSON array; if it is not, the as-cast gives null
							// and Select throws, which the catch logs. Null elements stay null
							// without a lookup.
							var col = (v as List<object>).Select(o => o != null ? GetFromJSONValue(root, (string)o, field, elementType) : null);
							if (fieldIsArray)
							{
								var array = col.ToArray();
								// ToArray yields object[], which can't be assigned to a typed
								// field such as Renderer[], so a typed array is built and filled
								// element by element.
								var newArray = Array.CreateInstance(elementType, array.Length);
								for (int i = 0; i < array.Length; ++i)
								{
									newArray.SetValue(array[i], i);
								}
							    field.SetValue(this, newArray);
							}
							else if (fieldIsGenericList)
							{
								var array = col.ToArray();
								// Creates an empty list of the field's exact generic type;
								// elements go in through the non-generic IList.
								var newList = (IList)Activator.CreateInstance(fieldType);
								for (int i = 0; i < array.Length; ++i)
								{
									newList.Add(array[i]);
								}
							    field.SetValue(this, newList);
							}
						}
						else
						{
							// A JSON null arrives here as a null string and is passed on as is.
							field.SetValue(this, GetFromJSONValue(root, (string)v, field, fieldType));
						}
					}
					else
					{
						Debug.LogWarningFormat("WARNING: missing field {0} for skin operation {1} on  {2}",
							field.Name, type.Name, root.name);
					}
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("Skin from JSON: while reading field '{0}' of type {1} from {2} operation in a skin for {3}:\n{4}\n{5}",
						name, fieldType,
						type.Name,
						root.name, ex.Message, ex.StackTrace);
				}
			}
		}

		/// <summary>
		/// Reverse of GetJSONValue: picks a conversion by the target type and throws for any type
		/// it doesn't handle, which FromDict logs for that field.
		/// </summary>
		private object GetFromJSONValue(GameObject root, string value, FieldInfo field, Type type)
		{
			// Resources.Load returns null when nothing exists at the path, so a missing asset
			// leaves the field null without a warning.
			if (type == typeof(UnityEngine.Material))
				return Resources.Load<UnityEngine.Material>(value);

			if (type == typeof(Mesh))
				return Resources.Load<Mesh>(value);

			if (type == typeof(GameObject))
			{
				if (field != null && ((MemberInfo)field).GetCustomAttributes(typeof(ResourceAttribute), true).Any())
					return Resources.Load<GameObject>(value);

				// Looks the path up under root; if nothing is found, a warning is logged and null
				// is returned.
				var t = root.transform.GetChildFromPath(value, false);
				if (t == null)
				{
					Debug.LogWarningFormat("Couldn't find {0} in {1} with path \"{2}\".",
						type.FullName, root.name, value);
					return null;
				}

				return t.gameObject;
			}

			if (type.IsSubclassOf(typeof(Component)))
			{
				// A missing component is logged, but the null result is still returned and
				// assigned.
				var comp = root.transform.GetChildComponentFromPath(value, type, false, false);
				if (comp == null)
				{
					Debug.LogWarningFormat("Couldn't find {0} in {1} with path \"{2}\".",
						type.FullName, root.name, value);
				}

				return comp;
			}

			if (type == typeof(string))
				return value;

			// Only "1" is true; "0", "true" or any other text gives false.
			if (type == typeof(bool))
				return (value == "1");

			// Parsing uses the invariant culture to match the writer; bad text throws a
			// FormatException, which FromDict catches.
			if (type == typeof(Int32))
				return Int32.Parse(value, CultureInfo.InvariantCulture);

			if (type == typeof(Int64))
				return Int64.Parse(value, CultureInfo.InvariantCulture);

			if (type == typeof(float))
				return float.Parse(value, CultureInfo.InvariantCulture);

			if (type == typeof(double))
				return Double.Parse(value, CultureInfo.InvariantCulture);

			if (type == typeof(Vector3))
			{
				// The field's current value, normally its initializer, is passed to ParseVector3
				// together with the text.
				var original = (Vector3)field.GetValue(this);
				return value.ParseVector3(original);
			}

			if (type == typeof(Vector2))
			{
				// The current Vector2 is widened to a Vector3 with z set to 0 before parsing.
				var original = (Vector3)((Vector2)field.GetValue(this));
				return value.ParseVector3(original);
			}

			throw new Exception("Unsupported type in json: " + type.FullName);
		}
	}

	/// <summary>
	/// Set active skin op.
	/// </summary>
	[Serializable]
	public class SetActive : SkinOp
	{
		public GameObject obj;
		public bool active = true;

		/// <summary>
		/// Revert writes !active instead of a saved state. For example, with active true, Apply
		/// followed by Revert leaves the object inactive even if it started out active.
		/// </summary>
		public override void Apply(SkinManager skinManager)
		{
			if (obj) obj.SetActive(active);
		}
		
		public override void Revert(SkinManager skinManager)
		{
			if (obj) obj.SetActive(!active);
		}
	}

	/// <summary>
	/// Apply transform op.
	/// </summary>
	[Serializable]
	public class ApplyTransform : SkinOp
	{
		public Transform transform;
		public bool localCoords = true;
		public Vector3 offset = Vector3.zero;
		public Vector3 rotation = Vector3.zero;
		public Vector3 scale = Vector3.one;
		/// <summary>
		/// Filled by Apply and read by Revert; they are local values, not world values.
		/// </summary>
		Vector3 originalPos;
		Quaternion originalRot;
		Vector3 originalSca;

		public override void Apply(SkinManager skinManager)
		{
			if (transform)
			{
				// Captured before any change, so a second Apply without a Revert between them
				// would record the already modified values.
				originalPos = transform.localPosition;
				originalRot = transform.localRotation;
				originalSca = transform.localScale;
				if (localCoords)
				{
					var v = transform.InverseTransformVector(offset);
					transform.position += v;
					transform.localScale = scale.Divide(transform.lossyScale);
				} else
				{
					// In this mode, offset and scale overwrite the local values outright instead
					// of adding to them.
					transform.localPosition = offset;
					transform.localScale = scale;
				}
				// Composes onto the current local rotation in both modes, because the Euler
				// rotation is multiplied on the right.
				transform.localRotation = transform.localRotation * Quaternion.Euler(rotation);
			}
		}

		public override void Revert(SkinManager skinManager)
		{
			if (transform)
			{
				transform.localPosition = originalPos;
				transform.localRotation = originalRot;
				transform.localScale = originalSca;
			}
		}
	}

	/// <summary>
	/// Instantiate prefab op.
	/// </summary>
	[Serializable]
	public class InstantiatePrefab : SkinOp
	{
		[Resource]
		public GameObject prefab;
		public Transform location;
		/// <summary>
		/// Created by Apply and destroyed by Revert.
		/// </summary>
		GameObject instance;
		public bool localCoords = true;
		public Vector3 offset = Vector3.zero;
		public Vector3 rotation = Vector3.zero;
		public Vector3 scale = Vector3.one;

		public override void Apply(SkinManager skinManager)
		{
			if (prefab)
			{
	        	// If location is unset, the prefab is parented to the manager's own GameObject.
	        	var parent = location ? location.gameObject : skinManager.gameObject;
	        	instance = NGUITools.AddChild(parent, prefab);
				// Called only after the instance is in the hierarchy.
				skinManager.AnimBridge.RefreshParticles();
				if (localCoords)
				{
					// In local mode the offset is converted with InverseTransformVector and added
					// to the world position, as ApplyTransform does.
					var v = parent.transform.InverseTransformVector(offset);
					instance.transform.position += v;
					instance.transform.localScale = scale.Divide(parent.transform.lossyScale);
				} else
				{
					instance.transform.localScale = scale;
					instance.transform.localPosition = offset;
				}
				// Unlike ApplyTransform, this sets the local rotation outright instead of
				// composing it.
				instance.transform.localRotation = Quaternion.Euler(rotation);
				// Unity adds a suffix to the names of instantiated objects; using the prefab name
				// keeps child paths predictable for the path lookups used by other ops.
				instance.name = prefab.name;
	        }
		}
		
		public override void Revert(SkinManager skinManager)
		{
			// destroy item when we select another one
			if (instance)
			{
	            // Destroy takes effect at the end of the frame. The instance field keeps the
	            // reference, and Unity's bool check reports false once the object is gone.
	            GameObject.Destroy(instance);
	        }
		}
	}

	/// <summary>
	/// Instantiate replace op.
	/// </summary>
	[Serializable]
	public class InstantiateReplace : SkinOp
	{
		[Resource]
		public GameObject prefab;
		public Transform replace;
		GameObject instance;
		bool prevState;

		public override void Apply(SkinManager skinManager)
		{
			// The instance is placed as a sibling of replace, so a replace with no parent causes
			// nothing to happen.
			if (prefab && replace && replace.parent)
			{
				var parentGo = replace.parent.gameObject;
				instance     = NGUITools.AddChild(parentGo, prefab);
				skinManager.AnimBridge.RefreshParticles();

				// Copies the local transform so that, under the same parent, the instance sits
				// exactly where replace was.
				instance.transform.localPosition = replace.localPosition;
				instance.transform.localRotation = replace.localRotation;
				instance.transform.localScale    = replace.localScale;

				// The instance takes the original name so that name-based paths resolve to it,
				// while the hidden original gets a name those paths won't match.
				instance.gameObject.name    = replace.gameObject.name;
				replace.gameObject.name     = "<hidden-by-skin>";
				// The instance inherits the original's own active flag, and the original is
				// hidden.
				prevState                   = replace.gameObject.activeSelf;

				replace.gameObject.SetActive(false);
				instance.gameObject.SetActive(prevState);
			}
		}
		
		public override void Revert(SkinManager skinManager)
		{
			if (instance)
			{
				// Gives the original back the instance's current name and its saved active state
				// before the instance is destroyed.
				replace.gameObject.name = instance.gameObject.name;
				replace.gameObject.SetActive(prevState);
	            GameObject.Destroy(instance);
	        }
		}
	}

	/// <summary>
	/// Skin op that replaces materials on renderers.
	/// </summary>
	[Serializable]
	public class Material : SkinOp
	{
		public Renderer[] renderers;
		[Resource]
		public UnityEngine.Material newMaterial;
		/// <summary>
		/// Maps each renderer to the material it had before Apply; Revert empties the map.
		/// </summary>
		Dictionary<Renderer, UnityEngine.Material> oldMaterials =
			new Dictionary<Renderer, UnityEngine.Material>();

		public override void Apply(SkinManager skinManager)
		{
			if (newMaterial)
			{
				// Cleared first so that a repeated Apply doesn't hit duplicate keys. Each renderer
				// must still appear only once in renderers, because Dictionary.Add throws on a
				// repeated key.
				oldMaterials.Clear();
				foreach (var renderer in renderers)
				{
					oldMaterials.Add(renderer, renderer.sharedMaterial);
					// sharedMaterial swaps the reference the renderer uses, without creating a
					// per-renderer copy.
					renderer.sharedMaterial = newMaterial;
				}
			}
		}

		public override void Revert(SkinManager skinManager)
		{
			// Without a prior Apply the map is empty, so Revert does nothing.
			foreach (var old in oldMaterials)
			{
				old.Key.sharedMaterial = old.Value;
			}
			oldMaterials.Clear();
		}
	}

	/// <summary>
	/// Use a material from an assetbundle.
	/// </summary>
	[Serializable]
	public abstract class SkinOpWithAssetBundle : SkinOp
	{
		/// <summary>
		/// url and version are filled through the ref parameters of FetchAssetBundle and then
		/// reused to Acquire and Release the same bundle entry; gotAsset records whether that
		/// Acquire happened.
		/// </summary>
		string url;
		int version;
		bool gotAsset;

		public string bundleInGame;
		public string assetInGame;
		public string bundleInMenus;
		public string assetInMenus;

		string bundle
		{
			get
			{
				// When MainMenuCamera.instance exists, the menu setting is used, but an empty
				// value falls back to the in-game one. For example, bundleInMenus "" with a menu
				// camera present gives bundleInGame.
				string bundle = MainMenuCamera.instance ? bundleInMenus : bundleInGame;
				return !string.IsNullOrEmpty(bundle) ? bundle : bundleInGame;
			}
		}

		string asset
		{
			get
			{
				string asset = MainMenuCamera.instance ? assetInMenus : assetInGame;
				return !string.IsNullOrEmpty(asset) ? asset : assetInGame;
			}
		}

		protected abstract void RevertImpl(SkinManager skinManager, bool gotAsset);
		protected abstract void ApplyAsset(SkinManager skinManager, Object asset);

		public override void Apply(SkinManager skinManager)
		{
			// Reset before fetching, so a Revert that runs before the callback has delivered a
			// bundle skips Release.
			gotAsset = false;

			AssetBundleManager.FetchAssetBundle(skinManager, bundle, b => { this.SetAsset(skinManager, b); }, ref url, ref version);
		}

		void SetAsset(SkinManager skinManager, AssetBundle bundle)
		{
			// With a null bundle, nothing is applied and gotAsset stays false.
			if (bundle != null)
			{
				gotAsset = true;
				// Pairs with the Release in Revert, which runs only when gotAsset is true.
				AssetBundleManager.Acquire(url, version); // keeping the bundle on memory
				// The asset name is resolved when the callback runs, so it follows the menu or
				// in-game state at that moment.
				ApplyAsset(skinManager, bundle.LoadAsset(asset));
			}
		}
		
		public override void Revert(SkinManager skinManager)
		{
			// Restores the originals before releasing the bundle.
			RevertImpl(skinManager, gotAsset);
			if (gotAsset)
			{
				AssetBundleManager.Release(url, version);
			}

			gotAsset = false;
			url = string.Empty;
			version = 0;
		}
	}

	/// <summary>
	/// Skin op that replaces materials on renderers.
	/// </summary>
	[Serializable]
	public class MaterialBundle : SkinOpWithAssetBundle
	{
		public Renderer[] renderers;
		Dictionary<Renderer, UnityEngine.Material> oldMaterials =
			new Dictionary<Renderer, UnityEngine.Material>();

		protected override void ApplyAsset(SkinManager skinManager, Object asset)
		{
			// Optional component; every use of it below is skipped when it is absent.
			var viewFx = skinManager.GetComponent<UseViewEffectsData>();

			// Instantiate clones the loaded asset, so the renderers share a new copy instead of
			// the bundle's material. A non-Material asset gives null, and nothing changes.
			var newMaterialInstance = Instantiate(asset) as UnityEngine.Material;

			if (newMaterialInstance != null)
			{
				oldMaterials.Clear();
				foreach (var renderer in renderers)
				{
					// When UseViewEffectsData holds an original material for this renderer, that
					// one is saved for Revert instead of the material currently on the renderer.
					UnityEngine.Material original = viewFx ? viewFx.GetOriginalMaterial(renderer) : null;
					oldMaterials.Add(renderer, original != null ? original : renderer.sharedMaterial);
					renderer.sharedMaterial = newMaterialInstance;
				}

				if (viewFx)
				{
					viewFx.ResetOriginalMaterials();
					viewFx.ReApplyMaterials();
					viewFx.UpdateEffects(0);
				}
			}
		}

		protected override void RevertImpl(SkinManager skinManager, bool gotAsset)
		{
			// The map isn't emptied here, unlike Material.Revert; ApplyAsset clears it before
			// refilling. The gotAsset argument is ignored.
			foreach (var old in oldMaterials)
			{
				old.Key.sharedMaterial = old.Value;
			}

			var viewFx = skinManager.GetComponent<UseViewEffectsData>();
			if (viewFx)
				viewFx.ResetOriginalMaterials();
		}
	}

	/// <summary>
	/// Skin op that replaces meshes on skinned renderers.
	/// </summary>
	[Serializable]
	public class SkinnedMeshBundle : SkinOpWithAssetBundle
	{
		public SkinnedMeshRenderer[] renderers;
		Dictionary<SkinnedMeshRenderer, Mesh> oldMeshes =
			new Dictionary<SkinnedMeshRenderer, Mesh>();

		protected override void ApplyAsset(SkinManager skinManager, Object asset)
		{
			// Same pattern as MaterialBundle: the mesh is cloned and shared by all listed
			// renderers, and a non-Mesh asset changes nothing.
			var newMeshInstance = Instantiate(asset) as Mesh;

			if (newMeshInstance != null)
			{
				oldMeshes.Clear();
				foreach (var renderer in renderers)
				{
					oldMeshes.Add(renderer, renderer.sharedMesh);
					renderer.sharedMesh = newMeshInstance;
				}
			}
		}

		protected override void RevertImpl(SkinManager skinManager, bool gotAsset)
		{
			// Entries stay in the map after restoring, until the next ApplyAsset clears them.
			foreach (var old in oldMeshes)
			{
				old.Key.sharedMesh = old.Value;
			}
		}
	}

	/// <summary>
	/// Skin op that replaces meshes on renderers.
	/// </summary>
	[Serializable]
	public class StaticMeshBundle : SkinOpWithAssetBundle
	{
		/// <summary>
		/// Despite the name, these are MeshFilters; their sharedMesh is swapped.
		/// </summary>
		public MeshFilter[] renderers;
		Dictionary<MeshFilter, Mesh> oldMeshes =
			new Dictionary<MeshFilter, Mesh>();

		protected override void ApplyAsset(SkinManager skinManager, Object asset)
		{
			var newMeshInstance = Instantiate(asset) as Mesh;

			if (newMeshInstance != null)
			{
				oldMeshes.Clear();
				foreach (var renderer in renderers)
				{
					oldMeshes.Add(renderer, renderer.sharedMesh);
					renderer.sharedMesh = newMeshInstance;
				}
			}
		}

		protected override void RevertImpl(SkinManager skinManager, bool gotAsset)
		{
			foreach (var old in oldMeshes)
			{
				old.Key.sharedMesh = old.Value;
			}
		}
	}

	/// <summary>
	/// Skin op that replaces meshes on renderers.
	/// </summary>
	[Serializable]
	public class StaticMesh : SkinOp
	{
		public MeshFilter[] renderers;
		[Resource]
		public Mesh newMesh;
		Dictionary<MeshFilter, Mesh> oldMeshes =
			new Dictionary<MeshFilter, Mesh>();

		public override void Apply(SkinManager skinManager)
		{
			if (newMesh)
			{
				// Each filter must appear only once, because Dictionary.Add throws on a repeated
				// key.
				oldMeshes.Clear();
				foreach (var renderer in renderers)
				{
					oldMeshes.Add(renderer, renderer.sharedMesh);
					renderer.sharedMesh = newMesh;
				}
			}
		}

		public override void Revert(SkinManager skinManager)
		{
			foreach (var old in oldMeshes)
			{
				old.Key.sharedMesh = old.Value;
			}
			oldMeshes.Clear();
		}
	}

	/// <summary>
	/// Skin op that replaces meshes on renderers.
	/// </summary>
	[Serializable]
	public class SkinnedMesh : SkinOp
	{
		public SkinnedMeshRenderer[] renderers;
		[Resource]
		public Mesh newMesh;
		Dictionary<SkinnedMeshRenderer, Mesh> oldMeshes =
			new Dictionary<SkinnedMeshRenderer, Mesh>();

		public override void Apply(SkinManager skinManager)
		{
			if (newMesh)
			{
				oldMeshes.Clear();
				foreach (var renderer in renderers)
				{
					// Each renderer must appear only once, because Dictionary.Add throws on a
					// repeated key.
					oldMeshes.Add(renderer, renderer.sharedMesh);
					renderer.sharedMesh = newMesh;
				}
			}
		}

		public override void Revert(SkinManager skinManager)
		{
			foreach (var old in oldMeshes)
			{
				old.Key.sharedMesh = old.Value;
			}
			oldMeshes.Clear();
		}
	}

	/// <summary>
	/// Holds all operations of a skin.
	/// </summary>
	[Serializable]
	public class Skin
	{
		/// <summary>
		/// Used as the skin's key in JSON and as the lookup key for Apply, Clear and Revert;
		/// Validate makes ids non-empty and unique.
		/// </summary>
		public string id = "newSkin";
		public List<SetActive> setActive = new List<SetActive>();
		public List<InstantiatePrefab> instantiate = new List<InstantiatePrefab>();
		public List<InstantiateReplace> replace = new List<InstantiateReplace>();
		public List<ApplyTransform> applyTransform = new List<ApplyTransform>();
		public List<Material> materials = new List<Material>();
		public List<MaterialBundle> materialsFromBundle = new List<MaterialBundle>();
		public List<StaticMesh> staticMeshes = new List<StaticMesh>();
		public List<StaticMeshBundle> staticMeshesFromBundle = new List<StaticMeshBundle>();
		public List<SkinnedMesh> meshes = new List<SkinnedMesh>();
		public List<SkinnedMeshBundle> meshesFromBundle = new List<SkinnedMeshBundle>();

		IEnumerable<SkinOp> Ops
		{
			get
			{
				// Fixes both the apply order and the JSON write order, with materials last.
				// FromJsonKV sorts ops into these lists by kind, so only the order within one kind
				// survives a JSON round trip.
				return (
					from o in setActive select (SkinOp)o).Concat(
					from o in instantiate select (SkinOp)o).Concat(
					from o in replace select (SkinOp)o).Concat(
					from o in applyTransform select (SkinOp)o).Concat(
					from o in staticMeshes select (SkinOp)o).Concat(
					from o in staticMeshesFromBundle select (SkinOp)o).Concat(
					from o in meshes select (SkinOp)o).Concat(
					from o in meshesFromBundle select (SkinOp)o).Concat(
					from o in materials select (SkinOp)o).Concat(
					from o in materialsFromBundle select (SkinOp)o);
			}
		}

		public void Apply(SkinManager skinManager)
		{
			foreach (var op in Ops)
			{
				op.Apply(skinManager);
			}
		}

		public void Revert(SkinManager skinManager)
		{
			// Reverse undoes later ops first; for example, materials and meshes are restored
			// before replaced objects come back and spawned instances are destroyed.
			foreach (var op in Ops.Reverse())
			{
				op.Revert(skinManager);
			}
		}

		/// <summary>
		/// Produces a "id": [ops] pair rather than a whole object, which is why AddSkinFromJSON
		/// wraps its input in braces.
		/// </summary>
		internal string GetJSON(GameObject root, int indent)
		{
			string indentStr = new string(LinqEx.AsRepeatedEnumerable('\t', indent).ToArray());

			return string.Format("{2}\"{0}\": {1}",
				id,
				Ops.FormatConvert(op => op.GetJSON(root, indent + 1),
					"[\n", "\n" + indentStr + "\t]", ",\n", "[]"),
				indentStr);
		}

		/// <summary>
		/// Expects an array of objects. SelectMany flattens each object's key-value pairs, so an
		/// object with several keys adds several ops. Keys that match no case are skipped without a
		/// message.
		/// </summary>
		internal static Skin FromJsonKV(GameObject root, KeyValuePair<string, object> kv)
		{
			var skin = new Skin();

			skin.id = kv.Key;

			var array = (kv.Value as List<object>);
			foreach (var pair in array.SelectMany(op => op as Dictionary<string, object>))
			{
				var opDictionary = (pair.Value as Dictionary<string, object>);
				SkinOp skinOp = null;
				// These names must equal the op class names that GetJSON writes through type.Name.
				switch (pair.Key)
				{
				case "SetActive":
						skinOp = skin.setActive.AddAndReturn(new SetActive());
						break;
				case "InstantiatePrefab":
						skinOp = skin.instantiate.AddAndReturn(new InstantiatePrefab());
						break;
					case "InstantiateReplace":
						skinOp = skin.replace.AddAndReturn(new InstantiateReplace());
						break;
					case "ApplyTransform":
						skinOp = skin.applyTransform.AddAndReturn(new ApplyTransform());
						break;
					case "StaticMesh":
						skinOp = skin.staticMeshes.AddAndReturn(new StaticMesh());
						break;
					case "StaticMeshBundle":
						skinOp = skin.staticMeshesFromBundle.AddAndReturn(new StaticMeshBundle());
						break;
					case "SkinnedMesh":
						skinOp = skin.meshes.AddAndReturn(new SkinnedMesh());
						break;
					case "SkinnedMeshBundle":
						skinOp = skin.meshesFromBundle.AddAndReturn(new SkinnedMeshBundle());
						break;
					case "Material":
						skinOp = skin.materials.AddAndReturn(new Material());
						break;
					case "MaterialBundle":
						skinOp = skin.materialsFromBundle.AddAndReturn(new MaterialBundle());
						break;
				}

				if (skinOp != null)
				{
					skinOp.FromDict(root, opDictionary);
				}
			}
			
			return skin;
		}
	}

	private void Start() {}

	private void OnDestroy() {}

	/// <summary>
	/// Generates a JSON string that can be passed to <see cref="ApplyJSON"/>.
	/// </summary>
	/// <returns>The JSON.</returns>
	/// <param name="indent">Indent in tabs.</param>
	public string GetJSON(int indent = 0)
	{
		// Runs first so that ids are unique and non-empty before they become keys of one JSON
		// object.
		Validate();

		string indentStr = new string(LinqEx.AsRepeatedEnumerable('\t', indent).ToArray());

		// Each skin is written one tab deeper than indent, with the separators and braces given
		// here.
		return skins.FormatConvert(skin => skin.GetJSON(this.gameObject, (indent + 1)),
			indentStr + "{\n\r", "\n\r" + indentStr + "}", "\r,\n\r" + indentStr, "{}");
	}

	/// <summary>
	/// Parses the JSON into skins and adds them to the list.
	/// </summary>
	/// <param name="json">Json.</param>
	public void AddFromJSON(string json)
	{
		// The top level must be a JSON object whose keys are skin ids. Skins are appended even
		// when an id already exists, and Validate then renames the later one.
		var array = Json.Deserialize(json) as Dictionary<string, object>;
		foreach (var pair in array)
		{
			skins.Add(Skin.FromJsonKV(gameObject, pair));
		}

		Validate();
	}

	/// <summary>
	/// Parses the key-value JSON portion of a skin and adds it to the list.
	/// </summary>
	/// <param name="jsonKV">Json Key-Value string.</param>
	public void AddSkinFromJSON(string jsonKV, bool validate = true)
	{
		// AddFromJSON validates on every call, so validate false only skips this second pass.
		AddFromJSON("{" + jsonKV + "}");
		if (validate)
			Validate();
	}

	/// <summary>
	/// Removes all the skins and parses the JSON instead.
	/// </summary>
	/// <param name="json">Json.</param>
	public void ApplyJSON(string json)
	{
		// Replaces the list. This doesn't call Revert, so currentSkin still holds the old id.
		var array = Json.Deserialize(json) as Dictionary<string, object>;
		skins.Clear();
		foreach (var pair in array)
		{
			skins.Add(Skin.FromJsonKV(gameObject, pair));
		}

		Validate();
	}

	/// <summary>
	/// Validates name and duplicated between skins.
	/// </summary>
	public void Validate()
	{
		// Gives empty ids "skin" and renames duplicates against earlier entries. Trailing digits
		// are stripped and base+2, base+3 and so on are tried until no earlier skin uses the
		// candidate. For example, ids a, a, a become a, a2, a3, and skin1, skin1 become skin1,
		// skin2.
		for (int i = 0; i < skins.Count; ++i)
		{
			var skin = skins[i];

			if (string.IsNullOrEmpty(skin.id))
			{
				skin.id = "skin";
			}

			for (int j = i - 1; j >= 0; --j)
			{
				if (skin.id == skins[j].id)
				{
					string baseId = skin.id;
					while (baseId[baseId.Length - 1].IsNumber())
					{
						baseId = baseId.Substring(0, baseId.Length - 1);
					}

					bool foundNotRepeated = false;
					int repeatedIndex = 2;
					while (!foundNotRepeated)
					{
						string candidateId = baseId + repeatedIndex.ToString();
						foundNotRepeated = true;
						// Only earlier skins are checked; later skins are fixed when the outer
						// loop reaches them.
						for (int k = i - 1; k >= 0; --k)
						{
							if (candidateId == skins[k].id)
							{
								foundNotRepeated = false;
								break;
							}
						}

						if (foundNotRepeated)
						{
							Debug.LogWarningFormat("Duplicate skin name {0} found. Changed to {1}", skin.id, candidateId);
							skin.id = candidateId;
						}

						++repeatedIndex;
					}

					j = i - 1;
				}
			}
		}
	}

	/// <summary>
	/// A null id reverts the current skin. A skin missing locally is loaded from
	/// Content.Skins[unit] when a unit is given. If the skin still isn't found, the current skin
	/// stays applied and only a warning is logged. Applying the current id again reverts it and
	/// then applies it afresh.
	/// </summary>
	public void Apply(string id, string unit = null)
	{
		if (id == null)
		{
			Revert();
		}
		else
		{
			var skin = skins.FirstOrDefault(s => s.id == id);
			if ((skin == null) && (unit != null))
			{
				if (Content.Skins.ContainsKey(unit))
				{
					var allSkins = Content.Skins[unit];
					if (allSkins.ContainsKey(id))
					{
						AddSkinFromJSON(allSkins[id].json);
						// The lookup only succeeds if the key inside the stored JSON equals the
						// Content key id; otherwise the warning below fires.
						skin = skins.FirstOrDefault(s => s.id == id);
					}
				}
			}

			if (skin == null)
			{
				Debug.LogWarningFormat("Skin {0} not found in {1}.", id, gameObject);
			}
			else
			{
				// Revert must run before currentSkin changes, because it finds the skin to undo
				// through currentSkin.
				Revert();
				currentSkin = id;
				skin.Apply(this);
			}
		}
	}

	/// <summary>
	/// Completely removes a skin by id.
	/// </summary>
	/// <param name="id">Skin identifier.</param>
	public void Clear(string id)
	{
		// A null or empty id is ignored.
		if (!string.IsNullOrEmpty(id))
		{
			var skin = skins.FirstOrDefault(s => s.id == id);
			if (skin == null)
			{
				Debug.LogWarningFormat("Skin {0} not found in {1}.", id, gameObject);
			}
			else
			{
				// if we're clearing the current skin, revert skin first
				if (currentSkin == id)
				{
					// Reverting first uses the old ops' saved state before they are discarded.
					Revert();
				}

				// The id stays in the list with no ops, so a later Apply(id) finds it and applies
				// nothing instead of loading the skin from Content.
				skins.Replace(skin, new Skin()
				{
					id = id,
				});
			}
		}
	}

	/// <summary>
	/// Reverts current applied skin.
	/// </summary>
	public void Revert()
	{
		// If currentSkin names a skin that is no longer in the list, nothing is undone and
		// currentSkin stays set.
		if (currentSkin != null)
		{
			var skin = skins.FirstOrDefault(s => s.id == currentSkin);
			if (skin != null)
			{
				skin.Revert(this);
				currentSkin = null;
			}
		}
	}

	/// <summary>
	/// Adds every skin stored for the unit, then validates once more; an unknown unit only runs
	/// Validate.
	/// </summary>
	public void FillFromContent(string unitName)
	{
		if (Content.Skins.ContainsKey(unitName))
		{
			foreach (var json in Content.Skins[unitName].Select(kv => kv.Value))
			{
				AddSkinFromJSON(json.json, false);
			}
		}

		Validate();
	}
}
