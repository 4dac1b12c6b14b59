// Stand-in for RageSpline (RageSpline, Freakow): a vector spline that holds its outline, fill and emboss colours; RefreshMesh builds no mesh.
using UnityEngine;

public class RageSpline : MonoBehaviour
{
	public Color outlineColor1 = Color.black;
	public Color outlineColor2 = Color.black;
	public Color fillColor1 = Color.gray;
	public Color fillColor2 = Color.blue;
	public Color embossColor1 = Color.white;
	public Color embossColor2 = Color.black;

	public void RefreshMesh(bool refreshFillTriangulation, bool refreshEdgeTriangulation, bool refreshPhysics)
	{
	}
}
