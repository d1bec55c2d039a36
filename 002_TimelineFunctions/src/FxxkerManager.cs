/*
 * Holds an empty singleton whose Awake does nothing.
 */
using UnityEngine;

public class FxxkerManager : Singleton<FxxkerManager>
{
    void Awake()
    {
        
    }


}
