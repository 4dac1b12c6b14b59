/*
 * Every frame, sets this object's UILabel text to localizeBase localized with param.
 */
using InGame.Utils;
using UnityEngine;

public class FormatLabel : MonoBehaviour 
{
	public string localizeBase;
	public string param;

	public void Update()
	{
		var label = GetComponent<UILabel>();
		if(label)
		{
			label.text = LocUtils.Localize(localizeBase, param);
		}
	}
}
