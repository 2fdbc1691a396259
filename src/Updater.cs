/*
 * Downloads a zip archive, saves it next to the data folder, extracts it two levels above that
 * folder, then shows a start button that launches an executable and quits. Start runs the
 * UpdateChecker coroutine, which drives the title text and slider, stopping early on a download or
 * extraction error. FixedUpdate spins the loading indicator on its own.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.IO;
using System.Diagnostics;

public class Updater : MonoBehaviour {

  [SerializeField] private GameObject loading;
  [SerializeField] private GameObject gage;
  [SerializeField] private Text title;
  [SerializeField] private GameObject gameStartButton;

  private float angle = 0;

  const string downloadUrl = "http://download.example/updates/pnr/pnr.zip";
  const string downloadedPath = "/../patnetresort.zip";

  public void StartGame(){
    UnityEngine.Debug.Log("App Quit.");
    try{
      string file = Path.GetFullPath(Application.dataPath + "/../../PatnetResort/PatnetResort.exe");
      var p = new Process();
      p.StartInfo.FileName = file;
      p.Start();
      UnityEngine.Debug.Log(p);
    } catch(Exception ex){
      UnityEngine.Debug.Log(ex);
    } finally {
      // Runs in finally, so the app quits even when starting the process throws.
      UnityEngine.Application.Quit();
    }
  }

  IEnumerator UpdateChecker(){
    UnityEngine.Debug.Log("Start!");
    var www = new WWW(downloadUrl);
    title.text = "ダウンロード中...";

    while(!www.isDone){
      // Progress runs from 0 to 1 and is scaled by 100, so 0.35 becomes 35.
      gage.GetComponent<Slider>().value = (www.progress * 100);
      yield return null;
    }

    if(!string.IsNullOrEmpty(www.error)){
      title.text = "エラーが発生しました";
      loading.SetActive(false);
      yield break;
    }

    title.text = "アップデート中...";
    System.IO.File.WriteAllBytes(Application.dataPath + downloadedPath, www.bytes);

    ZipUtil.ExtractFile(Application.dataPath + downloadedPath, Application.dataPath + "/../../");

    // Polls the shared ZipUtil progress once per frame; the error is checked only after progress
    // reaches 1.
    while(ZipUtil.progress < 1){
      gage.GetComponent<Slider>().value = (ZipUtil.progress * 100);
      yield return null;
    }

    if(ZipUtil.error != null){
      title.text = "エラーが発生しました";
      loading.SetActive(false);
      yield break;
    }
    gage.GetComponent<Slider>().value = 100;
    loading.SetActive(false);
    gage.SetActive(false);
    title.text = "アップデートが完了しました。";
    gameStartButton.SetActive(true);
    yield break;
  }

	void Awake () {
		UnityEngine.Screen.SetResolution(800, 450, false);
	}

  void Start () {
    StartCoroutine(UpdateChecker());
  }

  void FixedUpdate(){
    // Adds 10 degrees per fixed step.
    angle += 10;
    loading.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, angle));
  }
}
