/*
 * Builds a level's scenery at startup from a tilemap's collision shape. Start copies the tilemap
 * collider, switches the copy to outline geometry and hands it to GenerateFloor3D. That method
 * lines each outline edge and each extra box collider with stretched floor3D sprites tilted into
 * depth, then destroys the copy. Start then runs one routine chosen by environmentType, which
 * seeds Random with a fixed value and combines four helpers. Two helpers scan the tilemap's
 * surfaces with raycasts and place prefabs on floors or under ceilings, one scatters prefabs
 * inside a box, and one lays background rows at set depths.
 */
using UnityEngine;

public class EnvironmentGenerator : MonoBehaviour
{
    /// <summary>
    /// Chooses which generation routine Start runs; see the note on the enum for how the choice is
    /// stored.
    /// </summary>
    [SerializeField] EnvironmentType environmentType;
    
    /// <summary>
    /// The level's original collider. Surface scans accept only hits on this exact collider, its
    /// bounds set the x range of the background rows, and the floor pieces are parented to its
    /// transform.
    /// </summary>
    [SerializeField] CompositeCollider2D tilemapCollider;
    
    /// <summary>
    /// Layers treated as solid: the surface raycasts, the steps through solid ground and the
    /// side-support checks all test against these.
    /// </summary>
    [SerializeField] LayerMask gridLayerMask;
    /// <summary>
    /// Layers that block placement: a short box cast away from each candidate surface point, over
    /// heightLimit units, must hit nothing on these layers.
    /// </summary>
    [SerializeField] LayerMask exclusionLayerMask;
    
    /// <summary>
    /// Wall prefab; it must carry a SpriteRenderer on its root, whose size is set to the edge
    /// length by 50.
    /// </summary>
    [SerializeField] GameObject floor3D;
    
    /// <summary>
    /// Each pool a routine uses must hold at least one prefab, since an index is drawn with
    /// Random.Range(0, Length) and an empty array cannot be indexed; placed prefabs need a
    /// SpriteRenderer on themselves or a child for the depth tint.
    /// </summary>
    [SerializeField] GameObject[] grass, grassBackground, hill, hillBack, hillBack2, tree, leaves, Stalagmites, StalagmitesSmall, 
                             structureDecoration, structureDecorationCeiling, structureFloorPanel, rocks, mineDecorations;
    
    /// <summary>
    /// Boxes that each get four wall pieces around their bounds in GenerateFloor3D, in addition to
    /// the tilemap outline.
    /// </summary>
    [SerializeField] BoxCollider2D[] additionalCollidersFor3D;
    
    /// <summary>
    /// Read only by GenerateForest: area 1 bounds limit the grass surface scans, area 3 receives
    /// leaves and area 2 trees.
    /// </summary>
    [SerializeField] BoxCollider2D[] objectArea1, objectArea2, objectArea3;

    void Start()
    {
        // Instantiating under the same parent places the copy exactly over the original, so its
        // outline paths match the collider the raycasts later use, while the original's geometry
        // stays as it is.
        GameObject copiedCollider = Instantiate(tilemapCollider.gameObject, tilemapCollider.transform.parent);
        copiedCollider.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
        CompositeCollider2D compositeCollider = copiedCollider.GetComponent<CompositeCollider2D>();
        // Outlines geometry gives the composite's paths as edge loops, which GenerateFloor3D walks
        // edge by edge.
        compositeCollider.geometryType = CompositeCollider2D.GeometryType.Outlines;
        
        // Runs before the scenery routines; the surface scans ignore any collider other than
        // tilemapCollider, so hits on the copy would be skipped even before it is gone.
        GenerateFloor3D(compositeCollider);
        
        // A value outside the five cases generates no scenery, only the 3D floor.
        switch (environmentType)
        {
            case EnvironmentType.Forest: GenerateForest(); break;
            case EnvironmentType.DeepForest: GenerateDeepForest(); break;
            case EnvironmentType.Hollow: GenerateHollow(); break;
            case EnvironmentType.Structure: GenerateStructure(); break;
            case EnvironmentType.Mine: GenerateMine(); break;
        }
    }

    void Update()
    {
     
    }
    
    //======================================== Environment Generation Methods
    void GenerateForest()
    {
        //Randomization Initiation
        Random.InitState(458686);
        
        // Each box is scanned separately, so grass appears only on tilemap surfaces whose columns
        // fall inside that box's extent.
        for (int i = 0; i < objectArea1.Length; i++)
        {
            // A zMin and zMax of 0 keep foreground grass at z 0 apart from the ±0.1 jitter.
            GenerateThingsOnColliders(1f, 7f, 0f, 0f, grass, objectArea1[i].bounds, 0.1f, 1f, 1f);
            GenerateThingsOnColliders(0.5f, 1f, 1f, 12f, grassBackground, objectArea1[i].bounds);
        }

        // Three hill rows at depths 40, 50 and 60, each with a one-unit height band; being deeper
        // than 10 they are tinted, by 0.06 per channel at z 40 up to 0.09 at z 60.
        GenerateThingsBackground(5f, 15f, -6, -5f, 40, hill);
        GenerateThingsBackground(5f, 15f, -5f, -4f, 50, hillBack);
        GenerateThingsBackground(5f, 15f, -4f, -3f, 60, hillBack2);

        for (int j = 0; j < objectArea3.Length; j++)
        {
            // Leaves sit at z 9 exactly, so GenerateThingsInArea, which tints only above z 10,
            // leaves their colour untouched.
            GenerateThingsInArea(2f, 3f, 9f, 9f, leaves, objectArea3[j].bounds);
        }

        for (int k = 0; k < objectArea2.Length; k++)
        {
            // Trees spread between z 2 and 50; only those drawn deeper than 10 are tinted.
            GenerateThingsInArea(0.5f, 1f, 2f, 50f, tree, objectArea2[k].bounds);
        }
    }

    void GenerateDeepForest()
    {
        //Randomization Initiation
        Random.InitState(28386);
        
        // Unlike the plain forest, this scans the whole tilemap rather than object areas.
        GenerateThingsOnColliders(1f, 7f, 0f, 0f, grass, tilemapCollider.bounds, 0.1f, 1f, 1f);
        GenerateThingsOnColliders(0.5f, 1f, 1f, 12f, grassBackground, tilemapCollider.bounds);

        GenerateThingsBackground(5f, 25f, -6f, -5f, 40, hill);
        GenerateThingsBackground(5f, 25f, -5f, -4f, 50, hillBack);
        GenerateThingsBackground(5f, 25f, -8f, -7f, 60, hillBack2);
        
        // An extra tree row at z 7, below the tint threshold.
        GenerateThingsBackground(3f, 8f, 18f, 18.5f, 7, tree);

        // Passes run at z 12, 15, …, 48 (13 passes); each lays a tree row at z i and a leaf row at
        // z i − 1, so each leaf row sits one unit lower in z than its pass's trees, and rows
        // lighten with depth.
        for (int i = 12; i < 50; i += 3)
        {
            GenerateThingsBackground(3f, 8f, 18f, 18.5f, i, tree);
            GenerateThingsBackground(2f, 5f, 5f, 70f, i - 1, leaves);
        }
    }

    void GenerateHollow()
    {
        //Randomization Initiation
        Random.InitState(28386);
        
        GenerateThingsOnColliders(0.5f, 4f, 0f, 0f, StalagmitesSmall, tilemapCollider.bounds, 0.5f, 1f, 1f);
        GenerateThingsOnCollidersCeiling(0.5f, 5f, 0f, 0f, StalagmitesSmall, tilemapCollider.bounds, 0.5f, 1f, 1f);
        // Larger stalagmites go deeper (z 1 to 12) and use heightLimit 5, so they need five units
        // free of exclusion layers beyond the surface.
        GenerateThingsOnColliders(0.5f, 2f, 1f, 12f, Stalagmites, tilemapCollider.bounds, 0.5f, 5f, 1f);
        GenerateThingsOnCollidersCeiling(0.5f, 5f, 1f, 12f, Stalagmites, tilemapCollider.bounds, 0.5f, 5f, 1f);
    }

    void GenerateStructure()
    {
        //Randomization Initiation
        Random.InitState(35792);

        GenerateThingsOnColliders(1f, 4f, 4f, 40f, structureDecoration, tilemapCollider.bounds, 0.5f, 3f, 1f);
        GenerateThingsOnCollidersCeiling(2f, 5f, 5f, 40f, structureDecorationCeiling, tilemapCollider.bounds, 0.5f, 3f, 1f);
        // Panels use spaceNeeded 5, so they need solid ground five units to each side of the
        // point, and a box-cast distance of 0.
        GenerateThingsOnColliders(4f, 8f, 4f, 40f, structureFloorPanel, tilemapCollider.bounds, 0.5f, 0f, 5f);
        GenerateThingsOnCollidersCeiling(4f, 8f, 5f, 40f, structureFloorPanel, tilemapCollider.bounds, 0.5f, 0f, 5f);
    }

    void GenerateMine()
    {
        //Randomization Initiation
        Random.InitState(24673);
        
        GenerateThingsOnColliders(1f, 2f, 4f, 20f, rocks, tilemapCollider.bounds, 0.5f, 0.5f, 1f);
        GenerateThingsOnColliders(5f, 20f, 0f, 0f, mineDecorations, tilemapCollider.bounds, 0.1f, 0.5f, 1f);
    }
    
    //======================================== Environment Generation Helper Methods
    void GenerateThingsOnColliders(float intervalMin, float intervalMax, float zMin, float zMax, GameObject[] prefabs, Bounds bounds, 
                                   float sizeVariation = 0.1f, float heightLimit = 1f, float spaceNeeded = 1f)
    {
        // Walks columns across the bounds; the step is added before the first cast and the bound
        // is tested before stepping, so columns start one interval in and can end past max.x.
        // Example: min 0, max 10, steps 4, 5.5 and 3 give columns at 4, 9.5 and 12.5.
        float i = bounds.min.x;

        while (i <= bounds.max.x)
        {
            i += Random.Range(intervalMin, intervalMax);
            
            //Multiple collider points per x coordinates
            bool checkForVariation = true;

            // Zero means no surface found yet: the first pass casts from above the bounds, later
            // passes resume below the last tilemap hit, and a pass that finds none leaves it zero
            // and ends the column.
            Vector2 surfacePoint = Vector2.zero;
            
            while (checkForVariation)
            {
                RaycastHit2D[] rayHits;
                
                //Raycast downwards if no collider's already found at specific x coordinate
                if (surfacePoint == Vector2.zero)
                {
                    // The ray starts five units above the bounds and is their height plus five
                    // long, so it reaches exactly bounds.min.y.
                    rayHits = Physics2D.RaycastAll(new Vector2(i, bounds.max.y + 5f), Vector2.down, 
                        (bounds.max.y - bounds.min.y) + 5f, gridLayerMask);
                }
                else
                {
                    //Raycast downwards to find ground if collider is found at specific x coordinate, then generate thing
                    do
                    {
                        // Steps down in threes from the last hit until the point is no longer
                        // inside a grid-layer collider. Example: a hit at y 4 on ground spanning y
                        // −1 to 4 tests y 1 (inside), then y −2 (outside).
                        surfacePoint += Vector2.down * 3f;
                        
                    } while (Physics2D.OverlapPoint(surfacePoint, gridLayerMask));

                    // Shifts x by up to one unit either way, so the lower surface is sampled at a
                    // slightly different column.
                    surfacePoint += Vector2.right * Random.Range(-1, 1f); 

                    
                    // Casts from there to bounds.min.y, at least 1 unit long even when the point
                    // is already below the bounds.
                    rayHits = Physics2D.RaycastAll(surfacePoint, Vector2.down,
                        Mathf.Max(surfacePoint.y - bounds.min.y, 1f), gridLayerMask);
                }

                surfacePoint = Vector2.zero;

                for (int j = 0; j < rayHits.Length; j++)
                {
                    // Only hits on tilemapCollider itself count; the last such hit in the array
                    // becomes the resume point for the next pass.
                    if (rayHits[j].collider != null && rayHits[j].collider == tilemapCollider)
                    {
                        surfacePoint = rayHits[j].point;
                        
                        // Requires solid at spaceNeeded units left and right, 0.1 below the hit,
                        // so the surface must extend that far both ways; with spaceNeeded 5, a
                        // point nearer than five units to a ledge's end is skipped.
                        if (Physics2D.OverlapPoint(rayHits[j].point + new Vector2(-spaceNeeded, -0.1f), gridLayerMask) 
                            && Physics2D.OverlapPoint(rayHits[j].point + new Vector2(spaceNeeded, -0.1f), gridLayerMask))
                        {
                            //Raycasted colliders not overlapping anything above
                            if (!Physics2D.BoxCast(rayHits[j].point + new Vector2(0f, 0.5f), new Vector2(1.5f, 0.2f), 
                                0f, Vector3.up, heightLimit, exclusionLayerMask))
                            {
                                // The random depth also sets the tint: z 12 adds 0.018 to each
                                // colour channel.
                                float grassZ = Random.Range(zMin, zMax);
                                // The ±0.001 y and ±0.1 z jitter make it unlikely that
                                // neighbouring pieces share an exact depth.
                                Vector3 grassPosition = new Vector3(rayHits[j].point.x, rayHits[j].point.y + 
                                                                    Random.Range(-0.001f, 0.001f), grassZ + Random.Range(-0.1f, 0.1f));

                                GameObject grass = Instantiate(prefabs[Random.Range(0, prefabs.Length)], grassPosition, Quaternion.identity);
                                // Width and height share scaleModify, then height gets up to ±0.15
                                // more: sizeVariation 0.1 gives widths 0.9 to 1.1 and heights 0.75
                                // to 1.25.
                                float scaleModify = Random.Range(1f - sizeVariation, 1f + sizeVariation);
                                grass.transform.localScale = new Vector3(scaleModify, scaleModify + Random.Range(-0.15f, 0.15f), 1f);
                                grass.GetComponentInChildren<SpriteRenderer>().color += new Color(grassZ, grassZ, grassZ) * 0.0015f;
                            }
                        }
                    }
                }
                
                if (surfacePoint == Vector2.zero)
                {
                    checkForVariation = false;
                }
            }
        }
    }
    
    /// <summary>
    /// Mirrors GenerateThingsOnColliders for ceilings: it scans upward, steps up through solid,
    /// checks side support 0.1 above the hit, box-casts downward against exclusion layers and flips
    /// the placed prefab vertically.
    /// </summary>
    void GenerateThingsOnCollidersCeiling(float intervalMin, float intervalMax, float zMin, float zMax, GameObject[] prefabs, Bounds bounds, 
                                   float sizeVariation = 0.1f, float heightLimit = 1f, float spaceNeeded = 1f)
    {
        float i = bounds.min.x;

        while (i <= bounds.max.x)
        {
            i += Random.Range(intervalMin, intervalMax);
            
            //Multiple collider points per x coordinates
            bool checkForVariation = true;

            Vector2 surfacePoint = Vector2.zero;
            
            while (checkForVariation)
            {
                RaycastHit2D[] rayHits;
                
                //Raycast upwards if no collider's already found at specific x coordinate
                if (surfacePoint == Vector2.zero)
                {
                    // As on the floor, the upward ray starts 5 outside the bounds, below min.y, so
                    // a solid bottom row is not hit at the ray's origin. It ends at max.y.
                    rayHits = Physics2D.RaycastAll(new Vector2(i, bounds.min.y - 5f), Vector2.up, 
                        (bounds.max.y - bounds.min.y) + 5f, gridLayerMask);
                }
                else
                {
                    //Raycast upwards to find ceiling if collider is found at specific x coordinate, then generate thing
                    do
                    {
                        surfacePoint += Vector2.up * 3f;
                        
                    } while (Physics2D.OverlapPoint(surfacePoint, gridLayerMask));

                    surfacePoint += Vector2.right * Random.Range(-1, 1f); 

                    
                    // Casts from the stepped point to bounds.max.y; the length is clamped at 0
                    // rather than 1, so a point already above the bounds gives a zero-length ray.
                    rayHits = Physics2D.RaycastAll(surfacePoint, Vector2.up,
                        Mathf.Max(bounds.max.y - surfacePoint.y, 0f), gridLayerMask);
                }

                surfacePoint = Vector2.zero;

                for (int j = 0; j < rayHits.Length; j++)
                {
                    if (rayHits[j].collider != null && rayHits[j].collider == tilemapCollider)
                    {
                        // As on the floor, recorded before the placement checks, so the search
                        // continues upward even when nothing is placed on this surface.
                        surfacePoint = rayHits[j].point;

                        if (Physics2D.OverlapPoint(rayHits[j].point + new Vector2(-spaceNeeded, 0.1f), gridLayerMask) && 
                            Physics2D.OverlapPoint(rayHits[j].point + new Vector2(spaceNeeded, 0.1f), gridLayerMask))
                        {
                            //Raycasted colliders not overlapping anything below
                            if (!Physics2D.BoxCast(rayHits[j].point + new Vector2(0f, -0.5f), new Vector2(1.5f, 0.2f), 
                                0f, Vector3.down, heightLimit, exclusionLayerMask))
                            {
                                float grassZ = Random.Range(zMin, zMax);
                                Vector3 grassPosition = new Vector3(rayHits[j].point.x, rayHits[j].point.y + 
                                                                    Random.Range(-0.001f, 0.001f), grassZ + Random.Range(-0.1f, 0.1f));

                                GameObject grass = Instantiate(prefabs[Random.Range(0, prefabs.Length)], grassPosition, Quaternion.identity);
                                float scaleModify = Random.Range(1f - sizeVariation, 1f + sizeVariation);
                                // Negative y scale hangs the prefab from the ceiling; the jitter
                                // is added after negation, so sizeVariation 0.1 gives heights from
                                // −1.25 to −0.75.
                                grass.transform.localScale = new Vector3(scaleModify, -scaleModify + Random.Range(-0.15f, 0.15f), 1f);
                                grass.GetComponentInChildren<SpriteRenderer>().color += new Color(grassZ, grassZ, grassZ) * 0.0015f;
                            }
                        }
                    }
                }
                
                if (surfacePoint == Vector2.zero)
                {
                    checkForVariation = false;
                }
            }
        }
    }
    
    /// <summary>
    /// Scatters prefabs in a box without surface checks: x steps through the bounds as in the
    /// surface scans, y is uniform over the box's height and z over [zMin, zMax].
    /// </summary>
    void GenerateThingsInArea(float intervalMin, float intervalMax, float zMin, float zMax, GameObject[] prefabs, Bounds bounds)
    {
        float i = bounds.min.x;

        while (i <= bounds.max.x)
        {
            i += Random.Range(intervalMin, intervalMax);
            float treeZ = Random.Range(zMin, zMax);
            Vector3 treePosition = new Vector3(i, Random.Range(bounds.min.y, bounds.max.y), treeZ);

            GameObject generatedThing = Instantiate(prefabs[Random.Range(0, prefabs.Length)], treePosition, Quaternion.identity);
            // Mirrors x at random; Mathf.Sign returns 1 for zero, so a draw of exactly 0 leaves
            // the prefab unmirrored.
            generatedThing.transform.localScale = new Vector3(
                Random.Range(0.9f, 1.1f) * Mathf.Sign(Random.Range(-1f, 1f)), 
                Random.Range(0.9f, 1.1f), 
                1f);
            
            // Only placements deeper than z 10 are tinted, by 0.0015 per unit of z.
            if (treeZ > 10)
            {
                generatedThing.GetComponentInChildren<SpriteRenderer>().color += new Color(treeZ, treeZ, treeZ) * 0.0015f;
            }
        }
    }

    /// <summary>
    /// Lays one row across the tilemap's x range at depth z with ±0.45 jitter; yMin and yMax are
    /// world heights, not offsets from the bounds.
    /// </summary>
    void GenerateThingsBackground(float intervalMin, float intervalMax, float yMin, float yMax, int z, GameObject[] prefabs)
    {
        Bounds bounds = tilemapCollider.bounds;
        
        float i = bounds.min.x;

        while (i <= bounds.max.x)
        {
            i += Random.Range(intervalMin, intervalMax);
            
            Vector3 treePosition = new Vector3(i, Random.Range(yMin, yMax), z + Random.Range(-0.45f, 0.45f));

            GameObject generatedThing = Instantiate(prefabs[Random.Range(0, prefabs.Length)], treePosition, Quaternion.identity);
            generatedThing.transform.localScale = new Vector3(
                Random.Range(0.9f, 1.1f), 
                Random.Range(0.9f, 1.1f), 
                1f);
            
            // Rows at z 10 or less keep their colour; z 40 adds 0.06 to each colour channel.
            if (z > 10)
            {
                generatedThing.GetComponentInChildren<SpriteRenderer>().color += new Color(z, z, z) * 0.0015f;
            }
        }
    }

    /// <summary>
    /// Turns each outline path into wall strips, one per edge, including the edge that closes the
    /// loop from the last point back to the first.
    /// </summary>
    void GenerateFloor3D(CompositeCollider2D composite)
    {
        int pathCount = composite.pathCount;

        for (int i = 0; i < pathCount; i++)
        {
            int pointCount = composite.GetPathPointCount(i);
            Vector2[] path = new Vector2[pointCount];
            composite.GetPath(i, path);
            
            for (int j = 0; j < pointCount; j++)
            {
                Vector2 current = path[j];
                // Modulo indexing wraps both neighbours, so the first point's predecessor is the
                // last point.
                Vector2 nextPoint = path[(j + 1) % pointCount];
                Vector2 previous = path[(j - 1 + pointCount) % pointCount];
                
                //Treat corners
                Vector2 directionPrev = (current - previous).normalized;
                Vector2 directionNext = (nextPoint - current).normalized;
                
                float angleForCorner = Vector2.Angle(directionPrev, directionNext);
                // The 2D cross product is positive for a left turn.
                float crossProduct = directionPrev.x * directionNext.y - directionPrev.y * directionNext.x;

                // Only left turns of at least 80° qualify, and only corners whose bisector points
                // up-left or down-left within 1° drop by 0.1. Example: up (0,1) then left (−1,0)
                // gives a 90° turn, cross 1 and bisector (−1,1), so the point moves down; up then
                // right gives cross −1 and is skipped.
                if (angleForCorner >= 80f && crossProduct > 0f)
                {
                    if (Vector2.Angle((directionPrev + directionNext).normalized, new Vector2(-1f, 1f)) < 1f ||
                        Vector2.Angle((directionPrev + directionNext).normalized, new Vector2(-1f, -1f)) < 1f)
                    {
                        path[j] += Vector2.down * 0.1f;
                    }
                }
            }
            
            // Each piece spans one edge, centred on its midpoint, with sprite width equal to the
            // edge length. Example: (0,0) to (3,0) gives length 3, middle (1.5,0) and angle 0.
            for (int j = 0; j < pointCount; j++)
            {
                Vector2 start = path[j];
                Vector2 end = path[(j + 1) % pointCount];
                
                Vector2 direction = end - start;
                float length = direction.magnitude;
                
                Vector2 middle = (start + end) / 2f;
                
                float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
                
                GameObject wallPiece = Instantiate(floor3D, middle, Quaternion.Euler(0f, 0f, angle));
                
                wallPiece.transform.localScale = new Vector3(1f, 1f, 1f);
                wallPiece.gameObject.GetComponent<SpriteRenderer>().size = new Vector2(length, 50f);
                
                wallPiece.transform.SetParent(tilemapCollider.transform);
                
                // Replaces the rotation given at Instantiate: 90° about x lays the sprite's
                // 50-unit height along world z, then the pre-multiplied turn of angle + 180° about
                // world z aligns its width with the edge.
                wallPiece.transform.eulerAngles = new Vector3(90f, 0f, 0f);
                wallPiece.transform.rotation = Quaternion.AngleAxis(angle + 180f, Vector3.forward) * wallPiece.transform.rotation;
                // Moves the strip 50 units deeper, behind the z 0 plane where the outline was
                // traced.
                wallPiece.transform.position += new Vector3(0f, 0f, 50f);
            }
        }
        
        // Only the copy made in Start is destroyed; tilemapCollider remains for the surface scans.
        Destroy(composite.gameObject);

        // Each box gets pieces centred on its top, bottom, right and left edges, sized to its
        // width or height and pushed 25 units deep rather than 50, each with a fixed orientation.
        for (int i = 0; i < additionalCollidersFor3D.Length; i++)
        {
            Bounds additionalBounds = additionalCollidersFor3D[i].bounds;

            //Top
            GameObject wallPieceTop = Instantiate(floor3D, additionalBounds.center + Vector3.up * additionalBounds.extents.y, Quaternion.identity);
            wallPieceTop.gameObject.GetComponent<SpriteRenderer>().size = new Vector2(additionalBounds.size.x, 50f);
            wallPieceTop.transform.eulerAngles = new Vector3(90f, 0f, -180f);
            wallPieceTop.transform.position += new Vector3(0f, 0f, 25f);
            
            //Bottom
            GameObject wallPieceBottom = Instantiate(floor3D, additionalBounds.center + Vector3.down * additionalBounds.extents.y, Quaternion.identity);
            wallPieceBottom.gameObject.GetComponent<SpriteRenderer>().size = new Vector2(additionalBounds.size.x, 50f);
            wallPieceBottom.transform.eulerAngles = new Vector3(-90f, 0f, 0f);
            wallPieceBottom.transform.position += new Vector3(0f, 0f, 25f);
            
            //Right
            GameObject wallPieceRight = Instantiate(floor3D, additionalBounds.center + Vector3.right * additionalBounds.extents.x, Quaternion.identity);
            wallPieceRight.gameObject.GetComponent<SpriteRenderer>().size = new Vector2(additionalBounds.size.y, 50f);
            wallPieceRight.transform.eulerAngles = new Vector3(0f, -90f, 90f);
            wallPieceRight.transform.position += new Vector3(0f, 0f, 25f);
            
            //Left
            GameObject wallPieceLeft = Instantiate(floor3D, additionalBounds.center + Vector3.left * additionalBounds.extents.x, Quaternion.identity);
            wallPieceLeft.gameObject.GetComponent<SpriteRenderer>().size = new Vector2(additionalBounds.size.y, 50f);
            wallPieceLeft.transform.eulerAngles = new Vector3(0f, 90f, -90f);
            wallPieceLeft.transform.position += new Vector3(0f, 0f, 25f);
            
            
            // SetParent keeps world positions by default, so the pieces stay where placed and then
            // follow the box's transform.
            wallPieceTop.transform.SetParent(additionalCollidersFor3D[i].transform);
            wallPieceBottom.transform.SetParent(additionalCollidersFor3D[i].transform);
            wallPieceRight.transform.SetParent(additionalCollidersFor3D[i].transform);
            wallPieceLeft.transform.SetParent(additionalCollidersFor3D[i].transform);
        }
    }
    
    //======================================== Different Environment Types
    enum EnvironmentType
    {
        /// <summary>
        /// Unity stores the selected value by its number, so inserting or reordering names changes
        /// what existing scenes select.
        /// </summary>
        Forest, DeepForest, Hollow, Structure, Mine
    }
}
