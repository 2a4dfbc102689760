/*
 * Stand-in for the game's level and round (plain, global namespace). The level generates a start
 * room, whose truck has an extraction point under a ceiling with one hole, and ExtractionAmount
 * extraction rooms, each with a point. Points register with the round in their Start; the round
 * takes its list as fetched once the level is generated, and activates one point at a time.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public int ExtractionAmount = 3;
    public bool Generated;

    private void Awake() => Instance = this;

    // The game spreads generation over frames; here it all happens on the level's first frame.
    private void Start()
    {
        IEnumerator generation = TileGeneration();
        while (generation.MoveNext()) { }
        Generated = true;
    }

    private IEnumerator TileGeneration()
    {
        Transform start = Part("Start Room", transform, new Vector3(0f, 0f, 0f));
        start.gameObject.AddComponent<StartRoom>();
        Transform ceiling = Part("Ceiling", start, new Vector3(0f, 4f, 0f));
        Part("Ceiling Tile", ceiling, new Vector3(-4f, 4f, 0f));
        Part("Ceiling Hole", ceiling, new Vector3(0f, 4f, 2f));
        Part("Ceiling Tile", ceiling, new Vector3(4f, 4f, 2f));
        Point("Truck Extraction Point", start);
        yield return null;

        int amount = ExtractionAmount;
        for (int i = 1; i <= amount; i++)
        {
            Point($"Extraction Point {i}", Part($"Extraction Room {i}", transform, new Vector3(30f * i, 0f, 10f * i)));
            yield return null;
        }
    }

    private static void Point(string name, Transform room)
    {
        GameObject point = Part(name, room, room.position).gameObject;
        point.AddComponent<PhotonView>();
        point.AddComponent<ExtractionPoint>().buttonGrabObject =
            Part("Button", point.transform, room.position).gameObject.AddComponent<GrabObject>();
    }

    private static Transform Part(string name, Transform parent, Vector3 position)
    {
        Transform part = new GameObject(name).transform;
        part.SetParent(parent);
        part.position = position;
        return part;
    }
}

public class StartRoom : MonoBehaviour
{
}

/// <summary>
/// Something players can grab, such as a point's button.
/// </summary>
public class GrabObject : MonoBehaviour
{
    public List<GameObject> playerGrabbing = new List<GameObject>();
}

public class RoundDirector : MonoBehaviour
{
    public static RoundDirector instance;
    private List<GameObject> extractionPointList = new List<GameObject>();
    private bool extractionPointActive;
    private bool extractionPointsFetched;

    private void Awake() => instance = this;

    private void LateUpdate()
    {
        if (!extractionPointsFetched && LevelGenerator.Instance.Generated) extractionPointsFetched = true;
    }

    internal void Register(ExtractionPoint point) => extractionPointList.Add(point.gameObject);
    internal void Completed() => extractionPointActive = false;

    public void ExtractionPointActivate(int photonViewID)
    {
        if (extractionPointActive) return;
        foreach (GameObject listed in extractionPointList)
        {
            if (!listed || listed.GetComponent<PhotonView>().ViewID != photonViewID) continue;
            extractionPointActive = true;
            listed.GetComponent<ExtractionPoint>().StateSet(ExtractionPoint.State.Active);
            return;
        }
    }

    /// <summary>
    /// A client's request, received on the host.
    /// </summary>
    public void RequestExtractionPointActivationRPC(int photonViewID) => ExtractionPointActivate(photonViewID);

    public void ExtractionPointsUnlock()
    {
        foreach (GameObject listed in extractionPointList)
            if (listed) listed.GetComponent<ExtractionPoint>().UpdateLock(false);
    }
}

public class ExtractionPoint : MonoBehaviour
{
    public enum State { None, Idle, Active, Complete }

    public GrabObject buttonGrabObject;
    public bool isLocked;
    private State currentState = State.Idle;
    // A new state waits here until the point's next LateUpdate takes it.
    private State stateSetTo = State.None;

    private void Start() => RoundDirector.instance.Register(this);

    private void LateUpdate()
    {
        if (stateSetTo == State.None) return;
        currentState = stateSetTo;
        stateSetTo = State.None;
        if (currentState == State.Complete) RoundDirector.instance.Completed();
    }

    /// <summary>
    /// A player presses the point's button.
    /// </summary>
    public void OnClick()
    {
        if (!isLocked && currentState == State.Idle)
            RoundDirector.instance.ExtractionPointActivate(GetComponent<PhotonView>().ViewID);
    }

    public void ActivateTheFirstExtractionPointAutomaticallyWhenAPlayerLeaveTruck() =>
        RoundDirector.instance.ExtractionPointActivate(GetComponent<PhotonView>().ViewID);

    public void UpdateLock(bool locked) => isLocked = locked;

    /// <summary>
    /// Stand-in only: the active point's haul is delivered and the point completes.
    /// </summary>
    public void Complete()
    {
        if (currentState == State.Active) StateSet(State.Complete);
    }

    internal void StateSet(State state) => stateSetTo = state;
}
