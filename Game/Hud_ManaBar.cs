/*
 * Draws one segment of a segmented mana bar. Each frame it eases a local mana value toward the
 * game's mana, then shows this segment as full, partial or empty by comparing manaID with the
 * whole part of that value. The width then sets the colour, the full and locked animator flags,
 * and an x scale for very small widths.
 */
using UnityEngine;
using Common;
using Messages;

public class Hud_ManaBar : MonoBehaviour
{

    #region Fields

    public UISprite manaBar;
    public UISprite manaBorder;
    public int manaID;
    public bool isEnemy;

    private Animator animator;
    private int paramIsLocked;
    private int paramIsFull;

    private int maxWidth;
    private float manaEnergy;
    private int currentTier = 0;

    #endregion



    #region Unity Functions

    private void Awake()
    {
        animator = GetComponent<Animator>();
        paramIsLocked = Animator.StringToHash("isLocked");
        paramIsFull = Animator.StringToHash("isFull");

        // A preset non-zero width is kept; otherwise the sprite's width at Awake becomes the full
        // width.
        if (maxWidth == 0)
        {
            maxWidth = manaBar.width;
        }

        manaEnergy = 0;
    }

    private void Update()
    {
        // Bar update
        var simulation = GameManager.Instance.GetSimulation();
	    var boundsMulti = Vector3.one;
	    
        // Find filled amount
		var tmpWidth = maxWidth;
		if (simulation != null)
		{

			UpdateTick();

			var intPart = (int)manaEnergy;
            var tier = currentTier;
            
			// Example: mana 2.4 fills segments 0 and 1, draws segment 2 at 40 percent of maxWidth,
			// and empties segment 3 and above.
			if (manaID < intPart)
			{
				tmpWidth = maxWidth;
			}
			else if (manaID == intPart)
			{
				var part = (manaEnergy - (int)manaEnergy);
				if (part >= 1.0f)
				{
					tmpWidth = maxWidth;
				}
				else
				{
					var size = Mathf.Lerp(0, maxWidth, part);
					tmpWidth = (int)size;
				}
			}
			else
			{
				tmpWidth = 0;
			}

			// Color update
			var newColor = tmpWidth < maxWidth ? ViewEffectsData.ColorData.ManaChargingColor.Evaluate((float)tmpWidth / maxWidth) : ViewEffectsData.ColorData.ManaFullColor;
			manaBar.color = newColor;

            animator.SetBool(paramIsFull, tmpWidth >= maxWidth);
            // Segments more than one above the tier show as locked; for example, tier 1 locks
            // manaID 3 and above.
            animator.SetBool(paramIsLocked, manaID > tier + 1);
        }
		else
		{
			tmpWidth = 0;
		    ViewEffectsData.ColorData.ManaChargingColor.Evaluate(0);
		}

		if (tmpWidth < manaBar.minWidth)
		{
			// Widths under minWidth are shown through x scale; for example, half of minWidth gives
			// a scale of 0.5.
			boundsMulti.x = Mathf.Lerp(0f, 1f, tmpWidth / (float)manaBar.minWidth);
		}

		manaBar.transform.localScale = boundsMulti;
		manaBar.width = tmpWidth;
		
		if (manaBorder)
		{
			manaBorder.width = tmpWidth;
		}
    }

	private void UpdateTick()
	{
		var newMana = !isEnemy ? GameManager.Instance.GetPlayerMana() : GameManager.Instance.GetEnemyMana();
	    
		// Fires the tutorial event when the local value goes from below one to at least one.
		if (manaEnergy < 1f && newMana >= 1f)
		{
		    Parameters parameters = new Parameters();
            Messenger<Parameters>.Broadcast(MessengerEventsEnum.TUTORIAL_MANA_BAR_PORTION_FILLED, parameters);
		}
		// Rising mana jumps straight to the new value, while falling mana eases down with a spring
		// lerp.
		manaEnergy = manaEnergy < newMana ? newMana : NGUIMath.SpringLerp(manaEnergy, newMana, 3f, Time.deltaTime);
        
	    currentTier = GameManager.Instance.GetPlayerTier();
    }

	#endregion
}
