// Plays the Unity engine's part (not Unity): builds the launcher's scene, sets Updater's fields and runs its frames.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class LauncherScene {
  const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

  public GameObject loading = new GameObject(), gage = new GameObject(), gameStartButton = new GameObject();
  public Text title = new Text();
  public Updater updater = new Updater();
  private string shownTitle;

  public LauncherScene(){
    gage.AddComponent<Slider>();
    gameStartButton.SetActive(false);
    foreach(var field in typeof(Updater).GetFields(Private)){
      if(field.IsDefined(typeof(SerializeField))) field.SetValue(updater, GetType().GetField(field.Name).GetValue(this));
    }
    Call("Awake");
    Call("Start");
  }

  void Call(string method){
    typeof(Updater).GetMethod(method, Private).Invoke(updater, null);
  }

  // One frame: FixedUpdate, then one step of each coroutine; false once none is left.
  public bool Frame(){
    Call("FixedUpdate");
    updater.coroutines.RemoveAll(routine => !routine.MoveNext());
    if(title.text != shownTitle) Console.WriteLine(shownTitle = title.text);
    return updater.coroutines.Count > 0;
  }

  // args[0]: the data folder.
  public static void Main(string[] args){
    Application.dataPath = Directory.CreateDirectory(args[0]).FullName;
    var scene = new LauncherScene();
    while(scene.Frame()) Thread.Sleep(20);
    if(scene.gameStartButton.activeSelf){
      Console.WriteLine("Press Enter to start the game.");
      Console.ReadLine();
      scene.updater.StartGame();
    }
  }
}
