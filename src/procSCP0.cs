/*
 * Clears the PlayerPrefs observation keys for six numbered slots and pre-fills the evaluator name
 * saved from an earlier run. When the next button is pressed with a non-empty name, the press time
 * is stored and a coroutine posts it as the access field. If the server responds, the name and
 * mode "SCT" are saved and scene SCt_P1 loads. On a connection or protocol error a message is
 * shown and the scene stays.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;   //DateTime用
using TMPro;
using UnityEngine.SceneManagement; //シーン移動用
using UnityEngine.Networking;

public class procSCP0 : MonoBehaviour
{
    public TMP_InputField input1;
    public TextMeshProUGUI mes1;
    string url;
    DateTime dt;



    // Use this for initialization
    void Start()
    {
        Screen.SetResolution(1280, 800, true, 60);
        
        PlayerPrefs.SetInt("obsclassnum", 0); //スコア表示用の初期化
        PlayerPrefs.SetString("obsdat", "");
        PlayerPrefs.SetString("obstxtdat", "");        
        input1.text = PlayerPrefs.GetString("username", "");

        url = "http://classobs.example/regist_access.php";
        
        // Slots 0 to 5 are reset: their code, observation count and time keys.
        for (int i = 0; i < 6; i++)
        {
            PlayerPrefs.SetString("obscode" + i, ""); //授業コードの初期化
            PlayerPrefs.SetInt("obsdatnum" + i, 0);   //授業あたりの観察数
            PlayerPrefs.SetString("obstime" + i, ""); //観察日時
        }
    }

    public void procNextBtn2(){
        // Only the exact empty string is rejected, so a name made of spaces passes.
        if(input1.text == ""){
            mes1.text = "評価者の名前を入力して下さい";
        }else{
            // HTTP_Post reads dt for the access field, so dt must be set before the coroutine
            // starts.
            dt = DateTime.Now;
            Debug.Log("HTTP_send");
            // The coroutine is started by its name string, so renaming HTTP_Post breaks this call.
            StartCoroutine("HTTP_Post");    
        }
    }

    //データ送信処理
    IEnumerator HTTP_Post()
    {
        Debug.Log("URL:" + url);

        WWWForm form = new WWWForm();
        form.AddField("access", dt.ToString());

        using (UnityWebRequest www = UnityWebRequest.Post(url, form))
        {
            yield return www.SendWebRequest();
            
            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.Log(www.error);
                mes1.text = "サーバーに接続出来ませんでした。通信環境を確認して下さい。";
            }
            else
            {
                string gotstr = www.downloadHandler.text;
                Debug.Log("POST process complete!:" + gotstr);
                
                // The name is saved only after a successful reply, so a failed attempt keeps the
                // previously stored name.
                PlayerPrefs.SetString("username", input1.text);
                PlayerPrefs.SetString("mode", "SCT");

                SceneManager.LoadScene("SCt_P1");
        
            }                     
        }
    }
}
