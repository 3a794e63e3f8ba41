// Stand-in for R.E.P.O.: the members the mod calls, by name or by reflection.
using Photon.Pun;
using UnityEngine;

public class Trap : MonoBehaviour
{
    public PhysGrabObject physGrabObject => GetComponent<PhysGrabObject>();
    public virtual void Update() { }
}

public class PhysGrabObject : MonoBehaviour { public bool grabbed; }

public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;
    public PlayerAvatar playerAvatarScript;
    public float inputDisableTime, speedOverride;
    void Awake() => instance = this;
    public void InputDisable(float time) => inputDisableTime = time;
    public void OverrideSpeed(float speed, float time) => speedOverride = speed;
    public void OverrideLookSpeed(float lookSpeed, float timeIn, float timeOut, float time) { }
}

public class PlayerAvatar : MonoBehaviour
{
    public bool isLocal, deadSet;
    public PlayerHealth playerHealth;
    public void PlayerDeath(int enemyIndex) { Debug.Log("PlayerDeath"); deadSet = true; }
}

public class PlayerHealth : MonoBehaviour
{
    public int health = 100;
    public void Hurt(int damage, bool savingGrace, int enemyIndex)
    {
        health = System.Math.Max(0, health - damage);
        Debug.Log($"Hurt {damage}: health {health}");
    }
}

public static class GameManager { public static bool Multiplayer() => !PhotonNetwork.OfflineMode; }

public class ChatManager : MonoBehaviour
{
    public static ChatManager instance;
    public bool selfDestructing;
    void Awake() => instance = this;
    public void PossessSelfDestruction() { Debug.Log("PossessSelfDestruction"); selfDestructing = true; }
}
