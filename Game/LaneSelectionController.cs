/*
 * Fades the lane-choice hints and their highlights in and out for two lanes.
 * LaneSelectionController creates one LaneAlphaController per lane once content and the player
 * profile are loaded, then steers them: Show, Hide and SelectLane give each controller an alpha
 * curve and switch highlights, and lane mouse-over messages highlight a single lane. Each
 * LaneAlphaController advances its curve every frame to fade its spline, and fades its highlight
 * renderers over the fade-in and fade-out times. The shown flag keeps Show, Hide and SelectLane
 * from repeating.
 */
using System.Collections.Generic;
using CoreGame;
using Lanes;
using UnityEngine;

/// <summary>
/// Per-lane fader for one lane's spline hint and its optional highlight particle system.
/// </summary>
class LaneAlphaController
{
    private HintSvgController spline;
    private ParticleSystem highlight;

    /// <summary>
    /// highlightPlaying as of the last Update, used to spot a switch between fading in and fading
    /// out.
    /// </summary>
    private bool prevhighlightPlaying;
    private bool highlightPlaying;

    private AnimationCurve curve;
    /// <summary>
    /// Seconds since the current curve was set; the curve is evaluated at this time.
    /// </summary>
    private float elapsed;

    private bool locked;
    private bool splinesActive = true;
    private float lastAlpha = 1;
    private LaneSelectionController.HighlightBehavior highlightBehavior;
    private float maxAlpha;
    private float highlightFadeIn;
    private float highlightFadeOut;
    /// <summary>
    /// Position within the current highlight fade, from 0 to the active fade time; the highlight
    /// alpha is this divided by that time.
    /// </summary>
    private float highlightTime;
    private bool featureActive = true;
    private Renderer[] highlightRenderers = new Renderer[0];

    /// <summary>
    /// Reads Content.Globals and PlayerProfile, so it needs both loaded before it is called.
    /// </summary>
    public LaneAlphaController(GameObject obj, float maxAlpha, ParticleSystem highlight, LaneSelectionController.HighlightBehavior highlightBehavior,
                               float highlightFadeIn, float highlightFadeOut)
    {
        // Outside tutorials, splines are dropped for experienced players: with
        // LANE_HIDE_COLORS_N_BATTLES at 10 and 12 battles played, every RageSpline under the lane
        // is deactivated, no HintSvgController is added, and later spline calls are skipped.
        if (!global::Common.EGameModeUtils.IsTutorial(GameManager.NextGameMode) && Content.Globals.ContainsKey("LANE_HIDE_COLORS_N_BATTLES") )
        {
            var minimumValueBattles = Content.Globals.GetInt("LANE_HIDE_COLORS_N_BATTLES");
            if (minimumValueBattles > 0 && PlayerProfile.Instance.data.numBattles >= minimumValueBattles)
            {
                splinesActive = false;
            }
        }
        
        if (splinesActive)
        {
            spline = NGUITools.AddMissingComponent<HintSvgController>(obj);
        }
        else
        {
            var splines = obj.GetComponentsInChildren<RageSpline>(true);
            foreach (var rageSpline in splines)
            {
                rageSpline.gameObject.SetActive(false);
            }

        }
        
        this.maxAlpha = maxAlpha;
        this.highlight = highlight;
        if(highlight)
            highlightRenderers = highlight.GetComponentsInChildren<Renderer>();
        this.highlightBehavior = highlightBehavior;
        this.highlightFadeIn = highlightFadeIn;
        this.highlightFadeOut = highlightFadeOut;
        featureActive = true;

        // highlightPlaying and featureActive are forced true so HideHighlight really deactivates
        // or stops the highlight whatever the global says; SetAlpha(0) then differs from the
        // starting lastAlpha of 1, so the spline starts hidden and disabled.
        highlightPlaying = true;
        if (highlight)
        {
            HideHighlight();
        }
        SetAlpha(0);
        highlightPlaying = false;
        // The highlight feature is read only now; unless LANE_SELECT_HIGHLIGHT is "1", later Show
        // and Hide of highlights do nothing.
        featureActive = Content.Globals.GetString("LANE_SELECT_HIGHLIGHT", string.Empty) == "1";
    }


    /// <summary>
    /// Resets elapsed, so a newly set curve plays from its start.
    /// </summary>
    public void SetCurve(AnimationCurve curve)
    {
        this.curve = curve;
        elapsed = 0;
    }

    public AnimationCurve GetCurve()
    {
        return curve;
    }

    /// <summary>
    /// An empty name unlocks the lane; otherwise only the lane whose GameObject has that name stays
    /// active and clickable.
    /// </summary>
    public void SetLocked(string name)
    {
        if (splinesActive)
        {
            if (spline.gameObject.name == name || name == string.Empty)
                locked = false;
            else
                locked = true;


            var box = spline.GetComponent<BoxCollider>(); 
            if (box)
            {
                box.enabled = !locked;
            }

            spline.gameObject.SetActive(!locked);

        }
    }

    public void Update()
    {
        if (curve != null && splinesActive)
        {
            elapsed += RealTime.deltaTime;

            // The curve gives the target alpha scaled by maxAlpha; SpringLerp with strength 9
            // eases from the last alpha toward it, so a curve switch does not jump.
            var alpha = curve.Evaluate(elapsed) * maxAlpha;
            var resultingAlpha = NGUIMath.SpringLerp(lastAlpha, alpha, 9, RealTime.deltaTime);
            SetAlpha(resultingAlpha);
        }

        foreach (var highlightRenderer in highlightRenderers)
        {
            // On a switch, highlightTime is rescaled so alpha carries on from the same level: with
            // fade-in 0.25 and fade-out 0.125, switching on at 0.0625 into a fade-out (alpha 0.5)
            // sets 0.125, again alpha 0.5.
            if (highlightPlaying && !prevhighlightPlaying)
            {
                highlightTime = Mathf.Lerp(0, highlightFadeIn, Mathf.InverseLerp(0, highlightFadeOut, highlightTime));
            }
            else if (!highlightPlaying && prevhighlightPlaying)
            {
                highlightTime = Mathf.Lerp(0, highlightFadeOut, Mathf.InverseLerp(0, highlightFadeIn, highlightTime));
            }

            var fadeTime = !highlightPlaying ? highlightFadeOut : highlightFadeIn;
            // Time runs forward while playing and backward otherwise, clamped to 0 through the
            // active fade time.
            highlightTime = Mathf.Clamp(highlightTime + RealTime.deltaTime * (!highlightPlaying ? -1 : 1), 0, fadeTime);
            Color c = highlightRenderer.material.color;
            var resultingAlpha = highlightTime / fadeTime;
            c.a = resultingAlpha;
            highlightRenderer.material.color = c;

            prevhighlightPlaying = highlightPlaying;

            // With NONE, Show and HideHighlight leave the object alone; here it is kept active
            // only while its alpha is above 0.
            if (highlightBehavior == LaneSelectionController.HighlightBehavior.NONE)
            {
                highlight.gameObject.SetActive(resultingAlpha > 0);
            }
        }
    }

    /// <summary>
    /// Pushes alpha only when it changed, and disables the spline component at alpha 0 or below.
    /// </summary>
    private void SetAlpha(float alpha)
    {
        if (splinesActive)
        {
            if (alpha != lastAlpha)
            {
                spline.SetAlpha(alpha);
                lastAlpha = alpha;
                spline.enabled = alpha > 0;
            }
        }
    }

    /// <summary>
    /// Acts on the highlight only on a switch away from playing: ACTIVATE deactivates the object,
    /// PLAY_PARTICLE stops it, and NONE leaves fading to Update.
    /// </summary>
    internal void HideHighlight()
    {
        if (featureActive)
        {
            if (highlight && highlightPlaying)
            {
                switch (highlightBehavior)
                {
                    case LaneSelectionController.HighlightBehavior.ACTIVATE:
                        highlight.gameObject.SetActive(false);
                        break;
                    case LaneSelectionController.HighlightBehavior.PLAY_PARTICLE:
                        highlight.Stop();
                        break;
                }
            }
            highlightPlaying = false;
        }
    }

    /// <summary>
    /// Mirror of HideHighlight: acts only on a switch into playing.
    /// </summary>
    internal void ShowHighlight()
    {
        if (featureActive)
        {
            if (highlight && !highlightPlaying)
            {
                switch (highlightBehavior)
                {
                    case LaneSelectionController.HighlightBehavior.ACTIVATE:
                        highlight.gameObject.SetActive(true);
                        break;
                    case LaneSelectionController.HighlightBehavior.PLAY_PARTICLE:
                        highlight.Play();
                        break;
                }
            }
            highlightPlaying = true;
        }
    }
}

public class LaneSelectionController : MonoBehaviour
{
    public enum HighlightBehavior { NONE, ACTIVATE, PLAY_PARTICLE }
    
    [Range(0, 1)]
    public float maxAlpha = 0.9f;
    public GameObject SelectLaneFx;

    public GameObject lane0;
    public GameObject lane1;
    public ParticleSystem lane0Highlight;
    public ParticleSystem lane1Highlight;

    public AnimationCurve show;
    public AnimationCurve hide;
    public AnimationCurve select;
    public HighlightBehavior highlightBehavior;
    public float highlightFadeIn = 0.25f;
    public float highlightFadeOut = 0.125f;
    
    private List<LaneAlphaController> controllers = new List<LaneAlphaController>();
    private bool shown;
    private bool started;

    public bool Shown
    {
        get
        {
            return shown;
        }
    }

    /// <summary>
    /// The listener is added first and started records that, so OnDestroy removes it only when it
    /// was added. Controllers are built after content is downloaded and the profile has data; until
    /// then the list is empty and calls touch no lane, though Show still sets shown.
    /// </summary>
    System.Collections.IEnumerator Start()
    {
        started = true;
        Messenger<int>.AddListener(MessengerEventsEnum.LANE_DRAG_MOUSEOVER, HighlightLane);
        while (!Content.Downloaded || (!PlayerProfile.Instance || PlayerProfile.Instance.data == null))
        {
            yield return null;
        }

        controllers.Add(new LaneAlphaController(lane0, maxAlpha, lane0Highlight, highlightBehavior, highlightFadeIn, highlightFadeOut));
        controllers.Add(new LaneAlphaController(lane1, maxAlpha, lane1Highlight, highlightBehavior, highlightFadeIn, highlightFadeOut));
    }

    void OnDestroy()
    {
        if (started)
        {
            Messenger<int>.RemoveListener(MessengerEventsEnum.LANE_DRAG_MOUSEOVER, HighlightLane);
        }
    }

    void Update()
    {
        controllers.ForEach(o => o.Update());
    }

    /// <summary>
    /// With showHighlights false the hints fade in without highlights.
    /// </summary>
    public void Show(bool showHighlights)
    {
        if (!shown)
        {
            foreach(var controller in controllers)
            {
                controller.SetCurve(show);
                if (showHighlights)
                {
                    controller.ShowHighlight();
                }
            }

            shown = true;
        }
    }

    public void Hide()
    {
        if (shown)
        {
            shown = false;
            foreach(var controller in controllers)
            {
                // A lane already on its select curve keeps it instead of fading out with hide.
                if (controller.GetCurve() != select) controller.SetCurve(hide);
                controller.HideHighlight();
            }
        }
    }

    /// <summary>
    /// An index other than 0 or 1, such as -1, hides every highlight.
    /// </summary>
    public void HighlightLane(int lane)
    {
        for (int i = 0; i < controllers.Count; i++)
        {
            if (i == lane)
            {
                controllers[i].ShowHighlight();
            }
            else
            {
                controllers[i].HideHighlight();
            }
        }
    }

    /// <summary>
    /// Afterwards shown is false, so a following Hide does nothing and the select and hide curves
    /// play out.
    /// </summary>
    public void SelectLane(int lane, bool particle = true)
    {
        if (shown)
        {
            for (int i = 0; i < controllers.Count; i++)
            {
                if (i == lane)
                {
                    controllers[i].SetCurve(select);
                }
                else
                {
                    controllers[i].SetCurve(hide);
                }
                controllers[i].HideHighlight();
            }

            if(particle)
                DeployParticle(lane);

            shown = false;
        }
    }

    /// <summary>
    /// SelectLaneFx must carry a MoveAlongLane. Red uses the lane as given and starts at
    /// -laneLength/2; Blue is mirrored: with laneLength 100 and lane 0 the effect uses lane 1,
    /// starts at 50 and has its speed negated.
    /// </summary>
    private void DeployParticle(int lane)
    {
        var gm = GameManager.Instance;
        var team = gm.GetPlayerTeam();
        var globals = gm.Globals;

        var obj = GameObject.Instantiate(SelectLaneFx) as GameObject;
        var movement = obj.GetComponent<MoveAlongLane>();

        movement.lane = team == Common.PlayerTeam.Red ? lane : 1 - lane;
        movement.position = team == Common.PlayerTeam.Red ? -globals.laneLength / 2 : globals.laneLength / 2;
        if (team == Common.PlayerTeam.Blue)
        {
            movement.speed = -movement.speed;
        }
    }

    /// <summary>
    /// The default empty name unlocks every lane.
    /// </summary>
    public void LockLane(string laneName = "")
    {
        controllers.ForEach(o => o.SetLocked(laneName));
    }
}
