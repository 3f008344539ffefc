// Stand-in for UnityEngine (Unity engine): Animator and AnimatorStateInfo. Not Unity's code.
// No clips play. The animator keeps its bool parameters and a current state on one layer, moved by
// triggers as a small controller says.
// Stand-in extras (not in Unity), for the host and tests:
// - AddTransition(fromState, trigger, toState): SetTrigger(trigger) while in fromState ("*" = any
//   state) moves to toState at once. A trigger without a matching transition is only recorded.
// - currentState: the current state's name ("Idle" until moved or set).
// - triggers: every SetTrigger name, in order.
// - GetBool(name) (Unity has it too): the value last given by SetBool, else false.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        private readonly string stateName;

        internal AnimatorStateInfo(string stateName)
        {
            this.stateName = stateName;
        }

        public bool IsName(string name)
        {
            return name == stateName;
        }
    }

    public class Animator : Behaviour
    {
        private struct Transition
        {
            public string from, trigger, to;
        }

        public string currentState = "Idle";
        public List<string> triggers = new List<string>();

        private List<Transition> transitions = new List<Transition>();
        private Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void AddTransition(string fromState, string trigger, string toState)
        {
            transitions.Add(new Transition { from = fromState, trigger = trigger, to = toState });
        }

        public void SetTrigger(string name)
        {
            triggers.Add(name);
            foreach (Transition transition in transitions)
            {
                if (transition.trigger == name && (transition.from == currentState || transition.from == "*"))
                {
                    currentState = transition.to;
                    return;
                }
            }
        }

        public void SetBool(string name, bool value)
        {
            // A new dictionary each time, so a clone made by Instantiate does not share later changes.
            bools = new Dictionary<string, bool>(bools);
            bools[name] = value;
        }

        public bool GetBool(string name)
        {
            return bools.TryGetValue(name, out bool value) && value;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(currentState);
        }
    }
}
