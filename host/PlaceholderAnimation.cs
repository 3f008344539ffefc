// Host placeholder for an event scene's animation clips (nothing is drawn): while the Animator is in
// Loop, parameter 0 swings once a second between -1 and 1, as a looping clip would move it; Finish
// plays for finishLength seconds and then moves on to After, as a clip's exit time would.
using Live2D.Cubism.Core;
using UnityEngine;

public class PlaceholderAnimation : MonoBehaviour
{
    [SerializeField] private float finishLength = 1f;
    private Animator animator;
    private CubismModel model;
    private string state;
    private float clock;

    void Awake()
    {
        animator = GetComponent<Animator>();
        model = GetComponent<CubismModel>();
    }

    void Update()
    {
        if (animator.currentState != state)
        {
            state = animator.currentState;
            clock = 0f;
        }
        clock += Time.deltaTime;

        model.Parameters[0].Value = state == "Loop" ? Mathf.Sin(clock * 2f * Mathf.PI) : 0f;

        if (state == "Finish" && clock >= finishLength)
        {
            animator.currentState = "After";
        }
    }
}
