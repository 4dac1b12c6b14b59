/*
 * Exposes position, rotation, scale and a black-and-white flag as serialized fields, so that
 * inspector edits or animation clips can drive an NGUI object, in edit mode as well as at runtime.
 * Each old field keeps the last value applied. OnValidate, also run after animation properties are
 * applied, pushes only changed values to the transform, and moves anchored rects through
 * NGUIMath.MoveRect. The BW flag switches the BW_ON shader keyword on the texture's draw-call
 * material. A coroutine first waits for the draw call, and after that OnRenderObject reapplies the
 * keyword on every render.
 */
using System.Collections;

using UnityEngine;

using InGame;
using InGame.Utils;


[ExecuteInEditMode]
public class UtilsAnimateNgui : MonoBehaviour
{
    const string BW_ON = "BW_ON";
    public Vector3 position;
    private Vector3 oldPosition;
    public Vector3 rotation;
    private Vector3 oldRotation;
    public Vector3 scale;
    private Vector3 oldScale;
    private Color oldColor;
    public bool BW;
    private bool oldBW;
    private Transform mTrans;
    private UIRect mRect;
    private UIWidget mWidget;
    private UITexture uitext;
    private bool alReadyInit = false;
    private bool validateBw = false;
    /// <summary>
    /// The transform is cached on first access.
    /// </summary>
    public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

    void Awake()
    {
        // LoadVars may already have run from OnValidate, and the flag keeps it to a single run so
        // the captured baseline is not overwritten.
        if (!alReadyInit)
        {
            LoadVars();
        }
        // This stops OnRenderObject from reapplying the keyword until a SetUITextBW coroutine has
        // finished.
        validateBw = false;
        enabled = true;
    }

    void LoadVars()
    {
        alReadyInit = true;
        if (!mRect) mRect = GetComponent<UIRect>();
        if (!mWidget) mWidget = GetComponent<UIWidget>();
        if (mWidget)
            oldColor = mWidget.color;
        // The fields and their old copies start equal to the current transform, so the first
        // OnValidate changes nothing.
        position = oldPosition = cachedTransform.localPosition;
        rotation = oldRotation = cachedTransform.localRotation.eulerAngles;
        scale = oldScale = cachedTransform.localScale;
        BW = oldBW = false;
        if (!uitext) uitext = GetComponent<UITexture>();
        if (uitext)
            uitext.shader = Shader.Find("Custom/Transparent Colored BW");
    }

    void Update()
    {
        // This runs only when the widget's color differs from the last color written here, and the
        // adjusted color written back becomes the new baseline.
        if (mWidget && oldColor != mWidget.color)
        {
            oldColor = mWidget.color;
            oldColor.r += 0.00001f;  // hack to ignore error "/Widget panel changed: ContentWidget"
            mWidget.color = oldColor;
        }
    }

    void OnValidate()
    {
        if (!alReadyInit)
        {
            LoadVars();
        }
        if (position != oldPosition)
        {
            // An unanchored object gets its position set directly. An anchored rect is moved by
            // the difference instead so that its anchors follow; for example, x 10 against a
            // current x of 4 moves it by 6.
            if (mRect == null || !mRect.isAnchored)
            {
                cachedTransform.localPosition = oldPosition = position;
            }
            else
            {
                oldPosition = position;
                NGUIMath.MoveRect(mRect, position.x - cachedTransform.localPosition.x,
                    position.y - cachedTransform.localPosition.y);
            }
        }
        if (rotation != oldRotation)
        {
            oldRotation = rotation;
            cachedTransform.localRotation = Quaternion.Euler(rotation);
        }
        if (scale != oldScale)
        {
            oldScale = scale;
            cachedTransform.localScale = scale;
        }
        if (BW != oldBW)
        {
            oldBW = BW;
            if (uitext)
            {
                // A coroutine is used because the texture may not have a draw call yet.
                StartCoroutine(SetUITextBW(BW));
            }
        }
    }

    void OnDidApplyAnimationProperties()
    {
        // Animation writes the serialized fields directly, and running OnValidate here applies
        // them as if they were edited by hand.
        OnValidate();
    }

    IEnumerator SetUITextBW(bool setBW)
    {
        // The coroutine polls once per fixed update until NGUI has assigned a draw call.
        while (uitext.drawCall==null)
        {
            yield return new WaitForFixedUpdate();
        }
        if (setBW)
        {
            uitext.drawCall.dynamicMaterial.EnableKeyword(BW_ON);
        }
        else
        {
            uitext.drawCall.dynamicMaterial.DisableKeyword(BW_ON);
        }
        // From here on OnRenderObject keeps the material keyword matching BW on every render.
        validateBw = true;
    }

    void OnRenderObject()
    {
        if (validateBw)
        {
            if (uitext != null && uitext.drawCall != null)
            {
                if (BW)
                {
                    uitext.drawCall.dynamicMaterial.EnableKeyword(BW_ON);
                }
                else
                {
                    uitext.drawCall.dynamicMaterial.DisableKeyword(BW_ON);
                }
            }
        }
    }

}
