/*
 * Runs wave scheduling on the server only. It counts living NPC targets through the
 * AddToMasterMind and OneNPCKilled events. Once the count reaches zero, it runs down the current
 * wave's delay and broadcasts that wave's event. It then picks the next wave and announces its
 * delay and title both locally and over the network.
 */
using System;
using UnityEngine;

public class HRDMasterMind : MonoBehaviour
{
    public HRDWaveInstruction[] Waves;
    public float CountDownDelay;
    private float _rouletteTotalWeight;

    private int _nbNPCTargets;
    private HRDWaveInstruction _currentWave;

    private bool executed = false;

	// Use this for initialization
	private void Start ()
	{
	    // Waves are scheduled only on the server, where the spawners run; every other side removes this
	    // component.
	    if (Singleton<HRDNetManager>.Instance.NetType != HRDNetType.Server)
	    {
	        DestroyImmediate(this);
	        return;
	    }
        Core.SubscribeEvent("AddToMasterMind", AddToMasterMind);
        Core.SubscribeEvent("OneNPCKilled", OneNPCKilled);

	    foreach (HRDWaveInstruction wave in Waves)
	    {
	        _rouletteTotalWeight += wave.Weight;
	    }
        ComputeNextWave();
    }

    private void OnDestroy()
    {
        Core.UnsubscribeEvent("AddToMasterMind", AddToMasterMind);
        Core.UnsubscribeEvent("OneNPCKilled", OneNPCKilled);
    }

    private void OneNPCKilled(object sender, params object[] args)
    {
        _nbNPCTargets--;
    }

    private void AddToMasterMind(object sender, params object[] args)
    {
        // Only an int first argument changes the count.
        if(args[0] is int)
            _nbNPCTargets += (int) args[0];
    }

    // Update is called once per frame
    private void Update () {

	    // If no AddToMasterMind arrives while the wave event is broadcast, the count is still zero
	    // and the next wave is chosen in that same frame, resetting CountDownDelay.
	    if (_nbNPCTargets <= 0)
	    {
	        if (CountDownDelay <= 0)
	        {
	            if (!executed && _currentWave != null)
	            {
                    Singleton<HRDNetManager>.Instance.BroadcastEvent("FreeRoamMusic");
                    Core.BroadcastEvent(_currentWave.EventName, this);
	                executed = true;
	            }
	            if (_nbNPCTargets <= 0)
	            {
	                ComputeNextWave();
	            }
	        }
	        else
	        {
	            CountDownDelay -= Time.deltaTime;
	        }
	    }
    }

    private void ComputeNextWave()
    {
        // A sequential current wave hands over to the next array entry, wrapping to the first
        // after the last.
        if (_currentWave != null && _currentWave.Sequencial)
        {
            int wavepos = Array.IndexOf(Waves, _currentWave);
            wavepos++;
            if (wavepos >= Waves.Length)
            {
                wavepos = 0;
            }
            _currentWave = Waves[wavepos];
        }
        else
        {
            // Weighted roulette: with weights 1 and 3 the total is 4, and a roll of 2.5 misses
            // [0,1] then falls in [1,4], picking the second wave. Shared bounds go to the earlier
            // wave.
            float rngnumber = UnityEngine.Random.Range(0, _rouletteTotalWeight);
            float curwgt = 0;
            foreach (HRDWaveInstruction wave in Waves)
            {
                if (rngnumber >= curwgt && rngnumber <= curwgt + wave.Weight)
                {
                    _currentWave = wave;
                    break;
                }
                curwgt += wave.Weight;
            }
        }
        CountDownDelay = _currentWave.Delay;
        Core.BroadcastEvent("NextWave", this, CountDownDelay.ToString(), _currentWave.Title);
        Singleton<HRDNetManager>.Instance.BroadcastEvent("NextWave", CountDownDelay.ToString(), _currentWave.Title);
        executed = false;
    }
}

[Serializable]
public class HRDWaveInstruction
{
    public string EventName;
    public float Weight;
    public float Delay;
    public bool Sequencial;

    [Multiline(2)]
    public string Title = "Incoming Horde Detected!";
}
