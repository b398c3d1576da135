/*
 * Networked player entity whose State, aiming and reset forward to its HRDEntityBrain. On clients,
 * players other than the local one ease toward the inherited TargetRotation, TargetPosition and
 * TargetAim, and every player drives impact feedback from health changes; on other net types the
 * brain's aim is set straight from TargetAim. The local player's instance also asks for camera
 * focus every frame.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;

public class HRDNetPlayer : HRDEntityData {

    /// <summary>
    /// Distance in world units beyond which a remote player snaps to its target position instead of
    /// lerping.
    /// </summary>
    public float ThresholdTranslation = 3.0f;
    private HRDEntityBrain brain;
    private HRDImpactFeedback impactFeedback = new HRDImpactFeedback();

    public HRDNetPlayer() {

	}

    public override Vector3 GetAiming()
    {
        if (brain != null)
        {
            return brain.Heading;
        }
        return Vector3.forward;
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

    public override void ResetData()
    {
        base.ResetData();

        if (brain != null)
        {
            brain.ResetBrain();
        }
    }

    private void Start()
    {
        // The brain is looked up in Start, so until then State reads Unknown, writes to State are
        // dropped and GetAiming returns Vector3.forward.
        this.brain = GetComponent<HRDEntityBrain>();

        if (Singleton<HRDNetManager>.Instance.NetType == HRDNetType.Client)
        {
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
            if (HRDNetClient.PlayerID != ID)
            {
                Quaternion localRotation = this.transform.rotation;
                Vector3 forward = this.TargetRotation * Vector3.forward;
                // Rebuilding the target from its forward vector with world up drops any roll,
                // which keeps the player upright.
                this.TargetRotation = Quaternion.LookRotation(forward, Vector3.up);

                // The same PositionLerpFactor fraction drives both the rotation and the position
                // easing.
                float look_t = Time.deltaTime * PositionLerpFactor;
                this.transform.rotation = Quaternion.Slerp(localRotation, this.TargetRotation, look_t);

                // With the default threshold of 3 units, a 2-unit gap lerps while a 4-unit gap
                // snaps.
                if ((TargetPosition - this.transform.position).magnitude < ThresholdTranslation)
                {
                    this.transform.position = Vector3.Lerp(this.transform.position, this.TargetPosition, look_t);
                }
                else
                {
                    this.transform.position = this.TargetPosition;
                }

                // manage local aiming for non-local players
                if (brain.Heading != Vector3.zero)
                {
                    // This runs only for a non-zero heading, since LookRotation cannot build a
                    // rotation from a zero vector; the aim then eases toward TargetAim by
                    // deltaTime times AimLerpFactor.
                    Quaternion dir = Quaternion.LookRotation(brain.Heading, Vector3.up);
                    if (dir != TargetAim)
                    {
                        dir = Quaternion.Slerp(dir, TargetAim, Time.deltaTime * AimLerpFactor);
                        Vector3 aim = dir * Vector3.forward;
                        brain.SetAiming(aim);
                    }
                }
            }

            if (HasHealthChanged)
            {
                this.impactFeedback.ImpactDetected = true;
            } else
            {
                this.impactFeedback.ImpactDetected = false;
            }
            this.impactFeedback.Update();
        } else
        {
            if (brain != null)
            {
                Vector3 aim = TargetAim * Vector3.forward;
                brain.SetAiming(aim);
            }
        }

        // This check runs on every net type, so the local player's instance requests camera focus
        // on its position every frame.
        if (HRDNetClient.PlayerID == ID)
        {
            Core.BroadcastEvent("FocusCamera", this, new object[] { this.transform.position, false });
        }
    }
}
