// Stand-in for the Unity player's loop: the scenes the host registers, Awake/Start/Update called by
// name, physics, delays, tweens and delayed destruction, one frame at a time on game time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using DG.Tweening;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Each builds the objects of the scene with that build index.</summary>
        public static readonly List<Action> scenes = new();
        public static int scene = -1;
        public static bool quit;
        internal static int nextScene = -1;
        internal static readonly List<GameObject> objects = new();
        static readonly List<(double at, Action act)> timers = new();
        static double clock;

        /// <summary>Something is still waiting, tweening, falling or about to be destroyed.</summary>
        public static bool Busy => timers.Count > 0 || DOTween.active.Count > 0 ||
            All<Rigidbody>().Any(r => r.linearVelocity.magnitude > 0 || r.angularVelocity.magnitude > 0);

        public static List<T> All<T>() => objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToList();

        public static void Reset()
        {
            objects.ToList().ForEach(Kill);
            timers.Clear();
            DOTween.active.Clear();
            (clock, scene, nextScene, quit) = (0, -1, -1, false);
        }

        public static void Frame()
        {
            clock += Time.deltaTime;
            // Start and Update run in one pass, object by object, so one object's Update can come
            // before another's Start in the same frame; Unity calls every pending Start before any
            // Update.
            foreach (var b in All<MonoBehaviour>())
            {
                if (b.destroyed || !b.enabled || !b.gameObject.activeInHierarchy) continue;
                if (!b.started && (b.started = true)) Call(b, "Start");
                Call(b, "Update");
            }
            // Physics steps after all Updates here, whereas Unity steps physics before Update.
            foreach (var r in All<Rigidbody>()) r.Step(Time.deltaTime);
            var due = timers.Where(t => t.at <= clock).OrderBy(t => t.at).ToList();
            timers.RemoveAll(t => t.at <= clock);
            due.ForEach(t => t.act());
            DOTween.Tick(Time.deltaTime);
            if (nextScene < 0) return;
            objects.ToList().ForEach(Kill);
            (scene, nextScene) = (nextScene, -1);
            scenes[scene]();
            objects.Where(o => o.transform.parent == null).ToList().ForEach(Wake);
        }

        internal static void After(float seconds, Action act) => timers.Add((clock + seconds, act));
        internal static void Doom(Object obj, float t) => After(t, () => Kill(obj));

        static void Kill(Object obj)
        {
            if (obj.destroyed) return;
            obj.destroyed = true;
            if (obj is Component c) c.gameObject.components.Remove(c);
            if (obj is not GameObject g) return;
            objects.Remove(g);
            g.components.ForEach(x => x.destroyed = true);
            g.transform.children.ToList().ForEach(t => Kill(t.gameObject));
            g.transform.SetParent(null, false);
        }

        internal static void Wake(GameObject g)
        {
            if (!g.activeInHierarchy) return;
            foreach (var b in g.components.OfType<MonoBehaviour>().ToList())
                if (!b.awoken && (b.awoken = true)) Call(b, "Awake");
            g.transform.children.ToList().ForEach(t => Wake(t.gameObject));
        }

        internal static void Call(Component c, string method, params object[] args)
        {
            try { c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Throw(e.InnerException); }
        }
    }
}
