// Stand-in for the Unity engine (not Unity): only the members the launcher's scripts and its host use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine {
  public class SerializeField : Attribute {}

  public class MonoBehaviour {
    // Started coroutines; the host steps each one a frame.
    public List<IEnumerator> coroutines = new List<IEnumerator>();

    public void StartCoroutine(IEnumerator routine){
      if(routine.MoveNext()) coroutines.Add(routine);
    }
  }

  public class GameObject {
    private List<object> components = new List<object>();
    public Transform transform = new Transform();
    public bool activeSelf = true;

    public void SetActive(bool value){ activeSelf = value; }
    public T GetComponent<T>(){ return (T)components.Find(c => c is T); }
    public T AddComponent<T>() where T : new(){
      var component = new T();
      components.Add(component);
      return component;
    }
  }

  public class Transform { public Quaternion localRotation; }

  public struct Vector3 {
    public float x, y, z;
    public Vector3(float x, float y, float z){ this.x = x; this.y = y; this.z = z; }
  }

  // Keeps the angles it was made from.
  public struct Quaternion {
    public Vector3 eulerAngles;
    public static Quaternion Euler(Vector3 euler){ return new Quaternion { eulerAngles = euler }; }
  }

  public static class Debug {
    public static void Log(object message){ Console.WriteLine(message); }
  }

  public static class Application {
    public static string dataPath;
    public static event Action quitting;
    // Raises quitting; the process goes on.
    public static void Quit(){ quitting?.Invoke(); }
  }

  public static class Screen {
    public static int width, height;
    public static bool fullScreen;
    public static void SetResolution(int width, int height, bool fullscreen){
      Screen.width = width;
      Screen.height = height;
      fullScreen = fullscreen;
    }
  }

  // A real HTTP GET on a worker task; progress goes from 0 to 1 when it ends.
  public class WWW {
    public volatile bool isDone;
    public float progress;
    public string error;
    public byte[] bytes;

    public WWW(string url){
      Task.Run(async () => {
        try {
          using(var client = new HttpClient()) bytes = await client.GetByteArrayAsync(url);
        } catch(Exception ex){
          error = ex.Message;
        }
        progress = 1;
        isDone = true;
      });
    }
  }
}

namespace UnityEngine.UI {
  public class Text { public string text; }
  public class Slider { public float value; }
}
