/*
 * Base for the components that GameConfig finds and configures once at startup.
 */
using UnityEngine;

public abstract class ConfigBehaviour : MonoBehaviour {

    public abstract void Configure();
}
