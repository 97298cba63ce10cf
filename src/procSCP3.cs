/*
 * Walks through obsclassnum class slots, taking one free-text entry per slot into obstext1. Both
 * buttons first store the current input and then move; back from slot 0 returns to scene SCt_P1.
 * Next on the last slot starts HTTP_Post. HTTP_Post posts every slot in turn, joins them into
 * line-per-slot text saved under obstxtdat, and loads SC_P4.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using System;   //DateTime用
using UnityEngine.Networking;

public class procSCP3 : MonoBehaviour
{
        
    public TMP_InputField input1;
    public TextMeshProUGUI mes1,btxt1,btxt2;
    public Button b1,b2;
    
    /// <summary>
    /// Holds at most ten entries, indexed by currentnum. Unvisited entries stay null.
    /// </summary>
    private string[] obstext1 =  new string[10];
    /// <summary>
    /// currentnum starts at 0, matching the slot-0 heading set in Start.
    /// </summary>
    int obsclassnum,currentnum;
    bool posting;//送信中は送信を二重に始めない


    // Use this for initialization
    void Start()
    {
        Screen.SetResolution(1280, 800, true, 60);

        //授業コード0番を最初に提示する
        mes1.text = "授業1　授業コード：" + PlayerPrefs.GetString("obscode" + 0, "-") + "　気になったこと";
 
 
        obsclassnum = PlayerPrefs.GetInt("obsclassnum", 0);
 

        btxt1.text = "初期画面へ";
        // With one class the first slot is also the last, so the next label reads 最終確認へ from the
        // start.
        if (obsclassnum == 1) btxt2.text = "最終確認へ"; else btxt2.text = "次へ";       
       

    }

    // Update is called once per frame
    void Update()
    {
      
    }

    public void procPrevBtn(){
        // Saving before moving keeps typed text when the user goes back and forth between slots.
        obstext1[currentnum] = input1.text;
       
        // After moving back there is always a later slot ahead, so the next label returns to 次へ.
        btxt2.text = "次へ";
        
        if(currentnum == 0){
            
            SceneManager.LoadScene("SCt_P1");

        }else{
            currentnum -= 1;
            input1.text = obstext1[currentnum];
            mes1.text = "授業" + (currentnum+1) + "　授業コード：" + PlayerPrefs.GetString("obscode" + currentnum, "-") + "　気になったこと";

            if (currentnum == 0) btxt1.text = "初期画面へ";
            else btxt1.text = "戻る";

        }

    }

    public void procNextBtn(){
        obstext1[currentnum] = input1.text;
        
        btxt1.text = "戻る";


        // Example: obsclassnum 3 gives slots 0, 1 and 2, and pressing next on slot 2 starts the
        // upload.
        if(currentnum == (obsclassnum-1)){
              
            // posting is never cleared in this class, so further presses cannot start a second
            // upload.
            if (!posting) StartCoroutine("HTTP_Post");    
            posting = true;

        }else{
            currentnum += 1;
            // A null entry for a slot not yet visited shows as an empty field.
            input1.text = obstext1[currentnum];  //表示を切り替える。nullは表示しない

            if(currentnum == (obsclassnum-1)){
                mes1.text = "授業" + (currentnum+1) + "（本日最終）　授業コード：" + PlayerPrefs.GetString("obscode" + currentnum, "-") + "　気になったこと";
                btxt2.text = "最終確認へ";
            }else{
                mes1.text = "授業" + (currentnum+1) + "　授業コード：" + PlayerPrefs.GetString("obscode" + currentnum, "-") + "　気になったこと";
                btxt2.text = "次へ";
            }
        }

    }


    //データ送信処理
    IEnumerator HTTP_Post()
    {
        
        string obstxtdatall = "";
        
        // Slots are sent one request at a time, and each waits for the previous reply.
        for(int i=0;i<obsclassnum;i++){
            
            string url = "http://classobs.example/regist_sct3.php";
            
            Debug.Log("URL:" + url);

            WWWForm form = new WWWForm();
            form.AddField("mode", PlayerPrefs.GetString("mode", "---"));
            form.AddField("username", PlayerPrefs.GetString("username", "---"));
            form.AddField("expcode", PlayerPrefs.GetString("obscode" + i, "-"));  //2020.3.23 授業番号別の授業コード
            form.AddField("obstext1", obstext1[i]);  

            // Each slot adds one line "mode,username,code,text". With two slots this gives two
            // lines.
            obstxtdatall = obstxtdatall + PlayerPrefs.GetString("mode", "---") + "," + PlayerPrefs.GetString("username", "---") + "," + PlayerPrefs.GetString("obscode" + i, "-") + "," + obstext1[i] + "\n";

            using UnityWebRequest www = UnityWebRequest.Post(url, form);
           
            yield return www.SendWebRequest();

            // A failure is only logged, so the loop goes on and the scene still changes
            // afterwards.
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                string gotstr = www.downloadHandler.text;
                Debug.Log("POST process complete!:" + gotstr);

            }
        }
        // procSCP4 later reads this string back from obstxtdat as the text data it sends.
        PlayerPrefs.SetString("obstxtdat", obstxtdatall);
        SceneManager.LoadScene("SC_P4");
    }
}
