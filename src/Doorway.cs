using UnityEngine;

/// <summary>
/// Marks a doorway of an area; it faces out of the area along its forward axis.
/// </summary>
public class Doorway : MonoBehaviour
{

}
