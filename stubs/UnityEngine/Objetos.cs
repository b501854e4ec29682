// Stand-in for Unity written for this project (not Unity's code): Object (null when destroyed, Instantiate with
// Unity's cloning rules, deferred Destroy), GameObject (tags, layers, activation), Component, Behaviour,
// MonoBehaviour (messages by reflection, coroutines), Transform and RectTransform, Sprite and the attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destruido;
        [NonSerialized] string nome = "";

        public virtual string name { get { return nome; } set { nome = value; } }

        static bool Nulo(Object o) => ReferenceEquals(o, null) || o.destruido;
        public static bool operator ==(Object a, Object b) { bool an = Nulo(a), bn = Nulo(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Nulo(o);
        public override bool Equals(object o) => o is Object obj ? this == obj : o == null && destruido;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        // Deferred to the end of the frame, as in Unity.
        public static void Destroy(Object obj) { if (!Nulo(obj)) HostLoop.destruir.Add(obj); }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var r = new List<T>();
            foreach (GameObject go in GameObject.todos.ToArray())
            {
                if (go.destruido || go.EmPrefab || (!includeInactive && !go.activeInHierarchy)) continue;
                if (go is T g) r.Add(g);
                foreach (Component c in go.componentes) if (c is T t) r.Add(t);
            }
            return r.ToArray();
        }

        // The whole hierarchy is cloned; each component is a new instance (field initialisers run), then the
        // serialised fields are copied and references into the cloned hierarchy point at the clones.
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject go = original as GameObject ?? (original as Component)?.gameObject;
            // Only GameObjects and components can be cloned here; Unity's Instantiate clones any
            // Object, such as a ScriptableObject, as well.
            if (go == null) throw new ArgumentException("Instantiate: only GameObjects and components are cloned here");
            var mapa = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copia = Clonar(go, null, mapa);
            copia.name = go.name + "(Clone)";
            foreach (var par in mapa) if (par.Key is Component c) Clonagem.CopiarCampos(c, (Component)par.Value, mapa);
            copia.transform.position = go.transform.position;
            copia.transform.rotation = go.transform.rotation;
            copia.MudarAtivacao(() => copia.ativo = go.activeSelf);
            return (T)mapa[original];
        }

        static GameObject Clonar(GameObject go, Transform pai, Dictionary<object, object> mapa)
        {
            var novo = new GameObject(go.name) { tag = go.tag, layer = go.layer };
            novo.ativo = pai != null && go.activeSelf;   // the root stays inactive until all is copied
            mapa[go] = novo;
            if (go.transform is RectTransform) novo.AddComponent<RectTransform>();
            mapa[go.transform] = novo.transform;
            if (pai != null) { novo.transform.pai = pai; pai.filhos.Add(novo.transform); }
            foreach (Component c in go.componentes)
                if (!(c is Transform)) mapa[c] = novo.AddComponent(c.GetType());
            foreach (Transform f in go.transform.filhos) Clonar(f.gameObject, novo.transform, mapa);
            return novo;
        }
    }

    static class Clonagem
    {
        static readonly Dictionary<Type, FieldInfo[]> campos = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly projeto = typeof(Object).Assembly;

        // Engine types (this stand-in) copy all their state; the project's scripts follow Unity's rule:
        // public or [SerializeField], not static, readonly or [NonSerialized], of a type Unity serialises.
        static FieldInfo[] Campos(Type tipo)
        {
            lock (campos)
            {
                if (campos.TryGetValue(tipo, out var r)) return r;
                var lista = new List<FieldInfo>();
                for (Type t = tipo; t != null && t != typeof(object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly) continue;
                        if (Motor(t) || ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializavel(f.FieldType))) lista.Add(f);
                    }
                return campos[tipo] = lista.ToArray();
            }
        }

        static bool Motor(Type t) => t.Namespace != null && (t.Namespace.StartsWith("UnityEngine") || t.Namespace == "TMPro");

        static bool Serializavel(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || Motor(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializavel(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializavel(t.GetGenericArguments()[0]);
            return t.Assembly == projeto && t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static void CopiarCampos(object de, object para, Dictionary<object, object> mapa)
        {
            foreach (FieldInfo f in Campos(de.GetType())) f.SetValue(para, Valor(f.GetValue(de), mapa));
        }

        static object Valor(object v, Dictionary<object, object> mapa)
        {
            // A null field stays null in the clone. Unity's serialiser instead gives the clone an
            // empty string, an empty array or list, or a new instance of a [Serializable] class
            // where the original held null.
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (v is Object o) return mapa.TryGetValue(o, out var c) ? c : o;
            if (v is Array a)
            {
                Array n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Valor(a.GetValue(i), mapa), i);
                return n;
            }
            if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in l) n.Add(Valor(e, mapa));
                return n;
            }
            if (v is Events.UnityEventBase ev) return ev.Clonar(mapa);
            Type t = v.GetType();
            if (t.Assembly == projeto && t.IsDefined(typeof(SerializableAttribute), false))
            {
                object n = Activator.CreateInstance(t, true);
                CopiarCampos(v, n, mapa);
                return n;
            }
            return v;
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal static readonly List<GameObject> todos = new List<GameObject>();
        [NonSerialized] internal static GameObject construindo;
        [NonSerialized] internal readonly List<Component> componentes = new List<Component>();
        [NonSerialized] internal bool ativo = true, prefab;
        /// <summary>
        /// Any string is accepted here, whereas Unity throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// Any int is kept here, while Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Incluir(new Transform());
            todos.Add(this);
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform => (Transform)componentes[0];
        public GameObject gameObject => this;
        public bool activeSelf => ativo;
        public bool activeInHierarchy => ativo && (transform.pai == null ? !prefab : transform.pai.gameObject.activeInHierarchy);
        internal bool EmPrefab => transform.pai == null ? prefab : transform.pai.gameObject.EmPrefab;
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value) { if (value != ativo) MudarAtivacao(() => ativo = value); }

        // Runs a change that may switch objects of this hierarchy on or off, then sends Awake/OnEnable/OnDisable.
        internal void MudarAtivacao(Action mudanca)
        {
            var objs = new List<GameObject>();
            Coletar(this, objs);
            bool[] antes = objs.Select(g => g.activeInHierarchy).ToArray();
            mudanca();
            for (int i = 0; i < objs.Count; i++)
            {
                if (objs[i].activeInHierarchy == antes[i]) continue;
                foreach (Component c in objs[i].componentes.ToArray())
                    if (c is MonoBehaviour mb) { if (antes[i]) mb.Desativar(); else mb.Ativar(); }
            }
        }

        internal static void Coletar(GameObject g, List<GameObject> lista)
        {
            lista.Add(g);
            foreach (Transform f in g.transform.filhos) Coletar(f.gameObject, lista);
        }

        T Incluir<T>(T c) where T : Component
        {
            c.gameObject = this;
            componentes.Add(c);
            if (c is MonoBehaviour mb) HostLoop.comportamentos.Add(mb);
            if (c is Collider col) Physics.colisores.Add(col);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type tipo)
        {
            GameObject antes = construindo;
            construindo = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(tipo, true); }
            finally { construindo = antes; }
            if (c is Transform t)
            {
                // As in Unity, a RectTransform takes the place of the plain Transform.
                Transform velho = transform;
                if (tipo.IsInstanceOfType(velho)) return velho;
                t.gameObject = this;
                t.localPosition = velho.localPosition; t.localRotation = velho.localRotation; t.localScale = velho.localScale;
                t.pai = velho.pai; t.filhos = velho.filhos;
                foreach (Transform f in t.filhos) f.pai = t;
                if (t.pai != null) t.pai.filhos[t.pai.filhos.IndexOf(velho)] = t;
                componentes[0] = t;
                velho.destruido = true;
                return t;
            }
            Incluir(c);
            if (c is MonoBehaviour mb && activeInHierarchy) mb.Ativar();
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type tipo)
        {
            foreach (Component c in componentes) if (tipo.IsInstanceOfType(c)) return c;
            return null;
        }

        // Inactive children are skipped unless includeInactive; the object itself is always searched.
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] r = GetComponentsInChildren<T>(includeInactive);
            return r.Length > 0 ? r[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var r = new List<T>();
            Procurar(this, includeInactive, r);
            return r.ToArray();
        }
        /// <summary>
        /// The starting object is searched even when inactive, and children are skipped by their
        /// own active flag only. Unity returns nothing from an inactive object unless
        /// includeInactive is set.
        /// </summary>
        static void Procurar<T>(GameObject g, bool inativos, List<T> r)
        {
            foreach (Component c in g.componentes) if (c is T t) r.Add(t);
            foreach (Transform f in g.transform.filhos) if (inativos || f.gameObject.ativo) Procurar(f.gameObject, inativos, r);
        }

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        /// <summary>
        /// An undefined tag simply gives an empty array here, whereas Unity throws for a tag that
        /// is not defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            todos.Where(g => !g.destruido && g.tag == tag && g.activeInHierarchy).ToArray();
    }

    public class Component : Object
    {
        [NonSerialized] GameObject go;
        protected Component() { go = GameObject.construindo; }
        public GameObject gameObject { get { return go; } internal set { go = value; } }
        public Transform transform => go.transform;
        public override string name { get { return go.name; } set { go.name = value; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }
        public bool CompareTag(string t) => go.tag == t;
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type tipo) => go.GetComponent(tipo);
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb && mb.acordado && gameObject.activeInHierarchy) mb.Habilitar(value);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool acordado, habilitado, iniciado;

        internal void Ativar()
        {
            if (!acordado) { acordado = true; HostLoop.Mensagem(this, "Awake"); }
            if (enabled && !habilitado && gameObject.activeInHierarchy) Habilitar(true);
        }

        internal void Desativar()
        {
            if (habilitado) Habilitar(false);
            StopAllCoroutines();   // deactivating the object stops its coroutines
        }

        internal void Habilitar(bool on)
        {
            if (habilitado == on) return;
            habilitado = on;
            HostLoop.Mensagem(this, on ? "OnEnable" : "OnDisable");
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // This starts even on an inactive object. Unity refuses to start a coroutine there and
            // logs an error.
            var c = new Coroutine { dono = this };
            c.pilha.Push(routine);
            HostLoop.corrotinas.Add(c);
            HostLoop.Avancar(c);
            return c;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = HostLoop.Metodo(GetType(), methodName);
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.fim = true; }
        public void StopAllCoroutines() { foreach (Coroutine c in HostLoop.corrotinas) if (c.dono == this) c.fim = true; }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour dono;
        internal readonly Stack<IEnumerator> pilha = new Stack<IEnumerator>();
        internal int espera;        // 0 next frame, 1 until time, 2 end of frame
        internal double ate;
        internal int quadro;
        internal bool fim;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float segundos;
        public WaitForSeconds(float seconds) { segundos = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class Transform : Component
    {
        [NonSerialized] internal Transform pai;
        [NonSerialized] internal List<Transform> filhos = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return pai; } set { SetParent(value); } }
        public int childCount => filhos.Count;
        public Transform GetChild(int i) => filhos[i];

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == pai) return;
            Vector3 pos = position, escala = lossyScale;
            Quaternion rot = rotation;
            gameObject.MudarAtivacao(() =>
            {
                pai?.filhos.Remove(this);
                pai = p;
                p?.filhos.Add(this);
            });
            if (!worldPositionStays) return;
            position = pos; rotation = rot;
            Vector3 ep = p == null ? Vector3.one : p.lossyScale;
            localScale = new Vector3(escala.x / ep.x, escala.y / ep.y, escala.z / ep.z);
        }

        public Vector3 position
        {
            get { return pai == null ? localPosition : pai.TransformPoint(localPosition); }
            set { localPosition = pai == null ? value : pai.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return pai == null ? localRotation : pai.rotation * localRotation; }
            set { localRotation = pai == null ? value : Quaternion.Inverse(pai.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale => pai == null ? localScale : Vector3.Scale(pai.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformPoint(Vector3 p)
        {
            for (Transform t = this; t != null; t = t.pai) p = t.localRotation * Vector3.Scale(t.localScale, p) + t.localPosition;
            return p;
        }
        public Vector3 TransformVector(Vector3 v)
        {
            for (Transform t = this; t != null; t = t.pai) v = t.localRotation * Vector3.Scale(t.localScale, v);
            return v;
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (pai != null) p = pai.InverseTransformPoint(p);
            return Dividir(Quaternion.Inverse(localRotation) * (p - localPosition), localScale);
        }
        public Vector3 InverseTransformVector(Vector3 v)
        {
            if (pai != null) v = pai.InverseTransformVector(v);
            return Dividir(Quaternion.Inverse(localRotation) * v, localScale);
        }
        static Vector3 Dividir(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);

        public void Translate(Vector3 translation) => position += TransformDirection(translation);
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
        public void LookAt(Transform target) => LookAt(target.position);
        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, Vector3.up);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        // Anchors and pivot are taken at the centre, so anchoredPosition is the local position's x and y.
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
    }

    /// <summary>
    /// This holds no image data, while Unity's Sprite carries a texture, rect and pivot.
    /// </summary>
    public class Sprite : Object { }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    /// <summary>
    /// These attributes drop their arguments. Unity's HeaderAttribute, TooltipAttribute and
    /// RangeAttribute keep them in public fields (header, tooltip, min and max).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
}
