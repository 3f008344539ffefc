/*
 * Portal-type events start with their portal deactivated; Start then asks the player whether this
 * event already finished and, if so, replays Activate. Activate records completion with the player
 * and activates the portal.
 */
using UnityEngine;

public class SpellEvent : MonoBehaviour
{
    [SerializeField]
    SpellEventName spellEventName;

    [SerializeField]
    GameObject[] targetObjects;
    [SerializeField]
    GameObject[] effects;
    PlayerMovement player;


    /// <summary>
    /// Set only in Start for events the player finished earlier, so the portal receives false on
    /// that replay and true on a fresh activation.
    /// </summary>
    bool alreadyFinished;
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        switch (spellEventName)
        {
            case SpellEventName.PortalSpawn:
            case SpellEventName.PortalSpawn2:
                targetObjects[0].GetComponent<PortalMovement>().Deactivate();

                break;
        }

        player = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerMovement>();

        if (player.IsSpellEventFinished(spellEventName))
        {
            alreadyFinished = true;
            Activate();
        }
    }

   public void Activate()
    {
        player.FinishSpellEvent(spellEventName);
        switch (spellEventName)
        {
            case SpellEventName.PortalSpawn:
            case SpellEventName.PortalSpawn2:
                targetObjects[0].GetComponent<PortalMovement>().Activate(!alreadyFinished);
                break;
        }

     
    }
}
