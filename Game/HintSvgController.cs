/*
 * Recolours and fades the RageSplines under this object. On first use Init stores each spline's
 * six outline, fill and emboss colours in a RageObj, both as working colours and as originals.
 * SetAlpha and SetColor edit the working colours, and Sync pushes them back to the splines and
 * refreshes their meshes. Both public methods call Init first, so the arrays exist before Sync
 * writes upward.
 */
using UnityEngine;

public class HintSvgController : MonoBehaviour {

    RageSpline[] allRageSplines;
    RageObj[] allObjects;
    bool hasBeenInit = false;
    /// <summary>
    /// Last colour applied by SetColor; starts as transparent white, so the first call with any
    /// other colour goes through.
    /// </summary>
    Color oldColor;
    public Common.UnitType unitType;
    void Init()
    {
        if (hasBeenInit)
            return;
        allRageSplines = GetComponentsInChildren<RageSpline>(true);
        allObjects = new RageObj[allRageSplines.Length];
        
        
        for (int i = 0; i < allObjects.Length; i++)
            allObjects[i] = new RageObj();
        Sync(false);
        oldColor = Color.white;
        oldColor.a = 0;
        hasBeenInit = true;
    }
    
    /// <summary>
    /// With up true the working colours are copied onto the splines; with false the splines are
    /// read into both working and original arrays. Either way each mesh is refreshed.
    /// </summary>
    void Sync(bool up = true)
    {
        for (int i = 0; i < allRageSplines.Length; i++)
        {
            RageSpline rs = allRageSplines[i];
            RageObj ro = allObjects[i];
            if (up)
            {
                rs.outlineColor1 = ro.colors[0];
                rs.outlineColor2 = ro.colors[1];
                rs.fillColor1 = ro.colors[2];
                rs.fillColor2 = ro.colors[3];
                rs.embossColor1 = ro.colors[4];
                rs.embossColor2 = ro.colors[5];
            }
            else
            {
                ro.colors[0] = ro.colorsOrigin[0] = rs.outlineColor1;
                ro.colors[1] = ro.colorsOrigin[1] = rs.outlineColor2;
                ro.colors[2] = ro.colorsOrigin[2] = rs.fillColor1;
                ro.colors[3] = ro.colorsOrigin[3] = rs.fillColor2;
                ro.colors[4] = ro.colorsOrigin[4] = rs.embossColor1;
                ro.colors[5] = ro.colorsOrigin[5] = rs.embossColor2;
            }
            rs.RefreshMesh(false, false, false);
        }
    }
    
    void ResetAlpha()
    {
        // Restores each colour's original alpha while keeping its current rgb.
        foreach(RageObj ro in allObjects)
        {
            for(int i = 0; i < ro.colors.Length; i++)
            {
                ro.colors[i].a = ro.colorsOrigin[i].a;
            }
        }
    }
    
    public void SetAlpha(float alpha)
    {
        Init();
        foreach(RageObj ro in allObjects)
        {
            for(int i =0; i < ro.colors.Length; i++)
            {
                Color c = ro.colorsOrigin[i];
                // Scales the original alpha, not the current one, so repeated calls don't
                // compound; e.g. an original alpha of 0.8 with alpha 0.5 gives 0.4.
                c.a = c.a * alpha;
                ro.colors[i] = c;
            }
        }
        Sync();
    }
    

    public void SetColor(Color newColor)
    {
        Init();
        if(oldColor != newColor)
        {
            oldColor = newColor;
            foreach(RageObj ro in allObjects)
            {
                for(int i = 0; i < ro.colors.Length; i++)
                {
                    // Each slot takes the new colour, and ResetAlpha then restores the original
                    // alpha, so SetColor replaces rgb and drops any fade set by SetAlpha.
                    ro.colors[i] = newColor;
                }
            }
            ResetAlpha();
            Sync();
        }
    }
    
    class RageObj
    {
       /// <summary>
       /// Six slots in Sync's order: outline 1 and 2, fill 1 and 2, emboss 1 and 2.
       /// </summary>
       public Color[] colors = new Color[6];
       public Color[] colorsOrigin = new Color[6];
    }
}
