using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;   //DateTime用
using UnityEngine.Networking;

public class procSCP4 : MonoBehaviour
{

    public TextMeshProUGUI mes1,btxt;
    public Text txt1;
    public Button b1,b2;

    string url,url1,url2,csvContents;

    DateTime dt;
    string nowdate,username,usercat,mode;
    int phase;
    string filename,senddat;

    // Use this for initialization
    void Start()
    {
        Screen.SetResolution(1280, 800, true, 60);
       
        username = PlayerPrefs.GetString("username", "");
        mode = PlayerPrefs.GetString("mode", "");

        phase = 0;

        dt = DateTime.Now;
        nowdate = dt.ToString();

        nowdate = nowdate.Replace("/", ""); //2020.3.24 ファイル名にDateTime.NowをそのままDateTime.now.ToString()() したときに，ファイル名の'/'を'_'に置換
        nowdate = nowdate.Substring(0, 8);//日付部分だけ引用





        //サーバー上に送信されたCSVファイルをデータベースからもらってくる。
        url1 = "http://classobs.example/data/";//Unity以外でアクセスが可能なURLを作成
        url2 = mode + "dat_set_" + PlayerPrefs.GetString("username", "-") + "_" + nowdate + ".csv";
              
        url = url1 + url2;
        StartCoroutine(DownloadCSVFile(url));

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void procSndBtn(){
        
        if(phase == 0){
            
            filename = "backup_" + mode + "dat_set_" + PlayerPrefs.GetString("username", "-") + "_" + nowdate;
            senddat = PlayerPrefs.GetString("obsdat", "---");
            
            StartCoroutine(HTTP_Post());    

            txt1.text= "観察データ送信中・・・\n送信終了後に，送信データをダウンロードしたファイルの内容を表示します。";

            //サーバー上に送信されたCSVファイルをデータベースからもらってくる。
            url1 = "http://classobs.example/data/";//Unity以外でアクセスが可能なURLを作成
            url2 = "backup_" + mode + "dat_set_" + PlayerPrefs.GetString("username", "-") + "_" + nowdate + ".csv";
              
            url = url1 + url2;
        }
        if(phase == 1){
            
            filename = "backup_" + mode + "dat_text_" + PlayerPrefs.GetString("username", "-") + "_" + nowdate;
            senddat = PlayerPrefs.GetString("obstxtdat", "---");
            
            StartCoroutine(HTTP_Post());    

            txt1.text= "テキストデータ送信中・・・\n送信終了後に，送信データをダウンロードしたファイルの内容を表示します。";

            //サーバー上に送信されたCSVファイルをデータベースからもらってくる。
            url1 = "http://classobs.example/data/";//Unity以外でアクセスが可能なURLを作成
            url2 = "backup_" + mode + "dat_text_" + PlayerPrefs.GetString("username", "-") + "_" + nowdate + ".csv";
              
            url = url1 + url2;
        }


    }
    
    public void procNextBtn(){
        
        if(phase == 2){
            Application.Quit();
            #if UNITY_EDITOR
            UnityEditor.EditorApplication.isPlaying = false;
            #endif
        }

        if(phase == 1){
            
            txt1.text = "本日もORUTCHI-" + mode + "をご利用いただき，ありがとうございました。\n終了ボタンを押してアプリを終了させて下さい。\nお気を付けてお帰り下さい。";
            mes1.text = "";
            btxt.text = "終了";
            b1.GetComponent<Button>().interactable = false;

            phase = 2;
        }
        
        if(phase == 0){
            mes1.text = "次に，サーバーに送られたテキストデータを下に表示しています。ご確認の上，問題がありましたら，再送信ボタンを押して下さい。";
            
            //サーバー上に送信されたCSVファイルをデータベースからもらってくる。
            url1 = "http://classobs.example/data/";//Unity以外でアクセスが可能なURLを作成
            url2 = mode + "dat_text_" + PlayerPrefs.GetString("username", "-") + "_" + nowdate + ".csv";
              
            url = url1 + url2;
            StartCoroutine(DownloadCSVFile(url));

            phase = 1;
        }
    }
 

    IEnumerator DownloadCSVFile(string url)
    {
        using (var www = UnityWebRequest.Get(url))
        {
            yield return www.SendWebRequest();

            if(www.result != UnityWebRequest.Result.Success)
            {
                txt1.text = "サーバー上に" + url.Substring(url.LastIndexOf('/') + 1) + "というファイルが保存されていません。\nデータ送信時の通信環境に問題が生じていたと考えられます。\n通信環境を確認の上，下記再送信ボタンを押して下さい。";
                Debug.Log(www.error);
            }
            else
            {
                csvContents = www.downloadHandler.text;

                Debug.Log(csvContents);
                txt1.text = csvContents.Replace("\r\n", "\n");
                
            }
        }
    }

   //データ送信処理
    IEnumerator HTTP_Post()
    {
  
        string url = "http://classobs.example/regist_sct4.php";
            
        Debug.Log("URL:" + url);

        WWWForm form = new WWWForm();
        form.AddField("usercat", PlayerPrefs.GetString("usercat", "---"));
        form.AddField("username", username);
        form.AddField("filename", filename);
        form.AddField("dat", senddat);//2020.3.23 実験日時を含めて一度に送信する
        using UnityWebRequest www = UnityWebRequest.Post(url, form);
           
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string gotstr = www.downloadHandler.text;
            Debug.Log("POST process complete!:" + gotstr);

        }
        StartCoroutine(DownloadCSVFile(this.url)); //送信終了後に，送信したファイルをダウンロードして表示する
    }

}
