/*
 * Turns a grabbable physics trap into a networked Pong match. When the master client, or offline
 * play, sees a fresh grab, it broadcasts a play RPC with the network start time and its win score,
 * and every client that is not yet consumed marks the match active. While it is active, each
 * client renews short-lived input, speed and look overrides every frame, and the local player's
 * client asks the shared HUD to run the game. The win and lose methods broadcast a consumed RPC
 * that ends the match for good on all clients. A lost match kills the local player through
 * reflection on game types.
 */
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Linq;
using ExitGames.Client.Photon;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Priority-object Pong. Grabbing the object (as master) starts a networked
/// match; adds a consumed end-state and a per-frame control lock.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(PhotonView))]
public class AudioReactiveValuableDirect : Trap, IPunObservable
{
    private PhotonView _pv;
    private Rigidbody _rb;

    /// <summary>
    /// Grab edge flag, used only on the master. It is set on the first grabbed frame and cleared
    /// only after release while no match is active, so holding the object never resends the play
    /// RPC.
    /// </summary>
    private bool _wasGrabbed;
    private bool _netActive;
    /// <summary>
    /// Once set by the consumed RPC, nothing shown resets it, so Update and the play RPC return
    /// early from then on.
    /// </summary>
    private bool _consumed;
    /// <summary>
    /// Holds the master's PhotonNetwork.Time, so every client receives the same start time.
    /// </summary>
    private double _netStartTime;

    [Header("Debug")]
    public KeyCode toggleDebugKey = KeyCode.F8;

    [Header("Rules")]
    public int winScore = 5;

    void Awake()
    {
        _pv = GetComponent<PhotonView>();
        _rb = GetComponent<Rigidbody>();
        if (_pv == null) PongLog.Warn("PhotonView missing!");
        if (_rb == null) PongLog.Warn("Rigidbody missing!");
        PongHUD.Ensure();
    }

    void OnDisable()
    {
        PongHUD.Instance?.StopPongFrom(this);
        UnlockControls();
        _netActive = false;
    }

    public override void Update()
    {
        base.Update();

        if (Input.GetKeyDown(toggleDebugKey)) { PongLog.on = !PongLog.on; PongLog.Info($"Debug: {PongLog.on}"); }

        // A consumed object returns before the else branch below, so the consumed RPC stops the
        // HUD and unlocks itself.
        if (_consumed) return;

        // ---- master grab → RPC with NETWORK start time ---
        bool isMaster = PhotonNetwork.OfflineMode || PhotonNetwork.IsMasterClient;
        bool gotGrabbed = physGrabObject != null && physGrabObject.grabbed;

        if (isMaster)
        {
            if (!_netActive && gotGrabbed && !_wasGrabbed)
            {
                _wasGrabbed = true;
                _netStartTime = PhotonNetwork.Time;
                PongLog.Info("GRAB -> RPC Play (sticky; no auto-stop)");
                _pv.RPC(nameof(PONG_PlayRPC), RpcTarget.All, _netStartTime, winScore);
            }
            if (!gotGrabbed && _wasGrabbed && !_netActive)
                _wasGrabbed = false;
        }

        // ---- active = lock controls + show HUD --------
        if (_netActive)
        {
            // Each override has a duration of its own, so the lock lapses soon after Update stops
            // renewing it.
            LockControls();   // per-frame so nothing else steals control

            // Only a client whose PlayerController avatar is local starts the HUD; the others just
            // keep their controls locked.
            if (IsLocalPlayer())
            {
                var hud = PongHUD.Instance;
                if (hud != null && !hud.ActiveFrom(this))
                    hud.StartPongFrom(this);
            }
        }
        else
        {
            // Runs every inactive frame. Stopping the HUD for this object and unlocking are
            // repeated each time.
            PongHUD.Instance?.StopPongFrom(this);
            UnlockControls();
        }
    }

    private bool IsLocalPlayer()
    {
        try
        {
            var pc = PlayerController.instance;
            return pc != null && pc.playerAvatarScript != null && pc.playerAvatarScript.isLocal;
        }
        catch { return true; }
    }

    // ---------- outcomes ------------------------------------------------

    internal void OnLocalPlayerWin()
    {
        // This guard stops a second result from sending another consumed RPC.
        if (_consumed) return;
        PongLog.Info("Player WON — spared.");
        _pv.RPC(nameof(PONG_ConsumedRPC), RpcTarget.All);
        PongHUD.Instance?.StopPongFrom(this);
        UnlockControls();
    }

    internal void OnLocalPlayerLose()
    {
        if (_consumed) return;
        PongLog.Info("AI WON — self-destructing local player.");
        // The kill runs before the consumed RPC, and only on the client that lost.
        TriggerLocalSelfDestruct();
        _pv.RPC(nameof(PONG_ConsumedRPC), RpcTarget.All);
        PongHUD.Instance?.StopPongFrom(this);
        UnlockControls();
    }

    private void TriggerLocalSelfDestruct()
    {
        try
        {
            var comps = UnityEngine.Object.FindObjectsOfType<Component>();
            // Picks the first component whose type is named PlayerAvatar and whose isLocal field
            // reads true. A missing field or a non-bool value counts as false.
            Component localAvatar =
                comps.FirstOrDefault(c => c && c.GetType().Name == "PlayerAvatar"
                    && ((c.GetType().GetField("isLocal",
                        BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public)?
                        .GetValue(c) as bool?) ?? false));

            if (localAvatar == null) { PongLog.Warn("PlayerAvatar not found"); return; }

            // ---- SINGLEPLAYER: hurt by the current health, PlayerDeath as fallback ----
            if (!GameManager.Multiplayer())
            {
                var healthField = localAvatar.GetType().GetField("playerHealth",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                object playerHealth = healthField != null ? healthField.GetValue(localAvatar) : null;

                if (playerHealth != null)
                {
                    // Read the current HP so one call takes it to zero.
                    var currentHealthField = playerHealth.GetType().GetField("health",
                        BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                    // If the health field is missing, 9999 is passed instead, so the hurt amount
                    // is still large.
                    int currentHealth = currentHealthField != null
                        ? (int)currentHealthField.GetValue(playerHealth) : 9999;

                    // Only a Hurt overload taking int, bool, int matches. It gets the current
                    // health, false and -1.
                    var hurtMethod = playerHealth.GetType().GetMethod("Hurt",
                        BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public,
                        null, new Type[] { typeof(int), typeof(bool), typeof(int) }, null);
                    if (hurtMethod != null)
                    {
                        hurtMethod.Invoke(playerHealth,
                            new object[] { currentHealth, false, -1 });
                        return;
                    }
                }

                // Reached when there is no health object or no matching Hurt method.
                var fallbackDeath = localAvatar.GetType().GetMethod("PlayerDeath",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                if (fallbackDeath != null)
                {
                    fallbackDeath.Invoke(localAvatar, new object[] { -1 });
                }
            }
            // ---- MULTIPLAYER: ChatManager self-destruct, PlayerDeath as fallback ----
            else
            {
                var chat = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types; } })
                    .FirstOrDefault(x => x?.Name == "ChatManager");
                if (chat != null)
                {
                    var instance = chat.GetField("instance",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)?
                        .GetValue(null);
                    var method = chat.GetMethod("PossessSelfDestruction",
                        BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                    // If the static instance or the method is missing, control falls through to
                    // PlayerDeath on the avatar.
                    if (instance != null && method != null)
                    {
                        method.Invoke(instance, null);
                        return;
                    }
                }

                var death = localAvatar.GetType()
                    .GetMethod("PlayerDeath",
                        BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                if (death != null) { death.Invoke(localAvatar, new object[] { -1 }); }
            }
        }
        catch (Exception e) { PongLog.Warn($"Self-destruct error: {e.Message}"); }
    }

    // ---------- RPCs ------------------------------------------------------

    [PunRPC]
    private void PONG_PlayRPC(double startTime, int goal)
    {
        // Once consumed, a late or repeated play RPC cannot restart the match.
        if (_consumed) return;
        _netActive = true;
        _netStartTime = startTime;
        PongLog.Info("PONG_PlayRPC -> netActive=true");

        var hud = PongHUD.Instance;
        // The master's winScore replaces the local HUD goal on every client.
        if (hud != null) hud.SetGoal(goal);
    }

    [PunRPC]
    private void PONG_ConsumedRPC()
    {
        // There is no consumed check here, so receiving this RPC twice leaves the same state.
        _consumed = true;
        _netActive = false;
        _wasGrabbed = false;
        PongLog.Info("PONG_ConsumedRPC -> consumed forever");
        PongHUD.Instance?.StopPongFrom(this);
        UnlockControls();
    }

    // ---------- IPunObservable (no-op) ------------------------------------
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) { }

    // ---------- control lock / unlock -------------------------------------

    void LockControls()
    {
        var pc = PlayerController.instance;
        if (pc == null) return;

        // These calls run every active frame, so the 0.25 s input disable and the 0.3 s speed
        // override overlap and never lapse while the match runs.
        pc.InputDisable(0.25f);
        pc.OverrideSpeed(0f, 0.3f);

        // Look-speed override is refreshed at most every 0.2s.
        if (Time.unscaledTime - _lastControlRefresh > 0.2f)
        {
            pc.OverrideLookSpeed(0.2f, 0.15f, 0.15f, 0.3f);
            _lastControlRefresh = Time.unscaledTime;
        }
    }
    /// <summary>
    /// Starts at zero, so the first lock after startup applies the look override at once.
    /// </summary>
    private float _lastControlRefresh;

    void UnlockControls()
    {
        // The overrides expire on their own; nothing to restore.
    }
}
