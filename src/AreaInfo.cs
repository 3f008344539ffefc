/*
 * Plain data holder for an area's minimum coordinate, map size and visited flags.
 */
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;


public class AreaInfo
{
    public Vector2 minCoord;
    public int mapSize;
    public bool[] visited;
}
