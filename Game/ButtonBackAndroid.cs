/*
 * Registers its UIButton with the scene's ButtonBackAndroidCtrl while enabled and unregisters it
 * when disabled, so the hardware back key can click it.
 */
using UnityEngine;
using System.Collections;


public class ButtonBackAndroid : MonoBehaviour {

    ButtonBackAndroidCtrl ctrl;
    UIButton button;

    void Awake() {
        ctrl = FindObjectOfType<ButtonBackAndroidCtrl>();
        button = GetComponent<UIButton>();
        // Without both the button and the controller, the component removes itself, so later
        // OnDisable calls have nothing to unregister.
        if (button == null || ctrl == null) {
            Debug.LogWarning("ButtonBackAndroid : missing component UIButton in object: " + transform.parent + "/" + name + ". Will destroy the component.");
            Destroy(this);
        }
    }
	
	void OnEnable () {
        StartCoroutine(AddButtonToList());
	}

    IEnumerator AddButtonToList() {
        if (button == null)
            yield break;
        // Registration waits for the end of the frame. Among buttons enabled in the same frame,
        // the one registered last becomes the top of the back-key stack.
        yield return new WaitForEndOfFrame();
        ctrl.AddButtonToList(button);
    }

    void OnDisable() {
        if (button == null || ctrl == null)
            return;
        ctrl.RemoveFromList(button);
    }
}
