/*
 * Tags a game object with its TriggerType.
 */
using UnityEngine;

public class BaseTrigger : MonoBehaviour
{
    public TriggerType triggerType;
}
