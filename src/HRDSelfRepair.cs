/*
 * Handles an entity's revive countdown and health regeneration. On the server, a dead entity shows
 * a revive bar that fills over CountdownTime seconds, after which health becomes 1 and the brain
 * returns to Idle. A living entity below its current maximum regains health at RateOfRepair per
 * second. On other peers only the bar is shown and hidden, and health is not changed.
 */
using UnityEngine;
using UnityEngine.UI;

public class HRDSelfRepair : MonoBehaviour {

	public float CountdownTime;
	public float RateOfRepair;

	float CurrentCountdownTime;
	HRDEntityData ObjectHealth;
	HRDEntityBrain brain;

	public Image ReviveBar;

	private bool reviving;
	private float repairFraction;

	void Start ()
	{
		ObjectHealth = GetComponent<HRDEntityData>();
		brain = GetComponent<HRDEntityBrain>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (Singleton<HRDNetManager>.Instance.NetType == HRDNetType.Server)
		{
			if (!brain.IsAlive())
			{
				if (!reviving)
				{
					CurrentCountdownTime = CountdownTime;
					reviving = true;

					if (ReviveBar)
					{
						ReviveBar.gameObject.SetActive(true);
					}
				}
				else if (CurrentCountdownTime > 0)
				{
					CurrentCountdownTime -= Time.deltaTime;

					if (ReviveBar)
					{
						// Fill rises from 0 to 1 as the countdown runs; with CountdownTime 5 and 2
						// seconds left it is 0.6.
						ReviveBar.fillAmount = 1 - CurrentCountdownTime / CountdownTime;
					}
				}
				else
				{
					if (ReviveBar)
					{
						ReviveBar.gameObject.SetActive(false);
					}
					
					reviving = false;
					ObjectHealth.Health = 1;
					brain.RequestChangeState(StateType.Idle);
				}
			}
			else
			{
				if (ObjectHealth.Health != ObjectHealth.CurrentMaxHealth)
				{
					// Health is a short, so partial gains carry over in repairFraction. At
					// RateOfRepair 3 and 0.016 second frames, each frame adds 0.048 and a whole
					// point lands about every 21 frames.
					float health = ObjectHealth.Health + repairFraction;
					health += (int) this.RateOfRepair * Time.deltaTime;
					ObjectHealth.Health = (short) health;
					repairFraction = health - (short) health;
				}
			}
		}
		else
		{

			if (!brain.IsAlive())
			{
				if (!reviving)
				{
					CurrentCountdownTime = CountdownTime;
					reviving = true;

					if (ReviveBar)
					{
						ReviveBar.gameObject.SetActive(true);
					}
				}
				else if (CurrentCountdownTime > 0)
				{
					CurrentCountdownTime -= Time.deltaTime;

					if (ReviveBar)
					{
						ReviveBar.fillAmount = 1 - CurrentCountdownTime / CountdownTime;
					}
				}
				else
				{
					if (ReviveBar)
					{
						ReviveBar.gameObject.SetActive(false);
					}

					reviving = false;
				}
			}
			else
			{
				if (ReviveBar && ReviveBar.gameObject.activeInHierarchy)
				{
					ReviveBar.gameObject.SetActive(false);
				}
			}
		}

	}
}
