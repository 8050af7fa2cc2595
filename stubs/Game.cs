// Stand-in for the game's own classes that the plug-ins use. The game does not run here: the host
// (the example) builds these objects and plays the game's events on them; Sound and
// ParticleScriptExplosion only record what they are asked to do, for the host to show.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

public class Trap : MonoBehaviour
{
    public PhysGrabObject physGrabObject;
    public PhotonView photonView;
    public bool enemyInvestigate;
    public float enemyInvestigateRange;

    /// <summary>Finds the trap's parts; the subclasses cache theirs after calling it.</summary>
    public virtual void Start()
    {
        physGrabObject = GetComponent<PhysGrabObject>();
        photonView = GetComponent<PhotonView>();
    }

    public virtual void Update()
    {
    }
}

public class PhysGrabObject : MonoBehaviour
{
    /// <summary>Set by the host while a player holds the object.</summary>
    public bool grabbed;

    public Vector3 centerPoint => transform.position;
}

public class PhysGrabObjectImpactDetector : MonoBehaviour
{
    public UnityEvent onBreakHeavy = new UnityEvent();
    public UnityEvent onDestroy = new UnityEvent();

    public void DestroyObject(bool effects)
    {
        onDestroy.Invoke();
        Destroy(gameObject);
    }
}

public class ParticleScriptExplosion : MonoBehaviour
{
    public readonly List<(Vector3 position, float radius, int playerDamage, int enemyDamage)> spawned =
        new List<(Vector3 position, float radius, int playerDamage, int enemyDamage)>();

    public void Spawn(Vector3 position, float radius, int playerDamage, int enemyDamage, float forceMultiplier,
        bool firstFlag, bool secondFlag, float lastMultiplier = 1f) =>
        spawned.Add((position, radius, playerDamage, enemyDamage));
}

public class Sound
{
    public readonly List<(Vector3 position, float volume, float range)> played = new List<(Vector3 position, float volume, float range)>();

    public void Play(Vector3 position, float volumeMultiplier = 1f, float rangeMultiplier = 1f,
        float thirdMultiplier = 1f, float fourthMultiplier = 1f) =>
        played.Add((position, volumeMultiplier, rangeMultiplier));
}

public static class SemiFunc
{
    public static bool IsMultiplayer() => GameManager.instance.gameMode != 0;
    public static bool IsMasterClientOrSingleplayer() => !IsMultiplayer() || PhotonNetwork.IsMasterClient;
}

public class GameManager : MonoBehaviour
{
    public static GameManager instance;

    /// <summary>0 is single player.</summary>
    public int gameMode;

    private void Awake() => instance = this;
}

public class PlayerController : MonoBehaviour
{
    private void Start()
    {
    }
}
