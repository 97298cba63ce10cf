using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using ObservationServer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each job of the program as a person does it: typed lines and frames of the player on Program's
// scene list, against the observation server stand-in started in-process.
public class JobTests
{
    /// <summary>
    /// A new temporary folder on each run, so stored rows from earlier runs never reach these
    /// tests.
    /// </summary>
    static readonly string data = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// Static initializers run in text order, so data already exists when StartServer copies into
    /// it.
    /// </summary>
    static readonly WebProxy server = StartServer();
    /// <summary>
    /// Built the same way as the date the server puts into per-user file names.
    /// </summary>
    static readonly string today = DateTime.Now.ToString("yyyyMMdd");
    Player player;

    static WebProxy StartServer()
    {
        // The default category file that SignIn selects by setting catfilename to def.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "data", "def.csv"), Path.Combine(data, "def.csv"));
        int port = FreePort();
        Server.Start(port, data);
        return new WebProxy("http://127.0.0.1:" + port);
    }

    /// <summary>
    /// Asks the system for an unused loopback port and then frees it; a test also uses such a port,
    /// with nothing listening, to make connections fail.
    /// </summary>
    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // Opens SC_P0 and signs in, which opens SCt_P1 with the default categories.
    void SignIn(string name)
    {
        HttpClient.DefaultProxy = server;
        // PlayerPrefs persist in a file across tests, so the category file is reset before each
        // sign-in.
        PlayerPrefs.SetString("catfilename", "def");
        // Screen output is discarded; the tests read the scene's fields directly.
        player = new Player(Program.Scenes, TextWriter.Null);
        player.Load("SC_P0");
        Do("input1=" + name, "procNextBtn2");
    }

    // Types each line and gives the scene the frames to answer it.
    void Do(params string[] lines)
    {
        foreach (string line in lines)
        {
            player.Type(line);
            // Type runs the button at once. The three frames then let Update and the coroutines
            // answer, and carry out a LoadScene at the end of a frame.
            for (int i = 0; i < 3; i++) player.Frame();
        }
    }

    // Runs frames in real time, frameTime ms apart, until the condition holds, for 300 frames at most.
    void FramesUntil(Func<bool> condition, int frameTime = 33)
    {
        // The cap of 300 frames, about 10 s at 33 ms, stops the test from hanging; the assertions
        // that follow then fail instead.
        for (int i = 0; i < 300 && !condition(); i++)
        {
            player.Frame();
            Thread.Sleep(frameTime);
        }
    }

    T Scene<T>()
    {
        // Throws InvalidCastException if a different scene is loaded than the test expects.
        return (T)(object)player.Script;
    }

    static string[] Stored(string file)
    {
        string path = Path.Combine(data, file);
        // A missing file reads as no lines, so assertions fail cleanly instead of throwing.
        return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
    }

    static IEnumerable<string[]> Phases(string lessonCode)
    {
        return Stored("regist_sct1.csv").Select(line => line.Split(',')).Where(row => row[4] == lessonCode);
    }

    [Fact]
    public void SignIn_NeedsName_PostsAccess_AndStaysWithoutServer()
    {
        // With an empty name, pressing the button only shows a message and stays on SC_P0.
        SignIn("");
        Assert.Equal("評価者の名前を入力して下さい", Scene<procSCP0>().mes1.text);
        Do("input1=Aoi", "procNextBtn2");
        Assert.Equal("SCt_P1", player.SceneName);
        Assert.NotEmpty(Stored("regist_access.csv"));

        // Reloading shows the name typed before.
        player.Load("SC_P0");
        Assert.Equal("Aoi", Scene<procSCP0>().input1.text);
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + FreePort());
        Do("procNextBtn2");
        Assert.StartsWith("サーバーに接続出来ませんでした", Scene<procSCP0>().mes1.text);
        Assert.Equal("SC_P0", player.SceneName);
    }

    [Fact]
    public void Categories_ListedFromServer_UnknownFileGivesMessage_EndButtonQuits()
    {
        SignIn("Aoi");
        Assert.StartsWith("C1：発言\n", Scene<procSCtP1>().txt1.text);
        Assert.EndsWith("C12：不使用\n", Scene<procSCtP1>().txt1.text);
        Do("input3=nosuch", "procReloadButton");
        Assert.StartsWith("サーバー上にデータが存在しない", Scene<procSCtP1>().txt1.text);
        // A file of fewer than twelve lines leaves the rest unused.
        File.WriteAllText(Path.Combine(data, "short.csv"), "発言\n挙手\n");
        Do("input3=short", "procReloadButton");
        // Range(3, 10) gives C3 through C12.
        Assert.Equal("C1：発言\nC2：挙手\n" + string.Concat(Enumerable.Range(3, 10).Select(i => "C" + i + "：不使用\n")), Scene<procSCtP1>().txt1.text);
        // With no lesson done, the end button quits.
        Do("procEndButton");
        Assert.True(player.Ended);
    }

    [Fact]
    public void SeatLayout_RangeKeepsRectangle_ThenPressesCycleOneSeat()
    {
        SignIn("Aoi");
        var scene = Scene<procSCtP1>();
        // Seats are numbered row by row in seven columns. Index 15 is row 2, column 1, so rows 0
        // to 2 and columns 0 to 1 get their numbers (1, 2, 8, 9, 15, 16), and every other seat is
        // empty.
        Do("procButton 15");
        for (int i = 0; i < 49; i++)
        {
            Assert.Equal(i / 7 <= 2 && i % 7 <= 1 ? (i + 1).ToString() : "空", scene.cbuttontxt[i].text);
        }
        // Pressing one seat cycles it from numbered to absent (欠), then empty (空), then numbered
        // again.
        Do("procButton 0");
        Assert.Equal("欠", scene.cbuttontxt[0].text);
        Do("procButton 0");
        Assert.Equal("空", scene.cbuttontxt[0].text);
        Do("procButton 0");
        Assert.Equal("1", scene.cbuttontxt[0].text);
    }

    [Fact]
    public void ToObservation_NeedsLessonCode_StoresIntervalsAndSeats()
    {
        SignIn("Aoi");
        Do("input2=", "procNxtButton");
        Assert.StartsWith("評価者と授業コードは入力必須です", Scene<procSCtP1>().mes1.text);
        // The slider buttons change 20 and 10 to 21 and 9, as the interval1 and interval2 asserts
        // show. procButton 0 marks seat 1.
        Do("slider1=20", "slider2=10", "sliderButton 2", "sliderButton 3", "procButton 0");
        Assert.Equal("観察時間：21秒", Scene<procSCtP1>().mes2.text);
        Do("input2=L4", "procNxtButton");
        Assert.Equal("SCt_P2", player.SceneName);
        Assert.Equal(new[] { 21, 9, 1, 0 }, new[] { "interval1", "interval2", "cseat0", "cseat1" }.Select(key => PlayerPrefs.GetInt(key)));
    }

    [Fact]
    public void Observation_PostsEachPhasesMarks_AndClearsThem()
    {
        SignIn("Aoi");
        // Seats 1, 2, 8 and 9 present; then seat 8 absent and seat 2 empty.
        Do("slider1=1", "slider2=1", "input2=L5", "procButton 8", "procButton 7", "procButton 1", "procButton 1", "procNxtButton");
        var scene = Scene<procSCtP2>();
        Assert.False(scene.cbuttons[7].interactable);
        Assert.False(scene.bbuttons[8].interactable);
        // Typed with no frames in between, so the marks are made at once, inside the first
        // one-second phase.
        player.Type("obsstart");
        player.Type("procButton 0");
        // Index 49 is the first behaviour button, just after the 49 seats.
        player.Type("procButton 49");
        Assert.NotEqual(Color.white, scene.cbuttons[0].image.color);
        FramesUntil(() => Phases("L5").Any());
        Assert.EndsWith("授業コード：L5", scene.mes1.text);
        // The seat fields start at field 11 and the behaviour fields at 60. Seat n is at 10 + n
        // (seat 9 at 19), and behaviour n is at 59 + n (behaviour 9 at 68).
        string[] row = Phases("L5").First();
        // After the 11 fields before them, seats 1, 2, 8, 9, then behaviours 1, 2 and 9 ("x").
        Assert.Equal(new[] { "1", "N", "A", "0", "1", "0", "N" }, new[] { 11, 12, 18, 19, 60, 61, 68 }.Select(i => row[i]));
        Assert.Equal(Color.white, scene.cbuttons[0].image.color);
    }

    [Fact]
    public void EndOfLesson_PostsKeptRows_StoresSummary_AndOpensSettings()
    {
        SignIn("Ren");
        Do("slider1=2", "slider2=1", "input2=L6", "procNxtButton", "obsstart", "procButton 49");
        FramesUntil(() => Phases("L6").Any());
        Do("endslider=20");
        // Held at 20 through frames more than a second apart, the kept rows are still posted once.
        FramesUntil(() => player.SceneName == "SCt_P1", 1100);
        // Each kept phase row is posted again, numbered from 1.
        string[] posted = Stored("SCTdat_set_Ren_" + today + ".csv").Select(row => row.Substring(row.IndexOf(','))).ToArray();
        Assert.NotEmpty(posted);
        // The leading running number is cut off both sides, so the resent rows must equal the Ren
        // and L6 phase rows in order.
        Assert.Equal(Stored("regist_sct1.csv").Select(row => row.Substring(row.IndexOf(','))).Where(row => row.Contains(",Ren,L6,")).Take(posted.Length), posted);
        Assert.StartsWith("0,def,Ren,L6,", PlayerPrefs.GetString("obsdat"));
        Assert.Equal("L6", PlayerPrefs.GetString("obscode0"));
        Assert.StartsWith("現在のデータ取得状況（授業数：1）\nL6：", Scene<procSCtP1>().txt1.text);
    }

    [Fact]
    public void Notes_KeptAcrossBackAndNext_PostedAfterTheLast()
    {
        SignIn("Mio");
        // Two lessons done, as SCt_P2 leaves them.
        PlayerPrefs.SetInt("obsclassnum", 2);
        PlayerPrefs.SetString("obscode0", "L1");
        PlayerPrefs.SetString("obscode1", "L2");
        player.Load("SCt_P1");
        Do("procEndButton", "input1=first note", "procNextBtn", "input1=second note", "procPrevBtn");
        var scene = Scene<procSCP3>();
        Assert.Equal("first note", scene.input1.text);
        Do("procNextBtn");
        Assert.Equal("second note", scene.input1.text);
        // Pressed again while the notes are being posted, it posts them once.
        player.Type("procNextBtn");
        Do("procNextBtn");
        Assert.Equal("SC_P4", player.SceneName);
        Assert.Equal(new[] { "SCT,Mio,L1,first note", "SCT,Mio,L2,second note" }, Stored("SCTdat_text_Mio_" + today + ".csv"));
        Assert.Equal("SCT,Mio,L1,first note\nSCT,Mio,L2,second note\n", PlayerPrefs.GetString("obstxtdat"));

        player.Load("SC_P3");
        Do("procPrevBtn");
        Assert.Equal("SCt_P1", player.SceneName);
        Assert.Contains("L2：", Scene<procSCtP1>().txt1.text);
    }

    [Fact]
    public void Check_ShowsStoredFiles_ResendsBackups_AndQuits()
    {
        SignIn("Sora");
        player.Load("SC_P4");
        // One frame lets the check coroutine fetch the stored file.
        player.Frame();
        Assert.StartsWith("サーバー上にSCTdat_set_Sora_" + today + ".csvというファイルが保存されていません", Scene<procSCP4>().txt1.text);

        PlayerPrefs.SetString("obsdat", "0,def,Sora,L1\n");
        File.WriteAllText(Path.Combine(data, "SCTdat_set_Sora_" + today + ".csv"), "set rows\n");
        File.WriteAllText(Path.Combine(data, "SCTdat_text_Sora_" + today + ".csv"), "text rows\n");
        player.Load("SC_P4");
        player.Frame();
        var scene = Scene<procSCP4>();
        Assert.Equal("set rows\n", scene.txt1.text);
        // Sends the kept obsdat to the server, which stores it under the backup_ name.
        Do("procSndBtn");
        Assert.Equal("0,def,Sora,L1\n", scene.txt1.text);
        Assert.Equal("0,def,Sora,L1\n", File.ReadAllText(Path.Combine(data, "backup_SCTdat_set_Sora_" + today + ".csv")));
        Do("procNextBtn");
        Assert.Equal("text rows\n", scene.txt1.text);
        Do("procNextBtn");
        // On the last file the button turns off; the next press quits.
        Assert.False(scene.b1.interactable);
        Do("procNextBtn");
        Assert.True(player.Ended);
    }
}
