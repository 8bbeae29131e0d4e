/*
 * Builds a random map of connected areas once, two seconds after Start, by depth-first recursion
 * from a start area placed at the origin. Each placement method instantiates a piece and snaps one
 * of its doorways onto the open doorway it was given. I, L, Plus and T pieces are dropped if the
 * overlap test fails; otherwise a randomly chosen placement method is called for each remaining
 * doorway, one level deeper. Depth decides the piece: at bossRange any request becomes the end
 * area, and dead ends below minRange are re-rolled into a random piece one level deeper. The whole
 * tree is built synchronously in one call, so earlier branches claim space first and later
 * branches are tested against them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MapGenerator : MonoBehaviour
{
    /// <summary>
    /// Prefabs for each piece kind; each placement instantiates one fresh copy of the matching
    /// prefab, with EndAreaPrefabs used by Place_Boss_Area.
    /// </summary>
    public Area StartAreaPrefabs;
    public Area EndAreaPrefabs;
    public Area DeadEndAreaPrefabs;
    public Area I_AreaPrefabs;
    public Area L_AreaPrefabs;
    public Area Plus_AreaPrefabs;
    public Area T_AreaPrefabs;

    /// <summary>
    /// Depth from which a branch stops and places the boss area instead of another piece; the start
    /// area's direct children count as depth 1, so with 5 a boss sits four pieces past them.
    /// </summary>
    public int bossRange = 5;
    /// <summary>
    /// Dead ends requested below this depth are turned into a random other piece one step deeper,
    /// so short branches keep growing until they reach the boss area or this depth.
    /// </summary>
    public int minRange = 7;

    /// <summary>
    /// Every layer except the one named Area; it is set in Start and used as the OverlapBox filter,
    /// so colliders on the Area layer never count as overlap.
    /// </summary>
    int areaLayerMask;

    int[,] mapScale_array;

    List<Doorway> availbleDoorways = new List<Doorway>();

    private void Start()
    {
        areaLayerMask = ~(1 << LayerMask.NameToLayer("Area"));
        StartCoroutine(Generate());
    }

    /// <summary>
    /// Waits two seconds of scaled game time, then the entire map is produced inside the single
    /// PlaceStartArea call in that frame.
    /// </summary>
    IEnumerator Generate()
    {
        yield return new WaitForSeconds(2f);
        PlaceStartArea();
    }

    /// <summary>
    /// Places the root piece at the origin and starts a depth-1 branch on each of its doorways,
    /// always with a Plus piece unless bossRange is 1 or less, in which case each doorway gets the
    /// end area directly. Doorways are handled in the shuffled order from AddDoorwaysToList, which
    /// decides which branch claims contested space first.
    /// </summary>
    void PlaceStartArea()
    {
        // The assigned prefab must be a StartArea; with the as cast, any other Area type yields
        // null here.
        var startArea = Instantiate(StartAreaPrefabs) as StartArea;
        startArea.transform.parent = transform;

        List<Doorway> availableDoorway = new List<Doorway>();
        AddDoorwaysToList(startArea, ref availableDoorway);

        startArea.transform.position = Vector3.zero;
        startArea.transform.rotation = Quaternion.identity;

        foreach (var doorway in availableDoorway)
        {
            Place_Plus_Area(1, doorway);
        }
    }

    /// <summary>
    /// Inserts each doorway at a random index from 0 to the current count inclusive (the int
    /// overload of Random.Range excludes its upper bound), which gives a uniformly random order.
    /// For example, with [a] already in the list, b lands before or after it with equal chance.
    /// </summary>
    void AddDoorwaysToList(Area area, ref List<Doorway> list)
    {
        foreach (var doorway in area.doorways)
        {
            int rand = Random.Range(0, list.Count + 1);
            list.Insert(rand, doorway);
        }
    }

    void Place_I_Area(int curCount, Doorway prevAvailableDoorway)
    {
        // At or past bossRange the request becomes the end area; with bossRange 5, a call at depth
        // 5 places the end area and the branch grows no further.
        if (curCount >= bossRange)
        {
            Place_Boss_Area(prevAvailableDoorway);
            return;
        }

        var curArea = Instantiate(I_AreaPrefabs);

        curArea.transform.parent = transform;

        List<Doorway> availableDoorway = new List<Doorway>();
        List<Doorway> areaDoorway = new List<Doorway>();

        // These are two independently shuffled lists of the same doorways. areaDoorway picks which
        // doorway joins the previous piece, and availableDoorway becomes the set of branches still
        // to fill.
        AddDoorwaysToList(curArea, ref areaDoorway);
        AddDoorwaysToList(curArea, ref availableDoorway);

        // Only the first doorway of the shuffled list is ever tried, because the loop either
        // returns on overlap or breaks after one pass; no other orientation is attempted.
        foreach (var doorway in areaDoorway)
        {
            PositionAreaAtDoorway(ref curArea, doorway, prevAvailableDoorway);

            // On overlap the piece is removed and the branch ends here, leaving
            // prevAvailableDoorway active.
            if (checkAreaOverlap(curArea))
            {
                // Destroy would keep the object until the end of the frame, and later overlap
                // tests in this same synchronous pass could still hit its colliders.
                DestroyImmediate(curArea.gameObject);
                return;
            }

            // The joined pair is deactivated only after a successful fit. The used doorway leaves
            // the open list, so no branch grows back through it.
            doorway.gameObject.SetActive(false);
            availableDoorway.Remove(doorway);
            prevAvailableDoorway.gameObject.SetActive(false);
            break;
        }

        foreach (var doorway in availableDoorway)
        {
            // Random.Range(0, 5) gives 0 to 4 with equal chance, so each of the five piece kinds
            // is picked one time in five.
            switch (Random.Range(0, 5))
            {
                case 0:
                    {
                        Place_DeadEnd_Area(curCount + 1, doorway);
                    }
                    break;
                case 1:
                    {
                        Place_I_Area(curCount + 1, doorway);
                    }
                    break;
                case 2:
                    {
                        Place_L_Area(curCount + 1, doorway);
                    }
                    break;
                case 3:
                    {
                        Place_Plus_Area(curCount + 1, doorway);
                    }
                    break;
                case 4:
                    {
                        Place_T_Area(curCount + 1, doorway);
                    }
                    break;
            }
            
        }
    }

    /// <summary>
    /// Same steps as Place_I_Area, using the L prefab.
    /// </summary>
    void Place_L_Area(int curCount, Doorway prevAvailableDoorway)
    {
        if (curCount >= bossRange)
        {
            Place_Boss_Area(prevAvailableDoorway);
            return;
        }

        var curArea = Instantiate(L_AreaPrefabs);

        curArea.transform.parent = transform;

        List<Doorway> availableDoorway = new List<Doorway>();
        List<Doorway> areaDoorway = new List<Doorway>();

        AddDoorwaysToList(curArea, ref areaDoorway);
        AddDoorwaysToList(curArea, ref availableDoorway);

        foreach (var doorway in areaDoorway)
        {
            PositionAreaAtDoorway(ref curArea, doorway, prevAvailableDoorway);

            if (checkAreaOverlap(curArea))
            {
                DestroyImmediate(curArea.gameObject);
                return;
            }

            doorway.gameObject.SetActive(false);
            availableDoorway.Remove(doorway);
            prevAvailableDoorway.gameObject.SetActive(false);
            break;
        }

        foreach (var doorway in availableDoorway)
        {
            switch (Random.Range(0, 5))
            {
                case 0:
                    {
                        Place_DeadEnd_Area(curCount + 1, doorway);
                    }
                    break;
                case 1:
                    {
                        Place_I_Area(curCount + 1, doorway);
                    }
                    break;
                case 2:
                    {
                        Place_L_Area(curCount + 1, doorway);
                    }
                    break;
                case 3:
                    {
                        Place_Plus_Area(curCount + 1, doorway);
                    }
                    break;
                case 4:
                    {
                        Place_T_Area(curCount + 1, doorway);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Same steps as Place_I_Area, using the Plus prefab; PlaceStartArea uses this method for every
    /// depth-1 branch.
    /// </summary>
    void Place_Plus_Area(int curCount, Doorway prevAvailableDoorway)
    {
        if (curCount >= bossRange)
        {
            Place_Boss_Area(prevAvailableDoorway);
            return;
        }

        var curArea = Instantiate(Plus_AreaPrefabs);

        curArea.transform.parent = transform;

        List<Doorway> availableDoorway = new List<Doorway>();
        List<Doorway> areaDoorway = new List<Doorway>();

        AddDoorwaysToList(curArea, ref areaDoorway);
        AddDoorwaysToList(curArea, ref availableDoorway);

        foreach (var doorway in areaDoorway)
        {
            PositionAreaAtDoorway(ref curArea, doorway, prevAvailableDoorway);

            if (checkAreaOverlap(curArea))
            {
                DestroyImmediate(curArea.gameObject);
                return;
            }

            doorway.gameObject.SetActive(false);
            availableDoorway.Remove(doorway);
            prevAvailableDoorway.gameObject.SetActive(false);
            break;
        }

        foreach (var doorway in availableDoorway)
        {
            switch (Random.Range(0, 5))
            {
                case 0:
                    {
                        Place_DeadEnd_Area(curCount + 1, doorway);
                    }
                    break;
                case 1:
                    {
                        Place_I_Area(curCount + 1, doorway);
                    }
                    break;
                case 2:
                    {
                        Place_L_Area(curCount + 1, doorway);
                    }
                    break;
                case 3:
                    {
                        Place_Plus_Area(curCount + 1, doorway);
                    }
                    break;
                case 4:
                    {
                        Place_T_Area(curCount + 1, doorway);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Same steps as Place_I_Area, using the T prefab.
    /// </summary>
    void Place_T_Area(int curCount, Doorway prevAvailableDoorway)
    {
        if (curCount >= bossRange)
        {
            Place_Boss_Area(prevAvailableDoorway);
            return;
        }

        var curArea = Instantiate(T_AreaPrefabs);

        curArea.transform.parent = transform;

        List<Doorway> availableDoorway = new List<Doorway>();
        List<Doorway> areaDoorway = new List<Doorway>();

        AddDoorwaysToList(curArea, ref areaDoorway);
        AddDoorwaysToList(curArea, ref availableDoorway);

        foreach (var doorway in areaDoorway)
        {
            PositionAreaAtDoorway(ref curArea, doorway, prevAvailableDoorway);

            if (checkAreaOverlap(curArea))
            {
                DestroyImmediate(curArea.gameObject);
                return;
            }

            doorway.gameObject.SetActive(false);
            availableDoorway.Remove(doorway);
            prevAvailableDoorway.gameObject.SetActive(false);
            break;
        }

        foreach (var doorway in availableDoorway)
        {
            switch (Random.Range(0, 5))
            {
                case 0:
                    {
                        Place_DeadEnd_Area(curCount + 1, doorway);
                    }
                    break;
                case 1:
                    {
                        Place_I_Area(curCount + 1, doorway);
                    }
                    break;
                case 2:
                    {
                        Place_L_Area(curCount + 1, doorway);
                    }
                    break;
                case 3:
                    {
                        Place_Plus_Area(curCount + 1, doorway);
                    }
                    break;
                case 4:
                    {
                        Place_T_Area(curCount + 1, doorway);
                    }
                    break;
            }
        }
    }

    void Place_DeadEnd_Area(int curCount, Doorway prevAvailableDoorway)
    {
        if (curCount < minRange)
        {
            //새로운 구역 생성
            switch (Random.Range(0, 5))
            {
                case 0:
                    {
                        Place_DeadEnd_Area(curCount + 1, prevAvailableDoorway);
                    }
                    break;
                case 1:
                    {
                        Place_I_Area(curCount + 1, prevAvailableDoorway);
                    }
                    break;
                case 2:
                    {
                        Place_L_Area(curCount + 1, prevAvailableDoorway);
                    }
                    break;
                case 3:
                    {
                        Place_Plus_Area(curCount + 1, prevAvailableDoorway);
                    }
                    break;
                case 4:
                    {
                        Place_T_Area(curCount + 1, prevAvailableDoorway);
                    }
                    break;
            }
            return;
        }

        var curArea = Instantiate(DeadEndAreaPrefabs);

        curArea.transform.parent = transform;

        List<Doorway> areaDoorway = new List<Doorway>();

        AddDoorwaysToList(curArea, ref areaDoorway);

        // A dead end grows nothing further, so after a successful join the method returns instead
        // of collecting open doorways.
        foreach (var doorway in areaDoorway)
        {
            PositionAreaAtDoorway(ref curArea, doorway, prevAvailableDoorway);

            if (checkAreaOverlap(curArea))
            {
                DestroyImmediate(curArea.gameObject);
                return;
            }

            doorway.gameObject.SetActive(false);
            prevAvailableDoorway.gameObject.SetActive(false);
            return;
        }
    }

    /// <summary>
    /// Attaches the end area at the first of its shuffled doorways and grows no branches. It is
    /// never rejected by an overlap test. Every branch that reaches bossRange gets its own end
    /// area, so a map can contain several.
    /// </summary>
    void Place_Boss_Area(Doorway prevAvailableDoorway)
    {
        var curArea = Instantiate(EndAreaPrefabs);

        curArea.transform.parent = transform;

        List<Doorway> areaDoorway = new List<Doorway>();

        AddDoorwaysToList(curArea, ref areaDoorway);

        foreach (var doorway in areaDoorway)
        {
            PositionAreaAtDoorway(ref curArea, doorway, prevAvailableDoorway);

            doorway.gameObject.SetActive(false);
            prevAvailableDoorway.gameObject.SetActive(false);

            return;
        }
    }

    /// <summary>
    /// Moves area so that areaDoorway sits on targetDoorway, facing it. For example, take a target
    /// at (10,0,0) with yaw 90 and a doorway at (0,0,5) with yaw 0. DeltaAngle gives 90, so the
    /// area turns to 270 and the doorway moves to (-5,0,0). The area then ends at (15,0,0), which
    /// puts the doorway on (10,0,0) facing -X against the target's +X.
    /// </summary>
    void PositionAreaAtDoorway(ref Area area, Doorway areaDoorway, Doorway targetDoorway)
    {
        //지형 원점 초기화
        area.transform.position = Vector3.zero;
        area.transform.rotation = Quaternion.identity;

        //기준으로 해야할 문을 targetDoorway으로 
        Vector3 targetAngles = targetDoorway.transform.eulerAngles;
        // DeltaAngle returns the signed shortest turn, from -180 to 180, from the doorway's yaw to
        // the target's. This equals the needed turn only because the area was just reset to
        // identity; pitch and roll are not matched.
        Quaternion rotation = Quaternion.AngleAxis
            (Mathf.DeltaAngle(areaDoorway.transform.eulerAngles.y, targetAngles.y), Vector3.up);

        //새로 배치될 지형의 문 회전값을 180만큼 돌려 마주보게해 어긋남 방지
        area.transform.rotation = rotation * Quaternion.Euler(0, 180, 0);

        //배치 될 곳은 기준 지점으로 회전 됨에 이전 지형의 문과 배치될 문의 위치차이만큼
        //지형의 포지션의 변화가 필요
        Vector3 correction = areaDoorway.transform.position - area.transform.position;
        //지형이 회전한 만큼의 차이 값을 이전 지형위치에서 더해줌
        area.transform.position = targetDoorway.transform.position - correction;
    }

    /// <summary>
    /// Returns true when the area's shrunken box touches any collider outside the Area layer whose
    /// parent is not this area.
    /// </summary>
    bool checkAreaOverlap(Area area)
    {
        Bounds bounds = area.AreaBounds;
        // Expand(-0.1f) shrinks each dimension by 0.1 in total, 0.05 per face, so neighbours that
        // only touch along a face are not counted.
        bounds.Expand(-0.1f);

        // Transforms were moved earlier in this same pass. Syncing pushes them to the physics
        // scene so OverlapBox sees the current positions of this piece and all earlier ones.
        Physics.SyncTransforms();
        // OverlapBox takes half extents, hence size / 2, and orients the box with the area's
        // rotation around the bounds centre.
        var cols = Physics.OverlapBox(bounds.center, bounds.size / 2, area.transform.rotation, areaLayerMask);
        Debug.Log(cols.Length);
        if (cols.Length > 0)
        {
            foreach (var col in cols)
            {
                Debug.Log(col.transform.parent.gameObject);
                Debug.Log(area.gameObject);
                // Only colliders whose direct parent is this area are skipped; colliders nested
                // deeper under it count as overlap like any other.
                if (col.transform.parent.gameObject.Equals(area.gameObject) == false)
                {
                    Debug.LogError("Overlap detected");
                    return true;
                }
            }
        }
        return false;
    }
}
