/*
 * Scatters random copies of the objs prefabs around this object once at Start, with envType
 * choosing the pattern: a wide spread of freely rotated pillars, or a narrow vertical or
 * horizontal band of small, slightly tilted pieces.
 */
using System;
using UnityEngine;

public class MiscBackgroundGenerator : MonoBehaviour
{
    [SerializeField] EnvType envType;
    [SerializeField] GameObject[] objs;
    enum EnvType
    {
        Pillar, BloomfolkStalkerX, BloomfolkStalkerY
    }
    // Start is called before the first frame update
    void Start()
    {
        switch (envType)
        {
            case EnvType.Pillar:
                // Twenty pillars are placed within ±20 x, ±10 y and 1–15 z of this object, each
                // with a random full rotation.
                for (int i = 0; i < 20; i++)
                {
                    GameObject generatedObject = Instantiate(objs[UnityEngine.Random.Range(0, objs.Length)], transform.position + new Vector3(UnityEngine.Random.Range(-20f, 20f), UnityEngine.Random.Range(-10f, 10f), UnityEngine.Random.Range(1f, 15f)), Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 360f)));
                    // Pillars deeper than z 10 get sorting order -4 and the rest -2, so far
                    // pillars draw behind near ones.
                    if (generatedObject.transform.position.z > 10)
                    {
                        generatedObject.GetComponent<SpriteRenderer>().sortingOrder = -4;
                    }
                    else
                    {
                        generatedObject.GetComponent<SpriteRenderer>().sortingOrder = -2;
                    }
                }
                break;
            case EnvType.BloomfolkStalkerX:
                // Fifty pieces in a tall, thin column (x ±2, y ±12), at z from -3 to 0 and tilted
                // up to ±15 degrees.
                for (int i = 0; i < 50; i++)
                {
                    GameObject bgObject = Instantiate(objs[UnityEngine.Random.Range(0, objs.Length)], transform.position + new Vector3(UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-12f, 12f), UnityEngine.Random.Range(-3f, 0f)), Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-15f, 15f)));
                    // Scale is drawn separately for x and y in 0.4–0.6, which slightly stretches
                    // each piece.
                    bgObject.transform.localScale = new Vector3(UnityEngine.Random.Range(0.4f, 0.6f), UnityEngine.Random.Range(0.4f, 0.6f), 0f);
                }
                break;
            // Same as the X case, but the band runs sideways (x ±8, y ±1).
            case EnvType.BloomfolkStalkerY:
                for (int i = 0; i < 50; i++)
                {
                    GameObject bgObject = Instantiate(objs[UnityEngine.Random.Range(0, objs.Length)], transform.position + new Vector3(UnityEngine.Random.Range(-8f, 8f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-3f, 0f)), Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-15f, 15f)));
                    bgObject.transform.localScale = new Vector3(UnityEngine.Random.Range(0.4f, 0.6f), UnityEngine.Random.Range(0.4f, 0.6f), 0f);
                }
                break;
            default:
                break;
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
