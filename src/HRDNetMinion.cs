/*
 * Networked minion entity whose State forwards to the HRDEntityBrain on the same object; on
 * clients, each frame eases the transform toward the inherited TargetRotation and TargetPosition
 * and drives impact feedback on its skinned mesh materials.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;

public class HRDNetMinion : HRDEntityData {

    private HRDEntityBrain brain;
    private HRDImpactFeedback impactFeedback = new HRDImpactFeedback();

    public HRDNetMinion() {

	}

    public override Vector3 GetAiming()
    {
        return this.transform.forward;
    }

    public override StateType State
    {
        get
        {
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

    private void Awake()
    {
        // Found before Start, so the state read into a freshly spawned ghost reaches its brain.
        this.brain = GetComponent<HRDEntityBrain>();
    }

    private void Start()
    {
        // Seeding the target with the spawn rotation stops the first Update slerps from turning
        // toward an unset rotation.
        this.TargetRotation = this.transform.rotation;

        if (Singleton<HRDNetManager>.Instance.NetType == HRDNetType.Client)
        {
            // Only clients collect the materials, since impact feedback is updated only on
            // clients.
            List<SkinnedMeshRenderer> meshes = new List<SkinnedMeshRenderer>();
            Core.GetComponentsInChildrenRecursive<SkinnedMeshRenderer>(this, meshes);
            Material[] materials = Array.ConvertAll(meshes.ToArray(), x => x.material);
            this.impactFeedback.SetMaterials(materials);
        }
    }

    private void Update()
    {
        if (Singleton<HRDNetManager>.Instance.NetType == HRDNetType.Client)
        {
            Quaternion localRotation = this.transform.rotation;
            this.transform.rotation = Quaternion.Slerp(localRotation, this.TargetRotation, Time.deltaTime * AimLerpFactor);

            Vector3 localPosition = this.transform.position;
            // Gaps under 2 units close gradually while larger ones snap: 1.5 units away lerps part
            // of the way each frame, 5 units away jumps straight to the target.
            if (Vector3.Distance(localPosition, this.TargetPosition) < 2.0f)
            {
                this.transform.position = Vector3.Lerp(localPosition, this.TargetPosition, Time.deltaTime * PositionLerpFactor);
            }
            else
            {
                this.transform.position = this.TargetPosition;
            }

            // ImpactDetected is rewritten every frame, so it is true only on frames where
            // HasHealthChanged reports a change.
            if (HasHealthChanged)
            {
                this.impactFeedback.ImpactDetected = true;
            }
            else
            {
                this.impactFeedback.ImpactDetected = false;
            }
            this.impactFeedback.Update();
        }
    }
}
