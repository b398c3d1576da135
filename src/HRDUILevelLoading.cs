/*
 * Loading screen that loads the scene named in the static LevelToLoad field. It shows the load
 * progress as a bar and a percentage, then closes itself once loading is done.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;

public class HRDUILevelLoading:MonoBehaviour
{
    /// <summary>
    /// These are static fields, so LevelToLoad must be set before this component starts.
    /// </summary>
    public static string LevelToLoad;
    public static string Label;

    public Text Title;
    public Text Percent;
    public Image ProgressBar;

    void Start ()
    {
        StartCoroutine(LoadNewScene());        
    }

    void Update ()
    {
		
	}


    IEnumerator LoadNewScene()
    {
        // Zero out the bar and percent counter 
        // in case this is called to reload something
        ProgressBar.fillAmount = 0.0f;
        Percent.text = "0%";


        // Wait 1 second to initialize everything
        yield return new WaitForSeconds(1);



        AsyncOperation async =
            SceneManager.LoadSceneAsync(LevelToLoad);

        while (!async.isDone)
        {

            ProgressBar.fillAmount = async.progress;
            // The progress is truncated, not rounded. For example, 0.456 is shown as "45%".
            Percent.text = ((int)(async.progress * 100)).ToString() + "%";

          
            
            
            yield return null;
        }

        if (async.isDone)
        {
            // The loading screen is handed to the UI manager to close, with 0.4 passed as the
            // timing argument.
            SimpleSingleton<HRDUIManagers>.Instance.Close(this.gameObject, 0.4f);
        }
    }
}
