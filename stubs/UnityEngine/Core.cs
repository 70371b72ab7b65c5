// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform, RectTransform) and the script attributes. Not Unity: a plain object tree whose
// MonoBehaviour messages are found by reflection and driven by EngineLoop (Loop.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		private string nameValue;
		internal bool destroyed;

		public virtual string name { get { return this.nameValue; } set { this.nameValue = value; } }

		public static implicit operator bool(Object o) {
			return !ReferenceEquals(o, null) && !o.destroyed;
		}

		// As in Unity, a destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b) {
			bool aNull = ReferenceEquals(a, null) || a.destroyed;
			bool bNull = ReferenceEquals(b, null) || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) {
			return !(a == b);
		}

		public override bool Equals(object other) {
			return other is Object o ? this == o : other == null && this.destroyed;
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		public override string ToString() {
			return this.nameValue + " (" + this.GetType().Name + ")";
		}

		/// <summary>A copy: a new GameObject tree with the same component types and copies of their fields
		/// (references into the copied tree point to the copy, as in Unity).</summary>
		public static T Instantiate<T>(T original, Transform parent) where T : Object {
			GameObject source = original is Component c ? c.gameObject : original as GameObject;
			// A null or destroyed original comes back as it is, and so does an Object that is
			// neither a GameObject nor a Component; Unity throws on a null original and clones
			// other Objects.
			if (source == null) return original;
			GameObject copy = GameObject.CloneTree(source, parent);
			if (original is GameObject) return copy as T;
			return copy.GetComponent(original.GetType()) as T;
		}

		/// <summary>
		/// Removal happens at once here, with OnDisable and OnDestroy sent before the call returns;
		/// Unity only marks the object and destroys it after the current Update loop.
		/// </summary>
		public static void Destroy(Object obj) {
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			if (obj is GameObject go) go.DestroyTree();
			else if (obj is Component comp) comp.gameObject.RemoveComponent(comp);
			else obj.destroyed = true;
		}

		/// <summary>
		/// Does nothing here; in Unity it keeps the root object alive when a new scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) {
		}
	}

	public class Component : Object {
		internal GameObject go;
		internal bool awoken;
		internal bool started;

		public GameObject gameObject { get { return this.go; } }
		public Transform transform { get { return this.go.transform; } }
		public override string name { get { return this.go.name; } set { this.go.name = value; } }

		public T GetComponent<T>() { return this.go.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return this.go.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return this.go.GetComponentInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return this.go.GetComponentInParent<T>(); }
		public T[] GetComponents<T>() { return this.go.GetComponents<T>(); }
		public T[] GetComponentsInParent<T>() { return this.go.GetComponentsInParent<T>(); }
	}

	public class Behaviour : Component {
		private bool enabledValue = true;

		public bool enabled {
			get { return this.enabledValue; }
			set {
				if (this.enabledValue == value) return;
				this.enabledValue = value;
				if (this.awoken && !this.destroyed && this.go.activeInHierarchy) {
					Messages.Send(this, value ? "OnEnable" : "OnDisable");
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour {
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine) {
			Coroutine co = new Coroutine(routine);
			this.coroutines.Add(co);
			// As in Unity, the routine runs at once up to its first yield.
			co.Step();
			if (co.done) this.coroutines.Remove(co);
			return co;
		}

		public void StopAllCoroutines() {
			foreach (Coroutine co in this.coroutines) co.done = true;
			this.coroutines.Clear();
		}
	}

	public class GameObject : Object {
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		private readonly RectTransform transformValue;
		private bool activeSelfValue = true;

		public GameObject(string name, params Type[] components) {
			this.name = name;
			all.Add(this);
			// Every GameObject here gets a RectTransform, so a cast of transform to RectTransform
			// always succeeds; in Unity only UI objects have one.
			this.transformValue = new RectTransform();
			this.transformValue.go = this;
			this.components.Add(this.transformValue);
			foreach (Type t in components) this.AddComponent(t);
		}

		public Transform transform { get { return this.transformValue; } }
		public bool activeSelf { get { return this.activeSelfValue; } }

		public bool activeInHierarchy {
			get {
				if (this.destroyed) return false;
				Transform p = this.transformValue.parent;
				return this.activeSelfValue && (p == null || p.gameObject.activeInHierarchy);
			}
		}

		public static GameObject Find(string name) {
			return all.FirstOrDefault(g => !g.destroyed && g.name == name && g.activeInHierarchy);
		}

		public T AddComponent<T>() where T : Component {
			return (T)this.AddComponent(typeof(T));
		}

		public Component AddComponent(Type type) {
			Component c = this.CreateComponent(type);
			if (this.activeInHierarchy) Messages.Awaken(c);
			return c;
		}

		internal Component CreateComponent(Type type) {
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			this.components.Add(c);
			foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true)) {
				if (req.m_Type0 != null && this.GetComponent(req.m_Type0) == null) this.AddComponent(req.m_Type0);
			}
			return c;
		}

		public void SetActive(bool value) {
			if (this.activeSelfValue == value) return;
			bool wasActive = this.activeInHierarchy;
			this.activeSelfValue = value;
			bool isActive = this.activeInHierarchy;
			if (wasActive != isActive) this.HierarchyActiveChanged(isActive);
		}

		internal void HierarchyActiveChanged(bool isActive) {
			foreach (Component c in this.components.ToArray()) {
				if (c.destroyed) continue;
				if (isActive) {
					if (!c.awoken) Messages.Awaken(c);
					else if (c is Behaviour b && b.enabled) Messages.Send(c, "OnEnable");
				} else if (c.awoken) {
					if (c is Behaviour b && b.enabled) Messages.Send(c, "OnDisable");
					if (c is MonoBehaviour mb) mb.StopAllCoroutines();
				}
			}
			foreach (Transform child in this.transformValue.children.ToArray()) {
				if (child.gameObject.activeSelf) child.gameObject.HierarchyActiveChanged(isActive);
			}
		}

		public T GetComponent<T>() {
			foreach (Component c in this.components) if (!c.destroyed && c is T t) return t;
			return default(T);
		}

		public Component GetComponent(Type type) {
			return this.components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
		}

		public T[] GetComponents<T>() {
			return this.components.Where(c => !c.destroyed).OfType<T>().ToArray();
		}

		public T GetComponentInChildren<T>() {
			return this.GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive) {
			T[] found = this.GetComponentsInChildren<T>(includeInactive);
			return found.Length > 0 ? found[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive) {
			List<T> result = new List<T>();
			this.CollectInChildren(result, includeInactive);
			return result.ToArray();
		}

		private void CollectInChildren<T>(List<T> result, bool includeInactive) {
			if (!includeInactive && !this.activeInHierarchy) return;
			result.AddRange(this.GetComponents<T>());
			foreach (Transform child in this.transformValue.children) child.gameObject.CollectInChildren(result, includeInactive);
		}

		public T GetComponentInParent<T>() {
			T[] found = this.GetComponentsInParent<T>();
			return found.Length > 0 ? found[0] : default(T);
		}

		public T[] GetComponentsInParent<T>() {
			List<T> result = new List<T>();
			for (Transform t = this.transformValue; t != null; t = t.parent) {
				if (t.gameObject.activeInHierarchy) result.AddRange(t.gameObject.GetComponents<T>());
			}
			return result.ToArray();
		}

		internal void RemoveComponent(Component c) {
			if (c.awoken && c is Behaviour b && b.enabled && this.activeInHierarchy) Messages.Send(c, "OnDisable");
			if (c.awoken) Messages.Send(c, "OnDestroy");
			if (c is MonoBehaviour mb) mb.StopAllCoroutines();
			c.destroyed = true;
			this.components.Remove(c);
		}

		internal void DestroyTree() {
			foreach (Transform child in this.transformValue.children.ToArray()) child.gameObject.DestroyTree();
			foreach (Component c in this.components.ToArray()) {
				if (!(c is Transform)) this.RemoveComponent(c);
			}
			this.transformValue.SetParentRaw(null);
			this.transformValue.destroyed = true;
			this.destroyed = true;
			all.Remove(this);
		}

		internal static GameObject CloneTree(GameObject source, Transform parent) {
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(source, parent, map);
			foreach (KeyValuePair<Object, Object> pair in map) {
				if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
			}
			if (copy.activeInHierarchy) copy.AwakenTree();
			return copy;
		}

		private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map) {
			GameObject copy = new GameObject(source.name);
			copy.activeSelfValue = source.activeSelfValue;
			copy.transformValue.SetParentRaw(parent);
			map[source] = copy;
			map[source.transformValue] = copy.transformValue;
			foreach (Component c in source.components) {
				if (c is Transform || c.destroyed) continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.go = copy;
				copy.components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in source.transformValue.children) CopyTree(child.gameObject, copy.transformValue, map);
			return copy;
		}

		private void AwakenTree() {
			foreach (Component c in this.components.ToArray()) if (!c.awoken && !c.destroyed) Messages.Awaken(c);
			foreach (Transform child in this.transformValue.children.ToArray()) {
				if (child.gameObject.activeInHierarchy) child.gameObject.AwakenTree();
			}
		}

		/// <summary>As Unity serializes: public and [SerializeField] fields (all fields of stand-in types); arrays and
		/// lists are copied.</summary>
		private static void CopyFields(Object from, Object to, Dictionary<Object, Object> map) {
			for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType) {
				bool standIn = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || t == typeof(Transform) && f.Name == "parentValue") continue;
					if (standIn || f.IsPublic || f.IsDefined(typeof(SerializeField))) f.SetValue(to, Remap(f.GetValue(from), map));
				}
			}
		}

		private static object Remap(object value, Dictionary<Object, Object> map) {
			if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
			if (value is Array a) {
				Array copy = (Array)a.Clone();
				for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
				return copy;
			}
			if (value != null && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>)) {
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in (IList)value) copy.Add(Remap(item, map));
				return copy;
			}
			return value;
		}
	}

	public class Transform : Component, IEnumerable {
		internal readonly List<Transform> children = new List<Transform>();
		private Transform parentValue;
		private Vector3 localPositionValue;
		private Vector3 localScaleValue = Vector3.one;
		private Vector3 eulerValue;

		public bool hasChanged { get; set; }

		public Transform parent {
			get { return this.parentValue; }
			set {
				bool wasActive = this.go.activeInHierarchy;
				this.SetParentRaw(value);
				bool isActive = this.go.activeInHierarchy;
				if (wasActive != isActive) this.go.HierarchyActiveChanged(isActive);
			}
		}

		internal void SetParentRaw(Transform p) {
			if (this.parentValue != null) this.parentValue.children.Remove(this);
			this.parentValue = p;
			if (p != null) p.children.Add(this);
			this.hasChanged = true;
		}

		public Transform root {
			get {
				Transform t = this;
				while (t.parentValue != null) t = t.parentValue;
				return t;
			}
		}

		public int childCount { get { return this.children.Count; } }

		public Transform GetChild(int index) {
			return this.children[index];
		}

		public void SetSiblingIndex(int index) {
			if (this.parentValue == null) return;
			List<Transform> list = this.parentValue.children;
			list.Remove(this);
			list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
		}

		public IEnumerator GetEnumerator() {
			return this.children.ToList().GetEnumerator();
		}

		public Vector3 localPosition {
			get { return this.localPositionValue; }
			set { this.localPositionValue = value; this.hasChanged = true; }
		}

		/// <summary>World position: the parents' positions added up (no rotation or scale in this stand-in).</summary>
		public Vector3 position {
			get { return this.parentValue == null ? this.localPositionValue : this.parentValue.position + this.localPositionValue; }
			set { this.localPosition = this.parentValue == null ? value : value - this.parentValue.position; }
		}

		public Vector3 localScale {
			get { return this.localScaleValue; }
			set { this.localScaleValue = value; this.hasChanged = true; }
		}

		public Vector3 eulerAngles {
			// Angles add up per axis along the parents; Unity composes the rotations and reports
			// angles in 0 to 360, so results match only for turns about one shared axis within
			// that range.
			get { return this.parentValue == null ? this.eulerValue : this.parentValue.eulerAngles + this.eulerValue; }
			set { this.eulerValue = this.parentValue == null ? value : value - this.parentValue.eulerAngles; this.hasChanged = true; }
		}

		public Quaternion rotation {
			get { return Quaternion.Euler(this.eulerAngles); }
		}

		/// <summary>
		/// Only the world position is subtracted; Unity's InverseTransformPoint also undoes the
		/// rotation and scale of this transform and its parents.
		/// </summary>
		public Vector3 InverseTransformPoint(Vector3 point) {
			return point - this.position;
		}
	}

	public class RectTransform : Transform {
		public Vector2 anchoredPosition { get { return this.localPosition; } set { this.localPosition = value; } }
		public Vector2 sizeDelta { get; set; }
		public Vector2 anchorMin { get; set; }
		public Vector2 anchorMax { get; set; }
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

		/// <summary>
		/// The size is sizeDelta alone; in Unity the rect also adds the parent's size times
		/// (anchorMax - anchorMin), so the two match only when the anchors coincide. Example:
		/// sizeDelta (100, 40) with the default pivot gives x = -50, y = -20.
		/// </summary>
		public Rect rect {
			get { return new Rect(-this.pivot.x * this.sizeDelta.x, -this.pivot.y * this.sizeDelta.y, this.sizeDelta.x, this.sizeDelta.y); }
		}
	}

	// Attributes: markers only.
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute {
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class)]
	public class TooltipAttribute : Attribute {
		public TooltipAttribute(string tooltip) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class RangeAttribute : Attribute {
		public RangeAttribute(float min, float max) { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute {
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { this.m_Type0 = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class AddComponentMenu : Attribute {
		public AddComponentMenu(string menuName) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ExecuteInEditMode : Attribute {
	}
}
