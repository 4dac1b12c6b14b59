/*
 * Shows a stat's upgrade marker, which stays on while an upgrade is ready and otherwise appears
 * only while pressed, provided an upgrade exists.
 */
using UnityEngine;

public class StatController : MonoBehaviour
{
    public GameObject upgrade;
    public GameObject arrows_upgrade;

    private ShowStats.type _type;
    public ShowStats.type type
    {
        get { return _type; }
        set { _type = value; }
    }

    private bool _hasUpgrade;
    public bool hasUpgrade
    {
        get { return _hasUpgrade; }
        set { _hasUpgrade = value; }
    }

    private bool _UpgradeIsReady;
    public bool upgradeIsReady
    {
        get { return _UpgradeIsReady; }
        // This reads hasUpgrade, so hasUpgrade must be set first for the marker to match.
        set
        {
            _UpgradeIsReady = value;
            upgrade.SetActive(value && hasUpgrade);
        }
    }

    /// <summary>
    /// NGUI press message, ignored when no upgrade exists or when upgradeIsReady already holds the
    /// marker on.
    /// </summary>
    private void OnPress(bool isPressed)
    {
        if (!hasUpgrade) return;

        if (upgradeIsReady) return;

        upgrade.SetActive(isPressed);
    }

	public void showArrowsUpgrade(bool show)
	{
        arrows_upgrade.SetActive(show);
        if (show){
            PlayTweens.ResetAndPlay(arrows_upgrade, 5);
        }
	}

}
