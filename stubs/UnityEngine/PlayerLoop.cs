// Stand-in for the engine's player loop: MonoBehaviour's Start, Update, coroutines and Invoke, run
// on a clock that the host (or a test) advances with PlayerLoop.Update, and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = this, routine = routine };
            if (coroutine.Step())
            {
                PlayerLoop.coroutines.Add(coroutine);
            }
            return coroutine;
        }

        public void Invoke(string methodName, float time)
        {
            StartCoroutine(InvokeAfter(methodName, time));
        }

        IEnumerator InvokeAfter(string methodName, float time)
        {
            yield return new WaitForSeconds(time);
            Send(methodName);
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
        internal int resumeFrame;

        // Runs the routine to its next yield; false once it has ended or its object is gone.
        internal bool Step()
        {
            try
            {
                if (owner.destroyed || !owner.gameObject.activeInHierarchy || !routine.MoveNext())
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
            resumeFrame = Time.frameCount + 1;
            // Any other yielded value, a nested Coroutine or IEnumerator included, resumes on the
            // next frame; Unity waits for such a nested routine to finish.
            resumeAt = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
            return true;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class PlayerLoop
    {
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            return Object.objects.ToArray().SelectMany(o => o.components.OfType<MonoBehaviour>().ToArray());
        }

        // One frame: Start before a behaviour's first Update, then Update, then due coroutines.
        public static void Update(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.isActiveAndEnabled && !b.destroyed && !b.started)
                {
                    b.started = true;
                    b.Send("Start");
                }
                if (b.isActiveAndEnabled && !b.destroyed)
                {
                    b.Send("Update");
                }
            }
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (Time.frameCount >= c.resumeFrame && Time.time >= c.resumeAt && !c.Step())
                {
                    coroutines.Remove(c);
                }
            }
            Input.down.Clear();
        }

        public static void SendMessageToAll(string message, params object[] args)
        {
            foreach (MonoBehaviour b in Behaviours())
            {
                b.Send(message, args);
            }
        }

        // Quitting: every object is destroyed and PlayerPrefs are written, as the engine does.
        public static void DestroyAll()
        {
            foreach (GameObject o in Object.objects.Where(o => o.transform.parent == null).ToArray())
            {
                Object.Destroy(o);
            }
            coroutines.Clear();
            PlayerPrefs.Save();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            // Loading is immediate and builds no scene: root objects not kept are destroyed and
            // only the name is recorded, whereas Unity loads the scene's objects and completes the
            // load in the next frame.
            foreach (GameObject o in Object.objects.Where(o => o.transform.parent == null && !o.kept).ToArray())
            {
                Object.Destroy(o);
            }
            Application.loadedLevelName = sceneName;
        }
    }
}
