/*
 * Adds nothing to Area; MapGenerator casts its start-piece instance to this type.
 */
using UnityEngine;

public class StartArea : Area
{
    
}
