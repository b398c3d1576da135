/*
 * Runs an entity's objectives on a fixed cadence. A coroutine, started once from Update, wakes
 * every ThinkInterval seconds. While the brain is alive, it tries eligible objectives from the
 * highest Level down until one's Do succeeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HRDVolitionController : MonoBehaviour {
    [SerializeField] public HRDObjective[] Objectives;
    public float ThinkInterval = 1f;

    private HRDEntityBrain Brain;

    private Coroutine coro = null;

    // Use this for initialization
    void Start () {
		foreach(var obj in Objectives)
        {
            obj.Initialize();
        }

        // Brain is set here, before the first Update can start the coroutine that reads it.
        Brain = this.GetComponent<HRDEntityBrain>();
	}
	
	// Update is called once per frame
	void Update () {
		if(coro == null)
        {
            // coro is never cleared, so a single loop runs for the object's lifetime.
            coro = StartCoroutine(Think(ThinkInterval));
        }
	}

    IEnumerator Think(float interval)
    {
        while (true)
        {
            try
            {
                if (Brain.IsAlive())
                {
                    var valid = this.Objectives.
                        Where(x =>
                        {
                            // Objectives at or below None are skipped unless something raises
                            // their Level.
                            if (x.Level <= ObjectiveLevel.None)
                            {
                                return false;
                            }
                            // AlwaysThink objectives must pass Think here, and Do runs Think once
                            // more.
                            if (x.AlwaysThink && !x.Think(Brain))
                            {
                                return false;
                            }
                            return true;
                        })
                        .OrderByDescending(x => x.Level).ToArray();
                    foreach (var obj in valid)
                    {
                        // The first objective whose Do returns true ends this round; lower
                        // objectives wait for the next one.
                        if (obj != null && obj.Do(Brain))
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // A failure is logged, and the loop still waits and continues, so one failing
                // objective does not stop later rounds.
                Debug.LogException(e);
            }
            yield return new WaitForSeconds(interval);
        }
    }
}
