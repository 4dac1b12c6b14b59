/*
 * Base behaviour for slider bars with an optional trailing "lost" slider, divider ticks and shared
 * depth ordering. AdjustCurrentValue sets the main slider and, when useLostBar is on, records each
 * value in a fixed-size queue measured in physics steps, so the lost slider can show an earlier
 * value. AdjustDivisionBars places one tick per divisionAmount units of the stat. Enabled bars
 * join a static list that NormalizeDepths sorts by height at most once per frame to assign widget
 * depths, so bars lower on screen draw above higher ones.
 */
using Lanes;
using System.Collections.Generic;
using InGame.Utils;
using UnityEngine;

public class GenericBar : MonoBehaviour {
    public GameObject divisionPrefab;
    public GameObject divisionBigPrefab;
    protected UISlider slider;

    public UISlider sliderLost;
    [Comment("If none, it's set to child \"Backdrop\"")]
    public UISprite backdrop;
    protected bool useLostBar = false;
    /// <summary>
    /// Created lazily by ValueMemory; holds one entry per fixed step.
    /// </summary>
    FixedSizeQueue<float> valueMemory;
    /// <summary>
    /// Shared by all bars, so depth normalisation runs once per frame however many bars call it.
    /// </summary>
    static int lastFrame = 0;
    /// <summary>
    /// When true, the main and lost sliders swap depth bands in NormalizeDepths.
    /// </summary>
    protected bool inverted = false;
    [Tooltip("0 = do not use")]
    public int bigDivisionEvery = 4;
    public int divisionAmount = 250;
    public bool depthSort = true;
    List<GameObject> divisions = new List<GameObject>();

    public float memoryTimeSize = 1f;
    public float memoryTime = 1f;
    protected static BetterList<GenericBar> list = new BetterList<GenericBar>();
    protected bool awoken { get; private set; }
    protected void Awake() {
        // A missing big prefab falls back to the normal one; the templates are hidden, and clones
        // are activated when they are positioned.
        if(divisionBigPrefab == null) {
            divisionBigPrefab = divisionPrefab;
        }
        if(divisionPrefab) {
            divisionPrefab.SetActive(false);
        }
        if(divisionBigPrefab) {
            divisionBigPrefab.SetActive(false);
        }
        if(!backdrop) {
            var tmpTrans = transform.Find("Backdrop");
            if(tmpTrans) {
                backdrop = tmpTrans.GetComponent<UISprite>();
            }
        }
        if(!slider) {
            slider = GetComponent<UISlider>();
        }
        if(!slider) {
            Debug.LogError(name + ".GenericBar: No UISlider found!");
        }
        awoken = true;
    }
    public void ResetMemory() {
        if(valueMemory != null) {
            valueMemory.Clear();
        }
    }
    public FixedSizeQueue<float> ValueMemory {
        get {
            if(valueMemory == null && memoryTimeSize > 0f) {
                // Capacity is memoryTimeSize in fixed steps; e.g. 1 second at a 0.02 fixed step
                // gives 50 entries. A non-positive size leaves it null, which turns off the
                // lost-bar update in AdjustCurrentValue.
                valueMemory = new FixedSizeQueue<float>((uint)(memoryTimeSize / Time.fixedDeltaTime));
            }
            return valueMemory;
        }
    }

    internal float GetMemoryValue(float pastTime) {
        // Converts a past time into a step index; e.g. 0.1 seconds at a 0.02 step gives index 5.
        return ValueMemory[(uint)(pastTime / Time.fixedDeltaTime)];
    }

    /// <summary>
    /// Hook for subclasses, called after each adjustment with the new value and the remembered
    /// value put on the lost slider, or null when none was read.
    /// </summary>
    protected virtual void OnValueAdjusted(float value, float? pastValue) {

    }

    public void AdjustCurrentValue(float value) {
        float? pastValue = null;
        if(slider)
            slider.value = value;
        if(useLostBar && sliderLost) {
            if(ValueMemory != null) {
                // The lost slider reads index Size - areaSize once at least areaSize entries
                // exist; e.g. 50 entries with memoryTime 0.5 at a 0.02 step read index 25.
                uint areaSize = (uint)(memoryTime / Time.fixedDeltaTime);
                if(ValueMemory.Size >= areaSize && areaSize > 0) {
                    pastValue = ValueMemory[ValueMemory.Size - areaSize];
                    sliderLost.value = pastValue.Value;
                }
                // Pops an entry when the queue is full before adding, so it stays at capacity.
                if(ValueMemory.IsFull) {
                    ValueMemory.Pop();
                }
                ValueMemory.EmplaceBack(value);
            }
        }
        OnValueAdjusted(value, pastValue);
    }

	public void AdjustDivisionBars(float stat) {
		if(divisionAmount == 0 || !divisionPrefab) {
			return;
		}

		int totalBars = (int)((stat - 0.01f)/ divisionAmount); //keeps same count as v0.7.2, since we want 249 as a special divider case, not a 251
		// Each divider is one step of the stat apart. A stat of zero divides by zero, but the
		// positioning loop then runs no times.
		float frac = divisionAmount / stat;
		// Ticks are rebuilt only when the count changes. For example, stat 1000 with
		// divisionAmount 250 gives 3 ticks at 25, 50 and 75 percent of the width, while stat 250
		// gives none. Every bigDivisionEvery-th tick uses the big prefab; with 4 that is index 3,
		// 7 and so on.
		if(slider && slider.backgroundWidget && totalBars != divisions.Count) {
			UIWidget background = slider.backgroundWidget;
			int W = background.width;
			// start is the background's left edge when its pivot is centred.
			float start = background.transform.localPosition.x - 0.5f*W;
			float size = (float)W;

			for(int i = divisions.Count; i < totalBars; i++) {
				GameObject go = NGUITools.AddChild(gameObject, (bigDivisionEvery > 0 && (i+1)%bigDivisionEvery == 0) ? divisionBigPrefab : divisionPrefab);
				if(go) {
					divisions.Add(go);
					go.name = "division_" + i;
				}
			}

			int j = 0;
			for(; j < totalBars; j++) {
				GameObject go = divisions[j];
				go.transform.localPosition = new Vector3(start + size * frac * (j+1), 0f, 0f);
				go.SetActive(true);
			}
			// Leftover ticks from a larger earlier count are hidden rather than destroyed.
			for(; j < divisions.Count; j++) {
				divisions[j].SetActive(false);
			}
		}
	}

    public void RemoveFromList() {
        list.Remove(this);
    }

    void OnDisable() {
        RemoveFromList();
    }

    void OnEnable() {
        list.Add(this);
    }
    protected static void NormalizeDepths() {
        if(Time.frameCount != lastFrame) {
            lastFrame = Time.frameCount;
            int count = list.size;

            if(count > 0) {
                // Sorted highest y first, so bars lower on screen get larger indices and higher
                // depths. Walking backwards lets destroyed entries be removed without skipping
                // any.
                list.Sort(FullCompareFunc);

                for(int i = count - 1; i >= 0; --i) {
                    if(!list[i]) {
                        list.RemoveAt(i);
                    }
                    else if(list[i].depthSort) {
                        GenericBar bar = list[i];
                        UISlider slider = (!bar.inverted) ? bar.slider : bar.sliderLost;
                        UISlider sliderLost = (!bar.inverted) ? bar.sliderLost : bar.slider;
                        if(list[i].backdrop) {
                            // Depths step by 2 per index: index 1 gives backdrop 2, lost slider 10
                            // and 11, main slider 12 and 13, ticks 14.
                            list[i].backdrop.depth = 0 + i * 2;
                        }
                        if(slider != null) {
                            slider.backgroundWidget.depth = 10 + i * 2;
                            slider.foregroundWidget.depth = 11 + i * 2;
                        }
                        if(sliderLost != null) {
                            sliderLost.backgroundWidget.depth = 8 + i * 2;
                            sliderLost.foregroundWidget.depth = 9 + i * 2;
                        }
                        foreach(GameObject division in list[i].divisions) {
                            division.GetComponent<UIWidget>().depth = 12 + i * 2;
                        }
                    }
                }
            }
        }
    }
	public static int FullCompareFunc (GenericBar left, GenericBar right) {
		// Null entries sort to the end.
		if(left == null) {
            return 1;
        }
        if(right == null) {
            return -1;
        }
        if(left.transform.localPosition.y > right.transform.localPosition.y) {
            return -1;
        }
        if(left.transform.localPosition.y < right.transform.localPosition.y) {
            return 1;
        }
        return 0;
	}
}
