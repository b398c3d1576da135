/*
 * Turns local stick, mouse and button input into movement, aim, attack and interaction commands
 * for the player's brain, which arrives through the "OnSetPlayer" event. Each frame, while the
 * game is in play and control is enabled, Update picks stick or mouse aiming, rotates input by the
 * camera's yaw, and settles on a single state request. Interactable and pickup events decide what
 * the player is engaged with, and the controller serves as the interactable's user, moving items
 * into and out of the player's data. After death it counts down, resets the data and places the
 * player near the alpha base portal.
 */
using System.Xml.Schema;
using UnityEngine;

public class HRDPlayerController : MonoBehaviour, IInteractableUser {

	public HRDEntityBrain Player;

	/// <summary>
	/// These are base names: Start appends "x" and "y", so "left_axis_" reads the axes
	/// "left_axis_x" and "left_axis_y".
	/// </summary>
	public string LeftAxisName = "left_axis_";
	public string RightAxisName = "right_axis_";

	public HRDInteractable EngagedInteractable;

	string[] _leftAxisNames = new string[2];
	string[] _rightAxisNames = new string[2];

	/// <summary>
	/// Holds the seconds left before respawn while dead; setting it to 0 ends the wait on the next
	/// dead frame.
	/// </summary>
	float _countDownToRespawn = 0;
	HRDEntityData playerData;

	/// <summary>
	/// In Mouse mode the player aims at the cursor's ground point and fires with Fire1. In Default
	/// mode the right stick aims, and pushing it also fires.
	/// </summary>
	AimControlType aimControlType;
	Vector3 previousMousePos;

	bool gameover = false;
	bool respawning = false;

	public float RespawnTime = 10.0f;

	ulong IInteractableUser.UserID
	{
		get
		{
			// Reports 0 until a player's data is known.
			ulong id  = 0;
			if (playerData!=null)
			{
				id = playerData.ID;
			}
			return id;
		}
	}

	bool _enablePlayerControl = true;
	#region Monobehavior functions
	void Start()
	{
		_leftAxisNames[0] = LeftAxisName + "x";
		_leftAxisNames[1] = LeftAxisName + "y";
		_rightAxisNames[0] = RightAxisName + "x";
		_rightAxisNames[1] = RightAxisName + "y";
		if (Input.mousePresent)
		{
			aimControlType = AimControlType.Mouse;
		}
		else
		{
			aimControlType = AimControlType.Default;
		}
	}

	GameObject IInteractableUser.UserObject
	{
		get
		{
			// Requires playerData to be set, either by OnSetPlayer or by Update, before this is
			// read.
			return playerData.gameObject;
		}
	}

	void Awake()
	{
		// Subscribing in Awake happens before any Start runs; OnDestroy removes the same seven
		// handlers.
		Core.SubscribeEvent("OnSetPlayer",new Core.GameEvent(OnSetPlayer));
		Core.SubscribeEvent("OnInteractableEngage",new Core.GameEvent(OnInteractableEngage));
		Core.SubscribeEvent("OnPickup",new Core.GameEvent(OnPickup));
		Core.SubscribeEvent("EnablePlayerControl",new Core.GameEvent(OnEnablePlayerControl));
		Core.SubscribeEvent("OnSetGenerator",new Core.GameEvent(OnSetGenerator));
		Core.SubscribeEvent("ChangeGameState",new Core.GameEvent(ChangeGameState));
		Core.SubscribeEvent("ForceRespawn",new Core.GameEvent(ForceRespawn));


	}

	void ForceRespawn(object sender, params object [] args)
	{
		// The next dead frame that is counting down sees a value at or below zero and respawns at
		// once.
		_countDownToRespawn =0;
	}

	/// <summary>
	/// args[0] must be a numeric string of an HRDGameState value; any state but Ingame stops player
	/// control for good, since gameover is never cleared.
	/// </summary>
	void ChangeGameState(object sender, params object [] args)
	{
		int stateType;
		if (int.TryParse(args[0] as string,out stateType))
		{
			HRDGameState state = (HRDGameState)stateType;
			if (state != HRDGameState.Ingame)
			{
				gameover = true;
			}
		}
	}
	
	void OnSetGenerator(object sender, params object [] args)
	{

	}

	void OnDestroy()
	{
		// A new delegate for the same method and instance compares equal to the one subscribed, so
		// it matches that subscription.
		Core.UnsubscribeEvent("OnSetPlayer",new Core.GameEvent(OnSetPlayer));
		Core.UnsubscribeEvent("OnInteractableEngage",new Core.GameEvent(OnInteractableEngage));
		Core.UnsubscribeEvent("OnPickup",new Core.GameEvent(OnPickup));
		Core.UnsubscribeEvent("EnablePlayerControl",new Core.GameEvent(OnEnablePlayerControl));
		Core.UnsubscribeEvent("OnSetGenerator",new Core.GameEvent(OnSetGenerator));
		Core.UnsubscribeEvent("ChangeGameState",new Core.GameEvent(ChangeGameState));
		Core.UnsubscribeEvent("ForceRespawn",new Core.GameEvent(ForceRespawn));
	}
	#endregion

	#region Events handling

	void OnEnablePlayerControl(object sender, params object [] args)
	{
		// args[0] must be a boxed bool; false makes Update return before reading any input.
		_enablePlayerControl = (bool)args[0];
	}
    void OnInteractableEngage(object sender, params object[] args)
	{
        // Expects args[0] as the engage flag, args[1] as the user's GameObject and args[2] as the
        // requirement; it acts only when the user is this controller's player.
        if (Player != null && sender is HRDInteractable && args.Length > 0 && (GameObject)args[1] == Player.gameObject)
		{
            if ((bool)args[0])
            {
                var requirement = (InteractableRequrement)args[2];
                // The requirement is tested as flags: a requirement of A|B with an inventory
                // holding B gives a nonzero AND, so engaging is allowed. A requirement of None
                // always passes.
                if (requirement != InteractableRequrement.None && (playerData.InventoryContent & requirement) == 0)
                {
                    return;
                }

                var interactable = sender as HRDInteractable;

                //if the interactable of item already has item but we no longer have the request then we can't switch
                if (interactable.ItemType == InteractType.Pickup && playerData.InventoryContent != InteractableRequrement.None)
                {
                    return;
                }
                
                EngagedInteractable = interactable;
            }
            else
            {
                // A disengage clears the engaged interactable, whichever interactable sent it.
                EngagedInteractable = null;
            }

            Core.BroadcastEvent("OnPlayerInteractableEngage", this, (bool)args[0]);
        }
	}

	void OnSetPlayer(object sender, params object[] args)
	{
		// Accepts either a brain or a GameObject carrying one; the lines after it need Player to
		// be non-null.
		object obj = args[0];
		if (obj is HRDEntityBrain)
		{
			Player = obj as HRDEntityBrain;
		}
		else if (obj is GameObject)
		{
			Player = (obj as GameObject).GetComponent<HRDEntityBrain>();
		}
		playerData = Player.gameObject.GetComponent<HRDEntityData>();
		Player.SetActiveEntity();
	}

    void OnPickup(object sender, params object[] args)
    {
        // Only pickups reported for this player's own object are activated.
        if (playerData && (args[0] as GameObject) == playerData.gameObject && sender is HRDPickup)
        {
            var pickup = (HRDPickup)sender;
            pickup.Activate(playerData.gameObject);
        }
    }
	#endregion

    void Update()
    {
        // Stops all per-frame work, including the respawn countdown, once gameover is set or
        // control is disabled.
        if (gameover || Player == null || !_enablePlayerControl)
            return;

        if (playerData == null)
        {
            playerData = Player.gameObject.GetComponent<HRDEntityData>();
        }

        if (Player.IsAlive())
        {
            var joystickAxis = Vector3.zero;
            // The stick's vertical axis drives world Z, so input lies flat on the XZ plane.
            joystickAxis.x = Core.GetAxis(_leftAxisNames[0]);
            joystickAxis.z = Core.GetAxis(_leftAxisNames[1]);

            var aimingAxis = Vector3.zero;
            aimingAxis.x = Core.GetAxis(_rightAxisNames[0]);
            aimingAxis.z = Core.GetAxis(_rightAxisNames[1]);

            // Aim mode switching: losing the mouse forces Default; in Default, any cursor movement
            // since last frame switches to Mouse; in Mouse, any right-stick input switches back.
            if (!Input.mousePresent)
            {
                aimControlType = AimControlType.Default;
            }

            if (aimControlType == AimControlType.Default && Input.mousePresent)
            {
                if (Input.mousePosition != previousMousePos)
                {
                    aimControlType = AimControlType.Mouse;
                }
                previousMousePos = Input.mousePosition;
            }

            if (aimControlType == AimControlType.Mouse && aimingAxis.sqrMagnitude > 0.0f)
            {
                aimControlType = AimControlType.Default;
            }

			// Only the camera's yaw is kept, so camera pitch does not tilt the input. With a yaw
			// of 90°, stick-forward (0,0,1) becomes world (1,0,0).
			var camrot = Quaternion.Euler(0f, Camera.main.transform.rotation.eulerAngles.y, 0f);

            // The player stops when the stick is idle or while interacting.
            if (joystickAxis == Vector3.zero || Player.CurrentState == StateType.Interact)
            {
                Player.StopTravel(false);
            }
            else
            {
                var traveldiv = camrot* new Vector3(joystickAxis.x, 0f, joystickAxis.z);
                Player.SetTravelVelocity(traveldiv);
			}

            var magnitude = 0.0f;

            if (aimControlType == AimControlType.Default)
            {
                magnitude = aimingAxis.magnitude;
            }
            else
            {
                var cam = Camera.main;
                var xy = (Vector2)Input.mousePosition;
                var ray = cam.ScreenPointToRay(xy);
                // Intersects the cursor ray with the plane y = -1. With origin y 9 and direction y
                // -0.5, the distance along the ray is (9+1)/0.5 = 20, and the hit lands at y -1.
                var hit = ray.origin + ray.direction * (ray.origin.y - (-1)) / (-ray.direction.y);

                // Aim length is the hit point's distance from the world origin, taken before the
                // player's position is subtracted; only the direction comes from the player.
                magnitude = hit.magnitude;

                hit -= Player.transform.position;
                hit.Normalize();

                aimingAxis.x = hit.x;
                aimingAxis.z = hit.z;
            }

            var targetState = StateType.Navigate;

            if (magnitude > 0.0f)
            {
				// Stick aim is made camera-relative here; the mouse direction is already in world
				// space.
				if (aimControlType ==AimControlType.Default)
				{
					aimingAxis = camrot*aimingAxis;
				}

                // Rebuilds the unit direction of aimingAxis and scales it by magnitude. At yaw 0,
                // a stick of (0.3,0,0.4) gives an aim of (0.6,0,0.8)*0.5.
                var angle = Quaternion.LookRotation(aimingAxis, Vector3.up);
                var forward = angle * Vector3.forward;
                Player.SetAiming(forward * magnitude);
                if (aimControlType == AimControlType.Default)
                {
                    targetState = StateType.AttackPrimary;
                }
            }
            else if (aimControlType == AimControlType.Default && Player.CurrentState == StateType.AttackPrimary)
            {
                targetState = StateType.Navigate;
            }

            if (aimControlType == AimControlType.Mouse)
            {
                if (Core.GetButtonPressed("Fire1"))
                {
                    targetState = StateType.AttackPrimary;
                }
                else if (Player.CurrentState == StateType.AttackPrimary)
                {
                    targetState = StateType.Navigate;
                }
            }

            // While an interactable is engaged and the player is navigating or interacting, only
            // the action button's press or release changes state, and targetState is dropped for
            // that frame.
            if (EngagedInteractable != null && (Player.CurrentState == StateType.Navigate || Player.CurrentState == StateType.Interact))
            {
                if (Core.GetButtonDown("action"))
                {
                    EngagedInteractable.StartInteracting(playerData.InventoryContent, this);
                    Player.ChangeState(StateType.Interact);
                }
                else if (Core.GetButtonUp("action"))
                {
                    EngagedInteractable.StopInteracting();
                    Player.ChangeState(StateType.Navigate);
                }
            }
            else
            {
                // Leaving Interact always goes through Navigate first; targetState can apply on a
                // later frame.
                if (Player.CurrentState == StateType.Interact)
                {
                    Player.ChangeState(StateType.Navigate);
                }
                else
                {
                    Player.ChangeState(targetState);
                }
            }
        }

        // Runs even when the player is not alive, so death and respawn are tracked.
        var state = Player.CurrentState;
        if (state == StateType.Dead)
        {
            // The first dead frame is detected through _previousState. With a RespawnTime of 10
            // and a deltaTime of 0.02, the countdown lasts about 500 frames.
            if (_previousState != state)
            {
                Core.BroadcastEvent("OnRespawnCountDown", this, RespawnTime);
                _countDownToRespawn = RespawnTime;
                respawning = true;
            }
            else if (respawning)
            {
                _countDownToRespawn -= Time.deltaTime;
                if (_countDownToRespawn <= 0.0f)
                {
                    playerData.ResetData();
                    respawning = false;
                    Transform portal = null;
                    // If the portal cannot be recalled, the data is still reset but the player
                    // stays where it is.
                    if (SimpleSingleton<HRDGameUtils>.Instance.Recall(ObjectiveTag.PortalAlphaBase.ToString(),ref portal))
                    {
                        // The offset is up to 2 units and lies flat on the XZ plane, because y is
                        // zeroed.
                        var randomcircle = UnityEngine.Random.insideUnitSphere*2;
                        randomcircle.y = 0;
                        Player.transform.position = portal.position + randomcircle;
                    }                    
                }
            }
        }
        else if (_previousState == StateType.Dead)
        {
            respawning = false;
            // Leaving Dead broadcasts a countdown of 0.
            Core.BroadcastEvent("OnRespawnCountDown", this, 0f);
        }

        _previousState = state;
    }

	/// <summary>
	/// Starts as Navigate, so a player that begins dead still starts the countdown.
	/// </summary>
	StateType _previousState = StateType.Navigate;

    void IInteractableUser.UserSend(InteractableRequrement req, InteractableCallBack callback)
    {
		object data = null;
		// The callback runs only when the player's data yields an item for the requirement.
		if (playerData.GetItem(req,ref data))
		{
			callback(req,data);
		}
	}

    void IInteractableUser.UserReceive(InteractableRequrement req, object data)
    {
        playerData.AddItem(req,data);
    }
}
