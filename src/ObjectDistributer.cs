/*
 * Spawns count copies of gameObjectDistributed at random points within ±size on each axis around
 * itself, each turned up to ±angle degrees about z, then destroys itself so this happens once.
 */
using System;
using UnityEngine;

public class ObjectDistributer : MonoBehaviour
{
    [SerializeField] GameObject gameObjectDistributed;
    [SerializeField] int count;
    [SerializeField] Vector3 size;
    [SerializeField] float angle;
    // Start is called before the first frame update
    void Start()
    {
        for (int i = 0; i < count; i++)
        {
            Instantiate(gameObjectDistributed, transform.position + new Vector3(UnityEngine.Random.Range(-size.x, size.x), UnityEngine.Random.Range(-size.y, size.y), UnityEngine.Random.Range(-size.z, size.z)), Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-angle, angle)));
        }
        Destroy(gameObject);
    }
}
