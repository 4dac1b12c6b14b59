/*
 * Keeps the first instance alive across scene loads and destroys any later copy of the object. The
 * static flag is never reset.
 */
using UnityEngine;

public class DontDestroyOnLoadInstance : MonoBehaviour
{
    static bool instanced = false;

	void Awake()
	{
        if(instanced)
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);
        instanced = true;
	}
}
