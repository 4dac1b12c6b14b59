/*
 * Deactivates its object after a set number of seconds. The countdown restarts from the inspector
 * value each time the object is enabled.
 */
using UnityEngine;

public class DisableOnTime : MonoBehaviour{

    public float time;
    private float originalTime;

    void Awake() {
        // Keeps the configured duration, because Update counts the public field down.
        originalTime = time;
    }

    void OnEnable () {
        time = originalTime;
    }
	
	void Update () {
        time -= Time.deltaTime;
        if(time < 0) {
            gameObject.SetActive(false);
        }
	}
}
