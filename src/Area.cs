using UnityEngine;

/// <summary>
/// One piece of the dungeon: its doorways and the world box of its bounds collider.
/// </summary>
public class Area : MonoBehaviour
{
    public Doorway[] doorways;

    public Bounds AreaBounds
    {
        get { return GetComponent<Collider>().bounds; }
    }
}
