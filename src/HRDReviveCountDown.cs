/*
 * Shows a respawn countdown on a UI Text. A float from "OnRespawnCountDown" sets the seconds and
 * shows the object, and Update counts down each frame and hides it at zero. Any state other than
 * Ingame sets gameover and hides it, so later countdowns are ignored.
 */
using UnityEngine;
using UnityEngine.UI;

public class HRDReviveCountDown : MonoBehaviour
{
	private Text text;

	private float _countdown = 20f;

	private bool gameover;

	private void Awake()
	{
		text = GetComponent<Text>();
		Core.SubscribeEvent("OnRespawnCountDown", OnRespawnCountDown);
		Core.SubscribeEvent("ChangeGameState", ChangeGameState);
	}

	private void OnDestroy()
	{
		Core.UnsubscribeEvent("OnRespawnCountDown", OnRespawnCountDown);
		Core.UnsubscribeEvent("ChangeGameState", ChangeGameState);
	}

	private void ChangeGameState(object sender, params object[] args)
	{
		// A state arrives as a string holding its integer value; other types fail the parse and
		// are ignored.
		if (int.TryParse(args[0] as string, out int result))
		{
			if ((HRDGameState)result != HRDGameState.Ingame)
			{
				gameover = true;
				base.gameObject.SetActive(false);
			}
		}
	}

	public void ForceRespawn()
	{
		Core.BroadcastEvent("ForceRespawn", this);
		base.gameObject.SetActive(false);
	}

	private void OnRespawnCountDown(object sender, params object[] args)
	{
		if (!gameover && args != null && args.Length != 0 && args[0] is float num)
		{
			_countdown = num;
			UpdateText();
			base.gameObject.SetActive(true);
		}
	}

	private void UpdateText()
	{
		text.text = $"Respawning in {_countdown:0.00}";
	}

	private void Start()
	{
		// Hidden at start, yet still shown by countdown events because the Awake subscriptions
		// stay until OnDestroy.
		base.gameObject.SetActive(false);
	}

	private void Update()
	{
		if (_countdown > 0f)
		{
			_countdown -= Time.deltaTime;
			// Clamps at zero, e.g. 0.01 minus a 0.02 frame shows 0.00 rather than a negative time.
			_countdown = Mathf.Max(0f, _countdown);
			UpdateText();
		}
		else
		{
			base.gameObject.SetActive(false);
		}
	}
}
