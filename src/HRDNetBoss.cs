/*
 * On network clients, eases this entity toward its replicated target rotation and position each
 * frame and drives a hit-flash effect from health changes. State reads and writes go through the
 * attached brain component.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class HRDNetBoss : HRDEntityData {

	public override StateType State
	{
		get
		{
			// Without a brain the state reads as Unknown, and any assignment is ignored.
			if (brain != null)
			{
				return brain.CurrentState;
			}
			return StateType.Unknown;
		}
		set
		{
			if (brain != null)
			{
				brain.RequestChangeState(value);
			}
		}
	}

	HRDEntityBrain brain;
	HRDImpactFeedback impactFeedback = new HRDImpactFeedback();

	public override Vector3 GetAiming()
	{
		return Vector3.forward;
	}

	// Use this for initialization
	void Start () {

		TargetRotation = transform.rotation;
		brain = GetComponent<HRDEntityBrain>();

		if (Singleton<HRDNetManager>.Instance.NetType == HRDNetType.Client)
		{
			List<MeshRenderer> renderers = new List<MeshRenderer>();
			Core.GetComponentsInChildrenRecursive<MeshRenderer>(this,renderers);
			// Reading each renderer's material gives it its own material instance, so the impact
			// effect changes only this entity's renderers.
			Material[] materials = Array.ConvertAll(renderers.ToArray(), (MeshRenderer x)=>x.material);
			impactFeedback.SetMaterials(materials);
		}
	}


	// Update is called once per frame
	void Update () {
		if (Singleton<HRDNetManager>.Instance.NetType == HRDNetType.Client)
		{
			Quaternion my = transform.rotation;
			// The blend fraction scales with frame time, so each frame closes a fixed share of the
			// remaining gap: deltaTime 0.02 times a factor of 5 gives t 0.1, which moves 10% of
			// the way.
			float t = Time.deltaTime*PositionLerpFactor;

			if (brain.CurrentState == StateType.Navigate || brain.CurrentState == StateType.Engaged)
			{
				transform.rotation = Quaternion.Slerp (my, TargetRotation, t);
			}
			// A zero target position means no target yet, so the entity is not pulled to the
			// origin.
			if (TargetPosition != Vector3.zero)
			{
				transform.position = Vector3.Lerp(transform.position, TargetPosition, t);
			}

			if (HasHealthChanged)
			{
				impactFeedback.ImpactDetected = true;
			}
			else
			{
				impactFeedback.ImpactDetected = false;
			}
			impactFeedback.Update();
		}
	}
}
