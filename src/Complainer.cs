/*
 * Logs an error naming its GameObject when it starts, flagging that object in the console.
 */
using UnityEngine;

public class Complainer : MonoBehaviour {
    void Start() {
        Debug.LogError("Complainer on " + gameObject.name, gameObject);
    }
}
