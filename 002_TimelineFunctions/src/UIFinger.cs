/*
 * Shows a hint until the first joystick move. The move sets the finger preference to 1, and Start
 * on later loads finds it and destroys the object at once.
 */
using UnityEngine;

public class UIFinger : MonoBehaviour
{
    public string fingerPrefsName = "finger";
    VariableJoystick variableJoystick;

    void Awake()
    {
        variableJoystick = FindObjectOfType(typeof(VariableJoystick)) as VariableJoystick;
    }

    // Start is called before the first frame update
    void Start()
    {
        if (PlayerPrefs.GetInt(fingerPrefsName, 0) > 0)
        {
            Destroy(gameObject);
        }
    }

    void Update()
    {
        if (variableJoystick.Vertical != 0 || variableJoystick.Horizontal != 0)
        {
            PlayerPrefs.SetInt(fingerPrefsName, 1);
            Destroy(gameObject);
        }
    }
}
