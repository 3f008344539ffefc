using UnityEngine;

public class PitchRandomizer : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Sets a pitch between 0.9 and 1.1 once, so repeated copies of a sound differ.
        GetComponent<AudioSource>().pitch = Random.Range(0.9f, 1.1f);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
