/*
 * Mirrors axis styling settings onto a ChartAndGraph VerticalAxis and HorizontalAxis taken from
 * Prefab. Each setting is held twice: an editable current copy (CommonAxis, VerticalCurrent,
 * HorizontalCurrent) and a last-applied copy. Every setter writes both copies and, if the axis
 * component exists, the axis itself. Once InitDataChart has set Initialized, FixedUpdate compares
 * the two copies each physics step, reapplies any field that differs, invokes OnRedraw when
 * something changed, and keeps the transform scale uniform. Init should run first so originalScale
 * and the default mark lengths and font sizes are seeded before scale checks begin.
 */
using ChartAndGraph;
using UnityEngine;

public class IVE_AnyChart : MonoBehaviour {
	public ChartAndGraph.ItemLabels itemLabels;
	/// <summary>
	/// Source of both axis components. It is read only in InitDataChart, so it must be non-null by
	/// then.
	/// </summary>
	protected Transform Prefab;

	/// <summary>
	/// VerticalAxis and HorizontalAxis stay null until InitDataChart. Every setter tests them with
	/// Unity's bool conversion, so values set earlier are only stored and are pushed later by
	/// Reset.
	/// </summary>
	protected VerticalAxis VerticalAxis;
	protected HorizontalAxis HorizontalAxis;
	/// <summary>
	/// Only InitDataChart sets Initialized. Until then FixedUpdate does nothing, neither scale
	/// checks nor change detection.
	/// </summary>
	protected bool Initialized = false;

	/// <summary>
	/// Records the current scale as the baseline for ScaleValidate. Defaults are written to the
	/// current and last copies together, so Changes finds no difference for these fields.
	/// </summary>
	public void Init () {
		originalScale = this.transform.localScale;

		VerticalCurrent.MarkLength = verticalLast.MarkLength = -0.2f;
		HorizontalCurrent.MarkLength = horizontalLast.MarkLength = 0;
		VerticalCurrent.FontSize = verticalLast.FontSize = 22;
		HorizontalCurrent.FontSize = horizontalLast.FontSize = 24;
	}
	/// <summary>
	/// vUPD switches the vertical axis to manual division spacing; for example, vUPD = 10 places a
	/// main division every 10 units. Reset runs before Initialized is set, so the fresh components
	/// receive every stored setting before FixedUpdate starts diffing.
	/// </summary>
	public void InitDataChart (float vUPD) {
		HorizontalAxis = Prefab.GetComponent<HorizontalAxis>();
		VerticalAxis = Prefab.GetComponent<VerticalAxis>();

		if (VerticalAxis) {
			VerticalAxis.MainDivisions.Messure = ChartDivisionInfo.DivisionMessure.Manual;
			VerticalAxis.MainDivisions.UnitsPerDivision = vUPD;
		}
		Reset ();
		Initialized = true;
	}

	#region Calls
	/// <summary>
	/// Colors go onto the Text and Shadow components of the division text prefab, which must carry
	/// both. The common settings are updated even when no axis exists yet.
	/// </summary>
	public void SetAxisLabelsColors (Color textColor, Color shadowColor) {
		CommonAxis.TextColor = commonLast.TextColor = textColor;
		CommonAxis.ShadowColor = commonLast.ShadowColor = shadowColor;

		if (VerticalAxis) {
			VerticalAxis.MainDivisions.TextPrefab.GetComponent<UnityEngine.UI.Text>().color = textColor;
			VerticalAxis.MainDivisions.TextPrefab.GetComponent<UnityEngine.UI.Shadow>().effectColor = shadowColor;
		}
		if (HorizontalAxis) {
			HorizontalAxis.MainDivisions.TextPrefab.GetComponent<UnityEngine.UI.Text>().color = textColor;
			HorizontalAxis.MainDivisions.TextPrefab.GetComponent<UnityEngine.UI.Shadow>().effectColor = shadowColor;
		}
		// Only reassigns font sizes. See Redraw.
		this.Redraw();
	}
	/// <summary>
	/// Tints each axis's division material.
	/// </summary>
	public void SetAxisLineColor (Color color) {
		CommonAxis.LineColor = commonLast.LineColor = color;

		if (VerticalAxis) {
			VerticalAxis.MainDivisions.Material.color = color;
		}
		if (HorizontalAxis) {
			HorizontalAxis.MainDivisions.Material.color = color;
		}
		this.Redraw();
	}
	/// <summary>
	/// Unlike the two color setters, this does not call Redraw.
	/// </summary>
	public void AxisMarkThickness (float value) {
		CommonAxis.MarkThickness = commonLast.MarkThickness = value;

		if (VerticalAxis) {
			VerticalAxis.MainDivisions.MarkThickness = value;
		}
		if (HorizontalAxis) {
			HorizontalAxis.MainDivisions.MarkThickness = value;
		}
	}
	
	/// <summary>
	/// Dispatches on typeof(T). Only VerticalAxis and HorizontalAxis are recognised; any other T
	/// changes nothing. FontSize&lt;T&gt; below has the same effect.
	/// </summary>
	public void SetAxisFontSize<T> (int size) {
		if (typeof(T) == typeof(VerticalAxis)) {
			VerticalCurrent.FontSize = verticalLast.FontSize = size;
			if (VerticalAxis) {
				VerticalAxis.MainDivisions.FontSize = size;
			}
		} else if (typeof(T) == typeof(HorizontalAxis)) {
			HorizontalCurrent.FontSize = horizontalLast.FontSize = size;
			if (HorizontalAxis) {
				HorizontalAxis.MainDivisions.FontSize = size;
			}
		}
	}

	/// <summary>
	/// Toggles the axis component's enabled flag. Reset never calls ShowAxis, so Show reaches the
	/// axis only through Changes or a direct call.
	/// </summary>
	public void ShowAxis <T> (bool mode) {
		if (typeof(T) == typeof(VerticalAxis)) {
			VerticalCurrent.Show = verticalLast.Show = mode;
			if (VerticalAxis) {
				VerticalAxis.enabled = mode;
			}
		}
		else if (typeof(T) == typeof(HorizontalAxis)) {
			HorizontalCurrent.Show = horizontalLast.Show = mode;
			if (HorizontalAxis) {
				HorizontalAxis.enabled = mode;
			}
		}
	}
	public void AxisWithEdges <T> (bool mode) {
		if (typeof(T) == typeof(VerticalAxis)) {
			VerticalCurrent.WithEdges = verticalLast.WithEdges = mode;
			if (VerticalAxis) {
				VerticalAxis.WithEdges = mode;
			}
		} else if (typeof(T) == typeof(HorizontalAxis)) {
			HorizontalCurrent.WithEdges = horizontalLast.WithEdges = mode;
			if (HorizontalAxis) {
				HorizontalAxis.WithEdges = mode;
			}
		}
	} 
	/// <summary>
	/// Wraps the value in an AutoFloat with a false first argument before assigning it. Init seeds
	/// -0.2 for the vertical axis and 0 for the horizontal.
	/// </summary>
	public void AxisMarkLength <T> (float value) {
		if (typeof(T) == typeof(VerticalAxis)) {
			VerticalCurrent.MarkLength = verticalLast.MarkLength = value;
			if (VerticalAxis) {
				VerticalAxis.MainDivisions.MarkLength = new AutoFloat (false, value);
			}
		} else if (typeof(T) == typeof(HorizontalAxis)) {
			HorizontalCurrent.MarkLength = horizontalLast.MarkLength = value;
			if (HorizontalAxis) {
				HorizontalAxis.MainDivisions.MarkLength = new AutoFloat (false, value);
			}
		}
	}

	public void AxisTextPrefix<T> (string value) {
		if (typeof(T) == typeof(VerticalAxis)) {
			VerticalCurrent.TextPrefix = verticalLast.TextPrefix = value;
			if (VerticalAxis) {
				VerticalAxis.MainDivisions.TextPrefix = value;
			}
		} else if (typeof(T) == typeof(HorizontalAxis)) {
			HorizontalCurrent.TextPrefix = horizontalLast.TextPrefix = value;
			if (HorizontalAxis) {
				HorizontalAxis.MainDivisions.TextPrefix = value;
			}
		}
	}
	public void AxisTextSuffix <T> (string value) {
		if (typeof(T) == typeof(VerticalAxis)) {
			VerticalCurrent.TextSuffix = verticalLast.TextSuffix = value;
			if (VerticalAxis) {
				VerticalAxis.MainDivisions.TextSuffix = value;
			}
		} else if (typeof(T) == typeof(HorizontalAxis)) {
			HorizontalCurrent.TextSuffix = horizontalLast.TextSuffix = value;
			if (HorizontalAxis) {
				HorizontalAxis.MainDivisions.TextSuffix = value;
			}
		}
	}
	public void AxisFractionDigits <T> (int value) {
		if (typeof(T) == typeof(VerticalAxis)) {
			VerticalCurrent.FractionDigits = verticalLast.FractionDigits = value;
			if (VerticalAxis) {
				VerticalAxis.MainDivisions.FractionDigits = value;
			}
		} else if (typeof(T) == typeof(HorizontalAxis)) {
			HorizontalCurrent.FractionDigits = horizontalLast.FractionDigits = value;
			if (HorizontalAxis) {
				HorizontalAxis.MainDivisions.FractionDigits = value;
			}
		}
	}
	
	public void FontSize <T> (int value) {
		if (typeof(T) == typeof(VerticalAxis)) {
			VerticalCurrent.FontSize = verticalLast.FontSize = value;
			if (VerticalAxis) {
				VerticalAxis.MainDivisions.FontSize = value;
			}
		} else if (typeof(T) == typeof(HorizontalAxis)) {
			HorizontalCurrent.FontSize = horizontalLast.FontSize = value;
			if (HorizontalAxis) {
				HorizontalAxis.MainDivisions.FontSize = value;
			}
		}
	}
	public void AxisTextDepth <T> (float value) {
		if (typeof(T) == typeof(VerticalAxis)) {
			VerticalCurrent.TextDepth = verticalLast.TextDepth = value;
			if (VerticalAxis) {
				VerticalAxis.MainDivisions.TextDepth = value;
			}
		} else if (typeof(T) == typeof(HorizontalAxis)) {
			HorizontalCurrent.TextDepth = horizontalLast.TextDepth = value;
			if (HorizontalAxis) {
				HorizontalAxis.MainDivisions.TextDepth = value;
			}
		}
	}
	public void AxisTextSeperation <T> (float value) {
		if (typeof(T) == typeof(VerticalAxis)) {
			VerticalCurrent.TextSeperation = verticalLast.TextSeperation = value;
			if (VerticalAxis) {
				VerticalAxis.MainDivisions.TextSeperation = value;
			}
		} else if (typeof(T) == typeof(HorizontalAxis)) {
			HorizontalCurrent.TextSeperation = horizontalLast.TextSeperation = value;
			if (HorizontalAxis) {
				HorizontalAxis.MainDivisions.TextSeperation = value;
			}
		}
	}
	public void AxisAlignment <T> (ChartDivisionAligment value) {
		if (typeof(T) == typeof(VerticalAxis)) {
			VerticalCurrent.Alignment = verticalLast.Alignment = value;
			if (VerticalAxis) {
				VerticalAxis.MainDivisions.Alignment = value;
			}
		} else if (typeof(T) == typeof(HorizontalAxis)) {
			HorizontalCurrent.Alignment = horizontalLast.Alignment = value;
			if (HorizontalAxis) {
				HorizontalAxis.MainDivisions.Alignment = value;
			}
		}
	}
	
	/// <summary>
	/// Re-pushes only the current font sizes, not the other settings, to whichever axes exist.
	/// </summary>
	public void Redraw () {
		if (HorizontalAxis) {
			HorizontalAxis.MainDivisions.FontSize = HorizontalCurrent.FontSize;
		}
		if (VerticalAxis) {
			VerticalAxis.MainDivisions.FontSize = VerticalCurrent.FontSize;
		}
	}
	#endregion

	/// <summary>
	/// Runs on every enable. Before InitDataChart both axes are null, so this call only rewrites
	/// the stored copies.
	/// </summary>
	private void OnEnable () {
		Reset ();
	}

	/// <summary>
	/// Reapplies every stored setting except Show, horizontal then vertical. Each setter copies
	/// current into last, so a Changes call right afterwards finds nothing to do for these fields.
	/// </summary>
	public void Reset () {
		this.SetAxisLabelsColors (CommonAxis.TextColor, CommonAxis.ShadowColor);
		this.SetAxisLineColor (CommonAxis.LineColor);
		this.SetAxisFontSize<HorizontalAxis> (HorizontalCurrent.FontSize);
		this.SetAxisFontSize<VerticalAxis> (VerticalCurrent.FontSize);
		this.AxisWithEdges<HorizontalAxis> (HorizontalCurrent.WithEdges);
		this.AxisWithEdges<VerticalAxis> (VerticalCurrent.WithEdges);
		this.AxisMarkThickness (CommonAxis.MarkThickness);
		this.AxisMarkLength<HorizontalAxis> (HorizontalCurrent.MarkLength);
		this.AxisMarkLength<VerticalAxis> (VerticalCurrent.MarkLength);
		this.AxisTextPrefix<HorizontalAxis> (HorizontalCurrent.TextPrefix);
		this.AxisTextPrefix<VerticalAxis> (VerticalCurrent.TextPrefix);
		this.AxisTextSuffix<HorizontalAxis> (HorizontalCurrent.TextSuffix);
		this.AxisTextSuffix<VerticalAxis> (VerticalCurrent.TextSuffix);
		this.AxisFractionDigits<HorizontalAxis> (HorizontalCurrent.FractionDigits);
		this.AxisFractionDigits<VerticalAxis> (VerticalCurrent.FractionDigits);
		this.AxisTextDepth<HorizontalAxis> (HorizontalCurrent.TextDepth);
		this.AxisTextDepth<VerticalAxis> (VerticalCurrent.TextDepth);
		this.AxisTextSeperation<HorizontalAxis> (HorizontalCurrent.TextSeperation);
		this.AxisTextSeperation<VerticalAxis> (VerticalCurrent.TextSeperation);
		this.AxisAlignment<HorizontalAxis> (HorizontalCurrent.Alignment);
		this.AxisAlignment<VerticalAxis> (VerticalCurrent.Alignment);
	}

	/// <summary>
	/// Compares each current field with its last-applied copy and calls the matching setter for
	/// each difference. Because the setter also updates last, each edit is applied once. Example:
	/// HorizontalCurrent.FontSize goes from 24 to 30; the next call sees 24 != 30, applies 30, sets
	/// last to 30 and returns true, and later calls skip it. Virtual, so derived charts can add
	/// checks.
	/// </summary>
	protected virtual bool Changes () {
		bool result = false;
		if (commonLast.TextColor != CommonAxis.TextColor || 
			commonLast.ShadowColor != CommonAxis.ShadowColor) {
			this.SetAxisLabelsColors (CommonAxis.TextColor, CommonAxis.ShadowColor);
			result = true;
		}
		if (commonLast.LineColor != CommonAxis.LineColor) {
			this.SetAxisLineColor (CommonAxis.LineColor);
			result = true;
		}
		if (horizontalLast.FontSize != HorizontalCurrent.FontSize) {
			this.SetAxisFontSize<HorizontalAxis> (HorizontalCurrent.FontSize);
			result = true;
		}
		if (verticalLast.FontSize != VerticalCurrent.FontSize) {
			this.SetAxisFontSize<VerticalAxis> (VerticalCurrent.FontSize);
			result = true;
		}
		if (horizontalLast.Show != HorizontalCurrent.Show) {
			this.ShowAxis<HorizontalAxis> (HorizontalCurrent.Show);
			result = true;
		}
		if (verticalLast.Show != VerticalCurrent.Show) {
			this.ShowAxis<VerticalAxis> (VerticalCurrent.Show);
			result = true;
		}
		if (horizontalLast.WithEdges != HorizontalCurrent.WithEdges) {
			this.AxisWithEdges<HorizontalAxis> (HorizontalCurrent.WithEdges);
			result = true;
		}
		if (verticalLast.WithEdges != VerticalCurrent.WithEdges) {
			this.AxisWithEdges<VerticalAxis> (VerticalCurrent.WithEdges);
			result = true;
		}
		if (commonLast.MarkThickness != CommonAxis.MarkThickness) {
			this.AxisMarkThickness (CommonAxis.MarkThickness);
			result = true;
		}
		if (horizontalLast.MarkLength != HorizontalCurrent.MarkLength) {
			this.AxisMarkLength<HorizontalAxis> (HorizontalCurrent.MarkLength);
			result = true;
		}
		if (verticalLast.MarkLength != VerticalCurrent.MarkLength) {
			this.AxisMarkLength<VerticalAxis> (VerticalCurrent.MarkLength);
			result = true;
		}
		if (horizontalLast.TextPrefix != HorizontalCurrent.TextPrefix) {
			this.AxisTextPrefix<HorizontalAxis> (HorizontalCurrent.TextPrefix);
			result = true;
		}
		if (verticalLast.TextPrefix != VerticalCurrent.TextPrefix) {
			this.AxisTextPrefix<VerticalAxis> (VerticalCurrent.TextPrefix);
			result = true;
		}
		if (horizontalLast.TextSuffix != HorizontalCurrent.TextSuffix) {
			this.AxisTextSuffix<HorizontalAxis> (HorizontalCurrent.TextSuffix);
			result = true;
		}
		if (verticalLast.TextSuffix != VerticalCurrent.TextSuffix) {
			this.AxisTextSuffix<VerticalAxis> (VerticalCurrent.TextSuffix);
			result = true;
		}
		if (horizontalLast.FractionDigits != HorizontalCurrent.FractionDigits) {
			this.AxisFractionDigits <HorizontalAxis> (HorizontalCurrent.FractionDigits);
			result = true;
		}
		if (verticalLast.FractionDigits != VerticalCurrent.FractionDigits) {
			this.AxisFractionDigits <VerticalAxis> (VerticalCurrent.FractionDigits);
			result = true;
		}
		if (horizontalLast.TextDepth != HorizontalCurrent.TextDepth) {
			this.AxisTextDepth<HorizontalAxis> (HorizontalCurrent.TextDepth);
			result = true;
		}
		if (verticalLast.TextDepth != VerticalCurrent.TextDepth) {
			this.AxisTextDepth<VerticalAxis> (VerticalCurrent.TextDepth);
			result = true;
		}
		if(horizontalLast.TextSeperation != HorizontalCurrent.TextSeperation) {
			this.AxisTextSeperation<HorizontalAxis> (HorizontalCurrent.TextSeperation);
			result = true;
		}
		if (verticalLast.TextSeperation != VerticalCurrent.TextSeperation) {
			this.AxisTextSeperation<VerticalAxis> (VerticalCurrent.TextSeperation);
			result = true;
		}
		if (horizontalLast.Alignment != HorizontalCurrent.Alignment) {
			this.AxisAlignment<HorizontalAxis> (HorizontalCurrent.Alignment);
			result = true;
		}
		if (verticalLast.Alignment != VerticalCurrent.Alignment) {
			this.AxisAlignment<VerticalAxis> (VerticalCurrent.Alignment);
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Keeps the scale uniform by taking whichever axis the user changed. Example: originalScale
	/// (1,1,1) and the user sets y to 2; x still matches, y differs, so the scale becomes (2,2,2).
	/// When several axes change at once, x takes priority over y, and y over z.
	/// </summary>
	private void ScaleValidate () {
		if (this.transform.localScale == originalScale) {
			return;
		}
		// A zero or negative component resets all three axes to a tiny positive value and makes
		// that the new baseline.
		if (this.transform.localScale.x <= 0 || this.transform.localScale.y <= 0 || this.transform.localScale.z <= 0) {
			this.transform.localScale = originalScale = Vector3.one * .00001f; //------- minidistance from zero
			return;
		}
		if (this.transform.localScale.x != originalScale.x) {
			this.transform.localScale = Vector3.one * this.transform.localScale.x;
		} else if (this.transform.localScale.y != originalScale.y) {
			this.transform.localScale = Vector3.one * this.transform.localScale.y;
		} else {
			this.transform.localScale = Vector3.one * this.transform.localScale.z;
		}
		// Stores the new baseline so an unchanged scale returns early on the next step.
		originalScale = this.transform.localScale;
	}

	/// <summary>
	/// Runs at the physics rate, not per frame, so edits to the current settings take effect at the
	/// next fixed step.
	/// </summary>
	protected virtual void FixedUpdate () {
		if (!Initialized) {
			return;
		}
		ScaleValidate();
		if (Changes ()) {
			//emulate OnRedraw
			OnRedraw.Invoke ();
		}
	}
	//-------
	public BelneTec.CommonAxis CommonAxis = new BelneTec.CommonAxis ();
	/// <summary>
	/// Public current settings. Inspector edits or direct writes from other code are picked up by
	/// Changes on the next FixedUpdate.
	/// </summary>
	public BelneTec.Axis VerticalCurrent = new BelneTec.Axis();
	public BelneTec.Axis HorizontalCurrent = new BelneTec.Axis();
	
	/// <summary>
	/// Last-applied copies that Changes diffs against. They are written only through the setters,
	/// Init and Reset.
	/// </summary>
	protected BelneTec.CommonAxis commonLast = new BelneTec.CommonAxis ();
	protected BelneTec.Axis verticalLast = new BelneTec.Axis();
	protected BelneTec.Axis horizontalLast = new BelneTec.Axis();
	/// <summary>
	/// Scale seen at the last ScaleValidate. It starts at one and is replaced by Init.
	/// </summary>
	protected Vector3 originalScale = Vector3.one;
	//-------
	public UnityEngine.Events.UnityEvent OnRedraw = new UnityEngine.Events.UnityEvent();
}
