/*
 * Singleton that loads UI prefabs from Resources by UI type, parents them under a scene canvas it
 * creates, and fades them. OpenReplace tracks one main screen in CurrentUIObject and fades the
 * previous one out; Open adds screens it does not track. Close fades a screen out, and the fade
 * coroutine destroys it once alpha reaches 0.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HRDUIManagers : SimpleSingleton<HRDUIManagers> {

	[Serializable]
	public struct UISource
	{
		public HRDGameUI UI;
		public string Source;
	}

	public delegate void OnUIEventHandler(object sender, object args);


	[Header("Canvas")]
	public GameObject CanvasPrefab;
	Canvas SceneCanvas;

	[Header("UI Stuff")]
	public HRDGameUI StartUI;

	public float StartFadeIn =2.0f;
	public HRDGameUI BackToMenuUI;
	public HRDGameUI PreviousUI;
	public GameObject CurrentUIObject;
	public GameObject CurrentDialogObject;

	[Header("UI Type + Prefab Path")]
	public List<UISource> uISources;

	Dictionary<HRDGameUI, string> _sources = new Dictionary<HRDGameUI, string>();

	public bool LoadOnStart = true;

	void Awake()
	{
		InitSingleton();

		foreach (UISource source in uISources)
		{
			// When the list has duplicate UI entries, the last one wins.
			_sources[source.UI] = source.Source;
		}

		GameObject gc = Instantiate(CanvasPrefab);
		SceneCanvas = gc.GetComponent<Canvas>();
		Core.SubscribeEvent("OnDialogClose", OnDialogClose);
	}

	void OnDestroy()
	{
		Core.UnsubscribeEvent("OnDialogClose", OnDialogClose);
		UninitSingleton();
	}

	void OnDialogClose(object sender, params object[] args)
	{
		// The sender must be a Component; its GameObject is closed.
		Close(((Component)sender).gameObject);
	}

	// Use this for initialization
	void Start () {

		if (LoadOnStart)
		{
			OpenReplace(StartUI,StartFadeIn);
		}
	}

	private GameObject Load(HRDGameUI ui)
	{
		GameObject inst = null;

		string source = String.Empty;
		// An unmapped UI type yields null, and the open methods then return null without changing
		// anything.
		if (_sources.TryGetValue(ui,out source))
		{
			inst = (GameObject)Resources.Load(source,typeof(GameObject));
		}
		return inst;

	}

	public GameObject Open(HRDGameUI ui, float fadeTime = 0.4f)
	{
		GameObject obj = null;

		GameObject prefab = Load(ui);
		if (prefab != null)
		{
			GameObject go = Instantiate(prefab);
			go.transform.SetParent(SceneCanvas.transform, false);
			obj = go;

			CanvasGroup cg = go.GetComponent <CanvasGroup> ();
			if (cg != null) {
				StartCoroutine (Fade (UIFade.In, fadeTime, cg));
			}

		}
		return obj;
	}

	Coroutine mainco;

	public GameObject OpenReplace(HRDGameUI ui, float fadeTime = 0.4f)
	{
		GameObject obj = null;

		GameObject prefab = Load(ui);
		if (prefab != null)
		{
			// Stops the old screen's fade-in so it cannot keep raising alpha while that screen
			// fades out.
			if (mainco != null)
			{
				StopCoroutine(mainco);
			}
			if (CurrentUIObject != null)
			{
				Close(CurrentUIObject,fadeTime);
			}
			GameObject go = Instantiate(prefab);
			go.transform.SetParent(SceneCanvas.transform, false);
			obj = go;
			
			CanvasGroup cg = go.GetComponent <CanvasGroup> ();
			if (cg != null) {
				mainco = StartCoroutine (Fade (UIFade.In, fadeTime, cg));
			}
			CurrentUIObject = go;
		}
		
		return obj;
	}

	public void Close(GameObject uiObj, float fadeTime = 0.4f)
	{
		if (uiObj != null)
		{
			// Also halts the main fade-in when the main screen itself closes.
			if(mainco !=null && uiObj == CurrentUIObject) {
				StopCoroutine(mainco);
			}
			CanvasGroup cg = uiObj.GetComponent<CanvasGroup> ();
			// Objects without a CanvasGroup are neither faded nor destroyed.
			if (cg != null) {
				StartCoroutine (Fade (UIFade.Out, fadeTime, cg));
			}
		}
	}


	IEnumerator Fade (UIFade fade, float fadeTime, CanvasGroup cg)
	{
		if (cg == null)
			yield break;
		
		float targetValue = 0f;
		
		switch (fade) {
			case UIFade.In:
			targetValue = 1f;
			cg.alpha = 0f;
			break;
			
			case UIFade.Out:
			targetValue = 0f;
			cg.alpha = 1f;
			break;
			
		}
		
		float alpha = cg.alpha;
		// t grows by deltaTime/fadeTime: a fadeTime of 0.4 at a deltaTime of 0.02 takes 20 frames,
		// and a fadeTime of 0 jumps straight to the target.
		for (float t = 0f; t < 1f; t += Time.deltaTime / fadeTime) 
		{
			// Stops if the object was destroyed mid-fade.
			if (cg == null)
				yield break;

			cg.alpha = Mathf.Lerp (alpha, targetValue, t);
			yield return new WaitForEndOfFrame ();
		}
		
		cg.alpha = targetValue;
		
		// Only fade-outs destroy the object.
		if (targetValue == 0.0f)
		{
			Destroy(cg.gameObject);
		}
	}
}
