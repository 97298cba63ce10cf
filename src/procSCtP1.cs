using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using System;   //DateTime用
using UnityEngine.Networking;


public class procSCtP1 : MonoBehaviour
{

    //Text.textを直接設定するのではなく，TextMeshProUGUIを使っているので注意
    
    public TMP_InputField input1,input2,input3;
    public Button[] cbuttons;
    public TextMeshProUGUI[] cbuttontxt;
    public Button bsrange, bend;
    public TextMeshProUGUI btxt;
    public Text txt1; //実験記録状況確認用
    public TextMeshProUGUI mes1,mes2,mes3;
    public Slider slider1,slider2;

    bool swsrange;
    int[] csw = new int[49];
    
    string[] obscat = new string[12];
    
    //記録するもの
    string username,expcode,csvContents,url,catfilename;
    int obsclassnum; //時間帯観察モードの場合に授業をまとめて抽出するかどうか。0:1日一授業観察モードの場合，1以上：時間帯観察モードの場合（記録授業数）
    bool bflag; //授業終了ボタンの二重表示防止用 
    Color pink,blue;
    
    DateTime dt;


    // Use this for initialization
    void Start()
    {
        Screen.SetResolution(1280, 800, true, 60);

        pink = new Color(1.0f, 0.8f, 1.0f, 1.0f);
        blue = new Color(0.8f, 0.8f, 1.0f, 1.0f);
        
        //前回までの設定を引き継ぐ。
        slider1.value = PlayerPrefs.GetInt("interval1", 20);
        
        slider2.value = PlayerPrefs.GetInt("interval2", 10);

        //前回までの設定を引き継ぐ。
        username = PlayerPrefs.GetString("username", "-");
        if (username.Length > 1)
        {
            input1.text = username;
        }

        expcode = PlayerPrefs.GetString("expcode", "-");
        if (expcode.Length > 1)
        {
            input2.text = expcode;
        }
        catfilename = PlayerPrefs.GetString("catfilename", "def");
        if (catfilename != "def"){
            input3.text = catfilename;
        }
        obsclassnum = PlayerPrefs.GetInt("obsclassnum", 0);

        
        if(obsclassnum ==0){
           
            //授業カテゴリを，予めサーバー上にあるカテゴリデータベース（現在12授業分）からもってくる。     
            if (catfilename == "def"){
                url = "http://classobs.example/data/def.csv";
            }else{
                url = "http://classobs.example/data/" + catfilename + ".csv";
            }
            
            StartCoroutine(DownloadCSVFile(url));

            btxt.text = "終了";
            bflag = false;

        }else{

            
            mes1.text = "観察データ";
            btxt.text = "終了画面へ";
            bflag = true;

            txt1.text = "現在のデータ取得状況（授業数：" + obsclassnum + "）\n";
            for (int i=0;i<obsclassnum;i++){
                txt1.text = txt1.text + PlayerPrefs.GetString("obscode" + i, "-") + "：" + PlayerPrefs.GetInt("obsdatnum" + i, 0) + "観察　" + PlayerPrefs.GetString("obstime" + i, "") + "\n";
            }
        }
      
        //１～49まで，49が教師
        for (int i = 0; i < 49; i++)
        {
            csw[i] = 1;   //1:記録する，2:記録しない（ずっと欠席の場合），0:記録しない（空席）
            cbuttons[i].image.color = pink;
            cbuttontxt[i].text = (i+1).ToString();
        }
        cbuttontxt[48].text = "教師";

        swsrange = true;
        
        bsrange.image.color = pink;

    }

    // Update is called once per frame
    void Update()
    {
        dt = System.DateTime.Now;
       
        mes2.text = "観察時間：" + slider1.value + "秒";
        mes3.text = "記録時間：" + slider2.value + "秒";

    }

    public void srange()
    {
        swsrange = !swsrange;

        if (swsrange)
        {
            bsrange.image.color = pink;
        }
        else
        {
            bsrange.image.color = Color.white;
        }

    }

    public void sliderButton(int swnum)
    {
        if (swnum == 1) slider1.value -= 1;
        if (swnum == 2) slider1.value += 1;
        if (swnum == 3) slider2.value -= 1;
        if (swnum == 4) slider2.value += 1;
    }

    public void procNxtButton()
    {

        username = input1.text;
        expcode = input2.text;

        //評価者と授業コードを入力必須にする。
        if (username != "" && expcode != "")
        {
            //2020.3.25 表示用に設定情報を記録する。
            PlayerPrefs.SetString("expcode", input2.text);
            PlayerPrefs.SetInt("interval1", (int)slider1.value);
            PlayerPrefs.SetInt("interval2", (int)slider2.value);
            
            //座席スイッチの配列をひとつひとつセーブする
            for (int i = 0; i < 49; i++)
            {
                PlayerPrefs.SetInt("cseat" + i, csw[i]);
            }           
            SceneManager.LoadScene("SCt_P2");
        }
        else mes1.text = "評価者と授業コードは入力必須です。\n入力した後に「授業観察へ」ボタンを押して下さい。";
    }
    public void procEndButton()
    {
        if(bflag) SceneManager.LoadScene("SC_P3");
        else 
        {
            Application.Quit();
            #if UNITY_EDITOR
            UnityEditor.EditorApplication.isPlaying = false;
            #endif

        }
    }

    public void procReloadButton()
    {
        //オブジェクトからテキストを取得して，カテゴリ一覧用CSVファイルをサーバーから取得する
        catfilename = input3.text;
        username = input1.text;


        if (catfilename == ""){
            PlayerPrefs.SetString("catfilename","def");
            catfilename = "def";
            url = "http://classobs.example/data/def.csv";
        }else{
            PlayerPrefs.SetString("catfilename",catfilename);
            url  = "http://classobs.example/data/" + catfilename + ".csv";
        }
        
        StartCoroutine(DownloadCSVFile(url));

    }


    public void procButton(int swnum)
    {
      if (swsrange)
      {
            for (int i = 0; i < 49; i++)
            {

                if (i / 7 <= swnum / 7 && i % 7 <= swnum % 7) csw[i] = 1; else csw[i] = 0;

              

                if (csw[i] == 1)
                {
                    cbuttons[i].image.color = pink;
                    cbuttontxt[i].text = (i + 1).ToString();
                    
                    if (i == 48) cbuttontxt[i].text = "教師";
                }
                else
                {
                    cbuttons[i].image.color = Color.white;
                    cbuttontxt[i].text = "空";
                }
            }
      }
      else {
            csw[swnum] = (csw[swnum] + 1) % 3;

            if (csw[swnum] == 1)
            {
                cbuttons[swnum].image.color = pink;
                cbuttontxt[swnum].text = (swnum + 1).ToString();
                if (swnum == 48) cbuttontxt[swnum].text = "教師";

            }
            else if (csw[swnum] == 2)
            {
                cbuttons[swnum].image.color = blue;
                cbuttontxt[swnum].text = "欠";
            }
            else
            {
                cbuttons[swnum].image.color = Color.white;
                cbuttontxt[swnum].text = "空";
            }
      }

        swsrange = false;
        bsrange.image.color = Color.white; //範囲指定モードを解除したので，範囲指定ボタンの色をデフォの白に戻す

    }

    IEnumerator DownloadCSVFile(string url)
    {
        using (var www = UnityWebRequest.Get(url))
        {
            yield return www.SendWebRequest();

            if(www.result != UnityWebRequest.Result.Success)
            {
                txt1.text = "サーバー上にデータが存在しない，もしくはサーバーにアクセスできませんでした。\nファイル名や通信環境を確認の上，Reloadボタンを押して下さい。";
                //csvフォルダにファイルが存在しない場合（つまりorutchi.*.txt/csv内のファイル名が不正の場合）は，
                //Reloadボタン必須
                
                Debug.Log(www.error);
            }
            else
            {
                csvContents = www.downloadHandler.text;

                Debug.Log(csvContents);
                //改行をLFに統一して分割する（Windows10改行はCRLF,Macとの互換でLF）
                string csvtmp = csvContents.Replace("\r\n", "\n");
                obscat = csvtmp.Split('\n');
                if (obscat.Length < 12) Array.Resize(ref obscat, 12); //12行に満たないファイルでは，足りない行と空行を不使用(x)とする
                
                txt1.text = "";
                for (int i = 0; i < 12; i++)
                {
                    if (string.IsNullOrEmpty(obscat[i])) obscat[i] = "x";
                    PlayerPrefs.SetString("obscat" + i, obscat[i]);
                    
                    if(obscat[i] == "x"){
                        txt1.text = txt1.text + "C" + (i+1) +  "：不使用\n";
                    }else{
                        txt1.text = txt1.text + "C" + (i+1) +  "：" + obscat[i] + "\n";
                    }
                }

            }
        }
    }
}
