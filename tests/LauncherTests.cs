/*
 * Tests drive the launcher through LauncherScene against a local HttpListener set as HttpClient's
 * default proxy, which answers each request with the bytes in served. Each test sets served,
 * points Application.dataPath at its own temporary folder tree, builds a scene and steps frames
 * until no coroutine is left or a frame limit is reached. Screen, Application and served are
 * static, so the tests share them.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// One class: the tests share the engine's statics.
public class LauncherTests {
  // What the download server answers with; 404 while null.
  static byte[] served;
  string dir = Directory.CreateTempSubdirectory().FullName;

  /// <summary>
  /// Binding port 0 lets the system pick a free port, which is released and then reused for the
  /// listener.
  /// </summary>
  static LauncherTests(){
    var probe = new TcpListener(IPAddress.Loopback, 0);
    probe.Start();
    int port = ((IPEndPoint)probe.LocalEndpoint).Port;
    probe.Stop();
    var server = new HttpListener();
    server.Prefixes.Add("http://+:" + port + "/");
    server.Start();
    Task.Run(async () => {
      while(true){
        var context = await server.GetContextAsync();
        // The URL is ignored: a null served gives 404 for any request, otherwise 200 with the
        // bytes.
        context.Response.StatusCode = served == null ? 404 : 200;
        if(served != null) context.Response.OutputStream.Write(served);
        context.Response.Close();
      }
    });
    // HttpClient instances made without their own proxy, as WWW's are, send their requests to this
    // listener.
    HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + port);
  }

  static byte[] Zip(params string[] names){
    var zip = new MemoryStream();
    using(var archive = new ZipArchive(zip, ZipArchiveMode.Create)){
      foreach(var name in names){
        // Each entry holds its own name as text, so a test can compare a file's content with its
        // path.
        using(var writer = new StreamWriter(archive.CreateEntry(name).Open())) writer.Write(name);
      }
    }
    return zip.ToArray();
  }

  LauncherScene Scene(byte[] update){
    served = update;
    // With dataPath at games/Launcher/Data, two folders up is dir/games, which is where the test
    // at 207 finds the unpacked file.
    Application.dataPath = Directory.CreateDirectory(dir + "/games/Launcher/Data").FullName;
    return new LauncherScene();
  }

  static LauncherScene Run(LauncherScene scene){
    // At most 500 frames of 20 ms, about 10 seconds.
    for(int i = 0; i < 500 && scene.Frame(); i++) Thread.Sleep(20);
    return scene;
  }

  [Fact]
  public void UpdateUnpacksTheZipTwoFoldersAboveTheDataFolderAndShowsTheStartButton(){
    var scene = Run(Scene(Zip("Game/readme.txt")));
    Assert.Equal((800, 450, false), (Screen.width, Screen.height, Screen.fullScreen));
    Assert.Equal("Game/readme.txt", File.ReadAllText(dir + "/games/Game/readme.txt"));
    Assert.Equal("アップデートが完了しました。", scene.title.text);
    Assert.False(scene.loading.activeSelf || scene.gage.activeSelf);
    Assert.True(scene.gameStartButton.activeSelf);
  }

  [Theory]
  [InlineData(null)]
  [InlineData("not a zip")]
  public void MissingOrBrokenUpdateShowsTheErrorAndKeepsTheStartButtonHidden(string update){
    var scene = Run(Scene(update == null ? null : System.Text.Encoding.UTF8.GetBytes(update)));
    Assert.Equal("エラーが発生しました", scene.title.text);
    Assert.False(scene.loading.activeSelf || scene.gameStartButton.activeSelf);
  }

  [Fact]
  public void SpinnerTurnsTenDegreesAFrame(){
    var scene = Scene(null);
    scene.Frame();
    scene.Frame();
    // Two FixedUpdate calls at 10 degrees each give 20.
    Assert.Equal(20f, scene.loading.transform.localRotation.eulerAngles.z);
  }

  [Fact]
  public void StartGameLogsAMissingGameAndStillQuits(){
    var scene = Scene(null);
    bool quit = false;
    Application.quitting += () => quit = true;
    var log = new StringWriter();
    var stdout = Console.Out;
    Console.SetOut(log);
    try {
      scene.updater.StartGame();
    } finally {
      Console.SetOut(stdout);
    }
    Assert.Contains("Win32Exception", log.ToString());
    Assert.True(quit);
  }

  [Fact]
  public void ExtractFileSkipsEntriesOutsideTheFolderAndEndsAtOneEvenOnFailure(){
    File.WriteAllBytes(dir + "/update.zip", Zip("a/b.txt", "../outside.txt"));
    Extract(dir + "/update.zip", dir + "/out");
    Assert.True(File.Exists(dir + "/out/a/b.txt"));
    // The "../" entry would land in dir itself.
    Assert.False(File.Exists(dir + "/outside.txt") || File.Exists(dir + "/out/outside.txt"));
    File.WriteAllText(dir + "/broken.zip", "not a zip");
    Extract(dir + "/broken.zip", dir + "/out");
  }

  static void Extract(string zip, string folder){
    ZipUtil.ExtractFile(zip, folder);
    // Polls the static progress for up to 250 steps of 20 ms; a broken zip must still reach 1.
    for(int i = 0; i < 250 && ZipUtil.progress < 1; i++) Thread.Sleep(20);
    Assert.Equal(1f, ZipUtil.progress);
  }
}
