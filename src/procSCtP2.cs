/*
 * Runs a timed classroom observation screen in which wall-clock seconds are mapped each second
 * onto a repeating watch/record cycle shown on a slider. Seat and category toggle buttons are
 * labelled and enabled from PlayerPrefs. After obsstart, procButton toggles marks, and at each
 * cycle wrap Update copies them into PlayerPrefs, clears them and starts HTTP_Post, which posts
 * one row and keeps it in alldat. Holding the end slider at 20 sets postmode, so HTTP_Post
 * re-posts every kept row, saves a text summary and per-class records, and loads another scene.
 * Update, obsstart and HTTP_Post share the timing fields dt, dtbefore, ts, tb and tn.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class procSCtP2: MonoBehaviour
{
    public Image slider1color;
    public Slider slider1;
    public Slider endslider;
    public Button[] cbuttons;
    public Button[] bbuttons;
    public TextMeshProUGUI[] cbuttontxt;
    public TextMeshProUGUI[] bbuttontxt;
    public Button bst;
    public TextMeshProUGUI btxt;
    public TextMeshProUGUI mes1;
    public TextMeshProUGUI mes2;
    public TextMeshProUGUI mes3;
    //指定の状態から次の指定までの間隔(秒)
    int interval1=20;//観察
    int interval2=10;//記録
    /// <summary>
    /// Seconds since local midnight, refreshed every frame in Update; the start value 1 only feeds
    /// the first modered check in Start.
    /// </summary>
    int ct=1;//Current time
    bool modered;//記録区間は赤
    Color sliderblue;//先頭色(青)
    Color sliderred;//先頭色(赤)
    /// <summary>
    /// One mark per seat button, index 0 to 48, flipped by procButton and cleared at each
    /// cycle-wrap send.
    /// </summary>
    bool[] csw=new bool[49];//ステータスのスイッチ
    bool[] bsw=new bool[12];//ステータスのスイッチ
    bool swst;//観察開始のスイッチ
    Color pink;//ボタン色

    DateTime dt;
    DateTime dtbefore;
    long ts;//開始時間(秒単位)
    long tb;//前回送信時点のtn(秒単位)
    long tn;//開始からの現在の経過時間(秒単位)
    long t1;
    long t0;
    string msb;//前回送信時点のtn(分秒単位)
    string msn;//tn(分秒単位)
    int endct;//終礼モードのカウンター
    /// <summary>
    /// One row per interval post: columns 0-5 hold the two sample times, the two elapsed seconds
    /// and their minute/second strings, 6-54 the 49 seat values and 55-66 the 12 category values;
    /// num counts filled rows.
    /// </summary>
    string[,] alldat=new string[1000, 67];
    int num;
    int obsclassnum;//授業番号
    bool postmode;//送信モード(true(終礼時の一括送信)、false(区間ごと)
    string catfilename;
    // Start is called before the first frame update
    void Start()
    {
        Screen.SetResolution(1280, 800, true, 60);
        sliderblue=new Color32(0, 0, 205, 255);
        sliderred=new Color32(204, 0, 0, 255);
        // Missing settings give a 1-second watch phase and a 1-second record phase, so a 2-second
        // cycle.
        interval1=PlayerPrefs.GetInt("interval1", 1);
        interval2=PlayerPrefs.GetInt("interval2", 1);
        modered=ct%(interval1+interval2)>=interval1;
        for (int i=0; i<49; i++)
        {
            // A seat setting of 1 enables the button with its 1-based number; 0 or any other
            // value, including the missing-key default 999, disables it with a marker that differs
            // between 0 and the rest.
            if (PlayerPrefs.GetInt("cseat"+i, 999)==1)
            {
                cbuttontxt[i].text=(i+1).ToString();
                // Index 48, the 49th button, is labelled as the teacher instead of with a number.
                if (i==48)
                {
                    cbuttontxt[i].text="教師";
                }
            }
            else
            {
                cbuttons[i].GetComponent<Button>().interactable = false;
                if (PlayerPrefs.GetInt("cseat"+i, 999)==0)
                {
                    cbuttontxt[i].text="-";
                }
                else
                {
                    cbuttontxt[i].text="欠";
                }
            }
            csw[i]=false;
        }
        for (int i=0; i<12; i++)
        {
            // A category stored as "x" is disabled; otherwise its stored name becomes the label,
            // so a missing key still leaves an enabled button showing "---".
            if (PlayerPrefs.GetString("obscat"+i, "---")=="x")
            {
                bbuttons[i].GetComponent<Button>().interactable = false;
                bbuttontxt[i].text="---";
            }
            else
            {
                bbuttontxt[i].text=PlayerPrefs.GetString("obscat"+i, "---");
            }
            bsw[i]=false;
        }
        swst=false;
        pink=new Color32(255, 204, 255, 255);
        dt=System.DateTime.Now;
        // Seeds the whole-second change check in Update.
        t0=(long)Time.time;
        obsclassnum=PlayerPrefs.GetInt("obsclassnum", 0);
        postmode=false;
        catfilename=PlayerPrefs.GetString("catfilename", "def");
    }

    // Update() is called once per frame
    void Update()
    {
        dt=System.DateTime.Now;
        ct=dt.Hour*3600+dt.Minute*60+dt.Second;

        t1=(long)Time.time;//毎フレームごとの実行開始からの秒数
        // The long cast of Time.time changes once per second, so this block runs on the first
        // frame of each second, not on every frame.
        if (t1!=t0)
        {
            Debug.Log(t1);
            mes1.text=dt.ToString()+"　観察者："+PlayerPrefs.GetString("username", "---")+"　授業コード："+PlayerPrefs.GetString("expcode", "---");
            // The cycle position is ct modulo the cycle length; with 20 and 10 the cycle is 30
            // seconds, positions 0-19 are the watch phase and 20-29 the record phase.
            modered=ct%(interval1+interval2)>=interval1; 
            if (modered)
            {
                // The maximum is the phase length minus one because the position in the phase runs
                // from 0; with 20/10 and ct%30 = 25 the slider reads 5 of 9 and 5 seconds remain.
                slider1.maxValue = interval2-1;
                slider1color.color = sliderred;
                mes3.text="記録残り: "+(interval2-((ct%(interval1+interval2))-interval1)).ToString()+"秒";
                slider1.value=(ct%(interval1+interval2))-interval1;
            }
            else
            {
                slider1.maxValue = interval1-1;
                slider1color.color = sliderblue;
                // With 20/10 and ct%30 = 7 this shows 13 seconds left and sets the slider to 7 of
                // 19.
                mes3.text="観察残り: "+(interval1-(ct%(interval1+interval2))).ToString()+"秒";
                slider1.value = (ct%(interval1+interval2));
            }
            
            // Marks are sent only when the cycle wraps to 0, which is the start of a watch phase.
            // The check runs once per whole-second change of Time.time, so a second of ct that
            // gets skipped also skips that phase's send. Once the final upload has started, no
            // phase is sent.
            if (ct%(interval1+interval2)==0 && swst && !postmode)
            {
                //データ送信動作
                for (int i=0; i<49; i++)
                {
                    // The marks are handed to HTTP_Post through PlayerPrefs; clearing them here
                    // starts the new cycle with no marks and white buttons.
                    PlayerPrefs.SetInt("csw"+i, Convert.ToInt32(csw[i]));    //StatusButtonの結果
                    csw[i]=false;
                    cbuttons[i].image.color=Color.white;
                }
                for (int i=0; i<12; i++)
                {
                    PlayerPrefs.SetInt("bsw"+i, Convert.ToInt32(bsw[i]));
                    bsw[i]=false;
                    bbuttons[i].image.color=Color.white;
                }

                // Measured from ts, set in obsstart on the same seconds-since-midnight scale as
                // ct.
                tn=dt.Hour*3600+dt.Minute*60+dt.Second-ts; //開始からの現在の経過時間(秒単位)
                // For example 125 seconds becomes 2 minutes 5 seconds; msb uses tb, the tn of the
                // previous send, which is 0 for the first.
                msb=(tb/60).ToString()+"分"+(tb%60).ToString()+"秒";
                msn=(tn/60).ToString()+"分"+(tn%60).ToString()+"秒";
                // postmode is false here, so the coroutine takes its per-interval branch while
                // Update keeps running.
                StartCoroutine("HTTP_Post");
            }

            if (endslider.value==20f)
            {
                endct++;
                // Counts down 3, 2, 1, 0 as endct goes from 1 to 4.
                mes2.text=(4-endct).ToString();
                // The counter only moves on frames where the whole-second value of Time.time
                // changes, so the slider has to stay at 20 through four such ticks (endct 1 to 4)
                // before the final upload starts, once. Moving it away resets endct to 0.
                if (endct>3 && !postmode){
                    postmode=true;
                    // With postmode now true this run takes the final-upload branch, and the
                    // cycle-wrap check starts no further interval posts.
                    StartCoroutine("HTTP_Post");
                }
            
            }
            else
            {
                mes2.text="";
                endct=0;
            }

        // Storing this second makes the block wait for the next whole-second change.
        t0=t1;
        }
    }

    /// <summary>
    /// Arms procButton and the cycle-wrap send, and disables the start button so the timing origin
    /// is set once.
    /// </summary>
    public void obsstart(){  //観察開始ボタンが押された時の動作
        swst = true;
        bst.image.color=pink;//観察ボタンの色
        btxt.text="授業中";
        bst.GetComponent<Button>().interactable = false;//開始ボタンを無効にする
        dtbefore=DateTime.Now;
        // ts comes from dt as read in the latest Update, while dtbefore reads the clock now; tb =
        // 0 makes the first row's et1 zero.
        ts=dt.Hour*3600+dt.Minute*60+dt.Second;//開始時間
        tb=0;//前回からの経過時間=0で初期化
    }

    /// <summary>
    /// Ignored before obsstart. Values below 49 pick a seat; from 49 the category index is
    /// swnum%49, so 49 maps to category 0 and 52 to category 3. Each press flips the mark and shows
    /// pink when set, white when cleared.
    /// </summary>
    public void procButton(int swnum)
    {   //データ記録動作
        if (swst)
        {
            if (swnum/49==0){
                csw[swnum]=!csw[swnum];
                if (csw[swnum])
                {
                    cbuttons[swnum].image.color=pink;
                
                }
                else
                {
                    cbuttons[swnum].image.color=Color.white;
                }
            }
            else
            {
                bsw[swnum%49]=!bsw[swnum%49];
                if (bsw[swnum%49])
                {
                    bbuttons[swnum%49].image.color=pink;
                
                }
                else
                {
                    bbuttons[swnum%49].image.color=Color.white;
                }
            }
        }

    }


    /// <summary>
    /// postmode chooses the branch: the interval branch builds one row from the marks saved in
    /// PlayerPrefs, posts it and keeps it in alldat; the final branch re-posts every kept row and
    /// leaves the scene. A failed request is only logged.
    /// </summary>
    private IEnumerator HTTP_Post()
    {
        //データ送信
        if (postmode)
        {
            // New lines are appended to the text already stored under obsdat, so earlier classes'
            // summaries are kept.
            string obsdatall=PlayerPrefs.GetString("obsdat", "");
            for(int i=0; i<num; i++)
            {
                string url = "http://observation-server.example/regist_sct2.php";
                Debug.Log("URL:" + url);
                WWWForm form = new WWWForm();
                // Rows are numbered from 1 here, while interval posts send num, which starts at 0.
                form.AddField("No", i+1);
                form.AddField("mode", PlayerPrefs.GetString("mode", "---"));
                form.AddField("catfilename", catfilename);
                form.AddField("username", PlayerPrefs.GetString("username", "---"));
                form.AddField("expcode", PlayerPrefs.GetString("expcode", "---"));

                // Each summary line starts with the 0-based row index and the file, user and code
                // fields; the 67 columns follow, each after a comma.
                obsdatall=obsdatall+i+","+catfilename+","+PlayerPrefs.GetString("username", "---")+","+PlayerPrefs.GetString("expcode", "---");

                form.AddField("sampletime1", alldat[i, 0]);
                form.AddField("sampletime2", alldat[i, 1]);
                form.AddField("et1", alldat[i, 2]);
                form.AddField("et2", alldat[i, 3]);
                form.AddField("etms1", alldat[i, 4]);
                form.AddField("etms2", alldat[i, 5]);
                for (int c=0; c<49; c++)
                {
                    form.AddField("csw"+c, alldat[i, 6+c]);
                }
                for (int r=0; r<12; r++)
                {
                    form.AddField("bsw"+r, alldat[i, 55+r]);
                }

                for (int c=0; c<67; c++)
                {
                    obsdatall=obsdatall+","+alldat[i, c];
                }
                obsdatall=obsdatall+"\n";

                using UnityWebRequest www = UnityWebRequest.Post(url, form);
                // Waiting for each response before building the next row sends the rows one at a
                // time, in order.
                yield return www.SendWebRequest();
                if (www.isNetworkError || www.isHttpError){
                    Debug.Log(www.error);
                } else {
                    string getText = www.downloadHandler.text;
                    Debug.Log("POST process complete!:" + getText);
                }
            }
            // Per-class records are keyed by obsclassnum, which is then advanced so the next class
            // writes new keys.
            PlayerPrefs.SetString("obsdat", obsdatall);
            PlayerPrefs.SetString("obscode"+obsclassnum, PlayerPrefs.GetString("expcode", "---"));
            PlayerPrefs.SetString("obstime"+obsclassnum, msn);
            PlayerPrefs.SetInt("obsdatnum"+obsclassnum, num);
            PlayerPrefs.SetInt("obsclassnum", obsclassnum+1);


            // Reached only after every row's request has completed.
            SceneManager.LoadScene("SCt_P1");
        }
        else  //終礼時以外
        {
            string url = "http://observation-server.example/regist_sct1.php";
            Debug.Log("URL:" + url);
            WWWForm form = new WWWForm();
            // num is the index of the alldat row being written here.
            form.AddField("No", num);
            form.AddField("mode", PlayerPrefs.GetString("mode", "---"));
            form.AddField("catfilename", catfilename);
            form.AddField("username", PlayerPrefs.GetString("username", "---"));
            form.AddField("expcode", PlayerPrefs.GetString("expcode", "---"));
            form.AddField("sampletime1", dtbefore.ToString());
            form.AddField("sampletime2", dt.ToString());
            form.AddField("et1", tb.ToString());
            form.AddField("et2", tn.ToString());
            form.AddField("etms1", msb);
            form.AddField("etms2", msn);
            alldat[num, 0]=dtbefore.ToString();
            alldat[num, 1]=dt.ToString();
            alldat[num, 2]=tb.ToString();
            alldat[num, 3]=tn.ToString();
            alldat[num, 4]=msb;
            alldat[num, 5]=msn;



            // Enabled seats send the 0/1 mark saved by Update, or 99 if that key is missing; seat
            // setting 0 sends N and any other setting A, matching the disabled labels from Start.
            for (int i=0; i<49; i++)
            {
                if (PlayerPrefs.GetInt("cseat"+i, 999)==1)
                {
                    form.AddField("csw"+i, PlayerPrefs.GetInt("csw"+i, 99).ToString());
                    alldat[num, 6+i]=PlayerPrefs.GetInt("csw"+i, 99).ToString();
                }
                else if (PlayerPrefs.GetInt("cseat"+i, 999)==0)
                {
                    form.AddField("csw"+i, "N");
                    alldat[num, 6+i]="N";
                }
                else
                {
                    form.AddField("csw"+i, "A");
                    alldat[num, 6+i]="A";
                }
            }
            for (int i=0; i<12; i++)
            {
                // Disabled categories send N; the rest send the saved 0/1 mark, or 99 if missing.
                if (PlayerPrefs.GetString("obscat"+i, "---")=="x")
                {
                    form.AddField("bsw"+i, "N");
                    alldat[num, 55+i]="N";
                }
                else
                {
                    form.AddField("bsw"+i, PlayerPrefs.GetInt("bsw"+i, 99).ToString());
                    alldat[num, 55+i]=PlayerPrefs.GetInt("bsw"+i, 99).ToString();
                }
            }

            using UnityWebRequest www = UnityWebRequest.Post(url, form);
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError){
                Debug.Log(www.error);
            } else {
                string getText = www.downloadHandler.text;
                Debug.Log("POST process complete!:" + getText);
            }
            // These advance only after the response arrives, so the next row's start time and
            // elapsed start follow this one; num also sets how many rows the final upload sends.
            dtbefore=dt;
            tb=tn;
            num++;
        }
    }
}
