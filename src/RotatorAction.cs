/*
 * An action that, on each tick, slerps a transform toward the rotation facing a given direction,
 * and reports Interrupt as StopAction.
 */
using UnityEngine;

public class RotatorAction : IAction {

	public bool Interrupt = false;
	private Transform agent;
	private Quaternion targetRot;
	private float speed = 0.1f;

	public RotatorAction(Transform rot, Vector3 targetDirection, float speed)
	{
		agent = rot;
		targetRot = Quaternion.LookRotation(targetDirection);
	}

	public override float Interval {
		get {
			return 0.01f;
		}
	}

	public override bool StopAction {
		get {
			return Interrupt;
		}
	}

	public override bool IsInstant {
		get {
			return false;
		}
	}

	public override int Repeatition {
		get {
			// 0.1 × 1000 gives 100.
			return (int)(speed * 1000);
		}
	}

	public override void OnActionEnd ()
	{
	}

	public override void OnActionStart ()
	{
	}

	public override void OnActionTick ()
	{
		Quaternion prevRot = agent.rotation;
		// With speed 0.1 the step is a tenth of the frame time, about 0.0017 at 60 frames per
		// second.
		float step = Time.deltaTime * speed;

		agent.rotation = Quaternion.Slerp(prevRot, targetRot, step);
	}
}
