// Stand-in for Unity written for this project (not Unity's code): the frame loop (HostLoop, the host-facing entry
// that is no Unity API), Time, Application, Debug, PlayerPrefs, SystemInfo, GUIUtility and SceneManager.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class HostLoop
    {
        internal static readonly List<MonoBehaviour> comportamentos = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> corrotinas = new List<Coroutine>();
        internal static readonly List<Object> destruir = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> metodos = new Dictionary<(Type, string), MethodInfo>();
        static float acumulado;
        static int cenaPendente = -1;

        public static bool QuitRequested { get; internal set; }
        public static Action<int> LoadSceneHandler;

        // One frame: pending Start, fixed steps of Time.fixedDeltaTime, Update, coroutines, LateUpdate,
        // end-of-frame coroutines, deferred Destroy, then a pending scene load.
        public static void Step(float deltaTime = 0.02f)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.tempo += deltaTime;
            Iniciar();
            acumulado += deltaTime;
            while (acumulado >= Time.fixedDeltaTime - 1e-5f)
            {
                acumulado -= Time.fixedDeltaTime;
                Time.tempoFixo += Time.fixedDeltaTime;
                Time.emFixed = true;
                Time.deltaTime = Time.fixedDeltaTime;
                try { Todos("FixedUpdate"); }
                finally { Time.emFixed = false; Time.deltaTime = deltaTime; }
                Iniciar();
            }
            Iniciar();
            Todos("Update");
            Corrotinas(false);
            Todos("LateUpdate");
            Corrotinas(true);
            foreach (Object o in destruir.ToArray()) DestruirAgora(o);
            destruir.Clear();
            HostInput.FimDeQuadro();
            if (cenaPendente >= 0)
            {
                int i = cenaPendente;
                cenaPendente = -1;
                foreach (GameObject g in GameObject.todos.ToArray())
                    if (g.transform.parent == null && !g.prefab) DestruirAgora(g);
                LoadSceneHandler?.Invoke(i);
            }
        }

        // OnApplicationQuit to every live component.
        public static void SendQuit()
        {
            foreach (MonoBehaviour mb in comportamentos.ToArray())
                if (!mb.destruido && mb.gameObject.activeInHierarchy) Mensagem(mb, "OnApplicationQuit");
        }

        // Takes go (with its children) out of the scene: it gets no messages and Find*, FindObjectsOfType and
        // Physics skip it; Instantiate(go) makes a live clone. Build it inactive, call this, then SetActive(true)
        // if the clones are to be active.
        public static void MakePrefab(GameObject go)
        {
            go.transform.SetParent(null);
            go.MudarAtivacao(() => go.prefab = true);
        }

        internal static void CarregarCena(int i) { cenaPendente = i; }

        static void Iniciar()
        {
            foreach (MonoBehaviour mb in comportamentos.ToArray())
                if (!mb.iniciado && mb.habilitado && !mb.destruido && mb.gameObject.activeInHierarchy)
                {
                    mb.iniciado = true;
                    if (Mensagem(mb, "Start") is IEnumerator e) mb.StartCoroutine(e);
                }
        }

        static void Todos(string mensagem)
        {
            foreach (MonoBehaviour mb in comportamentos.ToArray())
                if (mb.iniciado && mb.habilitado && !mb.destruido && Metodo(mb.GetType(), mensagem) != null) Mensagem(mb, mensagem);
        }

        // The message's method of any access level, declared in the type or inherited.
        internal static MethodInfo Metodo(Type tipo, string nome)
        {
            lock (metodos)
            {
                if (metodos.TryGetValue((tipo, nome), out MethodInfo m)) return m;
                for (Type t = tipo; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(nome, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                return metodos[(tipo, nome)] = m;
            }
        }

        internal static object Mensagem(MonoBehaviour mb, string nome)
        {
            MethodInfo m = Metodo(mb.GetType(), nome);
            if (m == null) return null;
            try { return m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, null, null); }
            catch (Exception e) { Debug.LogException(e); return null; }
        }

        static void Corrotinas(bool fimDoQuadro)
        {
            foreach (Coroutine c in corrotinas.ToArray())
            {
                if (c.fim || c.dono.destruido) continue;
                bool pronta = fimDoQuadro ? c.espera == 2 : c.quadro < Time.frameCount && (c.espera == 0 || (c.espera == 1 && Time.tempo >= c.ate - 1e-6));
                if (pronta) Avancar(c);
            }
            corrotinas.RemoveAll(c => c.fim || c.dono.destruido);
        }

        // Runs the coroutine to its next yield (nested IEnumerators run inside it).
        internal static void Avancar(Coroutine c)
        {
            while (!c.fim)
            {
                IEnumerator e = c.pilha.Peek();
                bool mais;
                try { mais = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); c.fim = true; return; }
                if (!mais)
                {
                    c.pilha.Pop();
                    if (c.pilha.Count == 0) c.fim = true;
                    continue;
                }
                object y = e.Current;
                if (y is IEnumerator sub) { c.pilha.Push(sub); continue; }
                c.quadro = Time.frameCount;
                // Only WaitForSeconds and WaitForEndOfFrame are told apart from other yielded
                // values. Any other value, a Coroutine returned by StartCoroutine included,
                // resumes on the next frame. Unity instead waits for a yielded Coroutine to
                // finish.
                if (y is WaitForSeconds w) { c.espera = 1; c.ate = Time.tempo + w.segundos; }
                else c.espera = y is WaitForEndOfFrame ? 2 : 0;
                return;
            }
        }

        static void DestruirAgora(Object o)
        {
            if (o.destruido) return;
            if (o is GameObject go)
            {
                foreach (Transform f in go.transform.filhos.ToArray()) DestruirAgora(f.gameObject);
                foreach (Component c in go.componentes.ToArray()) DestruirComponente(c);
                go.transform.pai?.filhos.Remove(go.transform);
                GameObject.todos.Remove(go);
            }
            else if (o is Component c)
            {
                if (c is Transform) return;
                DestruirComponente(c);
                c.gameObject.componentes.Remove(c);
            }
            o.destruido = true;
        }

        static void DestruirComponente(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.habilitado) mb.Habilitar(false);
                if (mb.acordado) Mensagem(mb, "OnDestroy");
                mb.StopAllCoroutines();
                comportamentos.Remove(mb);
            }
            if (c is Collider col) Physics.colisores.Remove(col);
            c.destruido = true;
        }
    }

    public static class Time
    {
        static readonly Stopwatch relogio = Stopwatch.StartNew();
        internal static bool emFixed;
        internal static double tempo, tempoFixo;
        public static float time => (float)(emFixed ? tempoFixo : tempo);
        public static float deltaTime { get; internal set; } = 0.02f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime => (float)tempoFixo;
        public static int frameCount { get; internal set; }
        /// <summary>
        /// The stopwatch starts when the runtime initialises Time's static fields, not when the
        /// process starts. Unity counts from the start of the game.
        /// </summary>
        public static float realtimeSinceStartup => (float)relogio.Elapsed.TotalSeconds;
    }

    public static class Application
    {
        /// <summary>
        /// Both paths are the process's working folder here. In Unity, dataPath is the game's data
        /// folder and persistentDataPath is a separate per-user folder.
        /// </summary>
        public static string dataPath => Directory.GetCurrentDirectory();
        public static string persistentDataPath => Directory.GetCurrentDirectory();
        public static bool isEditor => false;
        public static string productName => "Radar";
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// This only raises QuitRequested for the host to act on, whereas Unity's Quit shuts the
        /// player down.
        /// </summary>
        public static void Quit() { HostLoop.QuitRequested = true; }
    }

    public static class Debug
    {
        /// <summary>
        /// All four write one line to standard error. Unity's Debug methods record the message in
        /// its console and log file instead.
        /// </summary>
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    // Kept as "key<TAB>value" lines in PlayerPrefs.txt in the working folder.
    public static class PlayerPrefs
    {
        const string arquivo = "PlayerPrefs.txt";
        static Dictionary<string, string> valores;

        static Dictionary<string, string> Valores()
        {
            if (valores != null) return valores;
            valores = new Dictionary<string, string>();
            if (File.Exists(arquivo))
                foreach (string l in File.ReadAllLines(arquivo))
                {
                    int i = l.IndexOf('\t');
                    if (i > 0) valores[l.Substring(0, i)] = l.Substring(i + 1);
                }
            return valores;
        }

        public static bool HasKey(string key) => Valores().ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => Valores().TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;
        public static void SetInt(string key, int value) { Valores()[key] = value.ToString(); }
        /// <summary>
        /// Nothing reaches the file until Save is called, while Unity also writes PlayerPrefs on
        /// its own when the application quits.
        /// </summary>
        public static void Save() { File.WriteAllLines(arquivo, Valores().Select(p => p.Key + "\t" + p.Value)); }
    }

    public static class SystemInfo
    {
        static string id;
        // This machine's id (/etc/machine-id), else its name.
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (id == null)
                {
                    try { id = File.ReadAllText("/etc/machine-id").Trim(); } catch (IOException) { }
                    if (string.IsNullOrEmpty(id)) id = Environment.MachineName;
                }
                return id;
            }
        }
    }

    public static class GUIUtility
    {
        /// <summary>
        /// This is a plain string kept in memory, whereas Unity's systemCopyBuffer reads and writes
        /// the operating system clipboard.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // As in Unity the load happens at the end of the frame: every scene object is destroyed, then
        // HostLoop.LoadSceneHandler builds the scene again.
        public static void LoadScene(int sceneBuildIndex) { HostLoop.CarregarCena(sceneBuildIndex); }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal List<Delegate> ouvintes = new List<Delegate>();

        public void RemoveAllListeners() { ouvintes.Clear(); }

        // A clone's listeners that were methods of components of the cloned hierarchy call the clones.
        internal UnityEventBase Clonar(Dictionary<object, object> mapa)
        {
            // Listeners added with AddListener are carried into the clone here, retargeted where
            // they belong to the cloned hierarchy. In Unity such runtime listeners are not
            // serialised, so a clone starts without them.
            var c = (UnityEventBase)MemberwiseClone();
            c.ouvintes = ouvintes.Select(d => d.Target != null && mapa.TryGetValue(d.Target, out object alvo)
                ? Delegate.CreateDelegate(d.GetType(), alvo, d.Method) : d).ToList();
            return c;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { ouvintes.Add(call); }
        public void RemoveListener(UnityAction call) { ouvintes.Remove(call); }
        public void Invoke() { foreach (UnityAction a in ouvintes.ToArray()) a(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { ouvintes.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { ouvintes.Remove(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in ouvintes.ToArray()) a(arg0); }
    }
}
