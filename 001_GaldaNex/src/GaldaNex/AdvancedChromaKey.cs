/*
 * Holds one set of keying, colour-correction, relighting and material parameters as public fields
 * whose initializers double as the defaults, and moves that set to and from XML. The XElement
 * constructor finds an AdvancedChromaKey child of the given parent and, inside the Main,
 * Refinement, ColorCorrection, RelightingGeneration and MaterialSettings elements, overwrites only
 * the fields whose attributes are present. GetElement is the counterpart: it compares each field
 * with a freshly built default instance, writes only the differing values and drops empty
 * sections, so a saved element stays small and reloads to the same values as long as the defaults
 * do not change. CopyFrom and Equals walk the same full field list, so a new field has to be added
 * to the constructor, GetElement, CopyFrom and Equals together.
 */
using System;
using System.Xml.Linq;
using UnityEngine;

namespace GaldaNex
{
	/// <summary>
	/// The field initializers below are the defaults. The XML constructor leaves a field at its
	/// initializer when the attribute is missing, and GetElement omits a field that still equals
	/// it. Changing an initializer therefore changes how existing saved elements load, because
	/// omitted values then read back as the new default.
	/// </summary>
	[Serializable]
	public class AdvancedChromaKey
	{
		// Main
	    public Color KeyColor = new Color(0.2f,0.7f,0.2f,1.0f);
	    public float PreCorrectGamma = 0.5f;
	    /// <summary>
	    /// These vector defaults hold eight-digit floats. They are compared with Unity's
	    /// approximate Vector2 equality, so a loaded or edited value within about 1e-5 of them
	    /// counts as default and is not written out.
	    /// </summary>
	    public Vector2 Threshold = new Vector2(0.0828578f, 0.25341684f);
        public Vector2 ThresholdL = new Vector2(0.05050505f, 0.2649579f);
        public Vector2 SoftTransition = new Vector2(0.5101007f, 0.94444454f);
        public float MaskPower = 1;
        public float DespillChroma = 1;
        /// <summary>
        /// Fields without an initializer start at 0, and 0 is then the value GetElement treats as
        /// unchanged and leaves out.
        /// </summary>
        public float DespillLuma;
        public float CompositeDespill = 1;
        public float CompositeLumaDespill;
        public float GreenCastRemove = 0.5f;		
		
	    // Refinement
	    public float BorderDefocus = 0.00063f;
	    public float CleanupMask = 0.187f;
	    public float CleanupRange = 0.416f;

	    // ColorCorrection
        public float Gamma = 1.0f;
        public float WhiteBalance;
        public float Tint;
        public float TransitionPosition = 1.0f;
        public float TransitionFalloff;
        public float MidPoint = 0.5f;
        public float Contrast = 1.0f;
        public float Saturation = 1.0f;
        public float Shadows;
        public float Highlights = 1.0f;
        public float LuminanceBased = 0.5f;
        
        // RelightingGeneration
        public int Iterations = 8;
        public float ColorInfluence = 0.2f;
        public float NormalScale = 0.95f;

        // MaterialSettings
        public Color BaseColor = new Color(1f, 1f, 1f, 1f);
        public Color EmissiveColor = new Color(1f, 1f, 1f, 1f);
        public float EmissiveColorIntensity;
        public float Smoothness;
        public float Metallic = 1.0f;

		/// <summary>
		/// Leaves every field at its initializer. GetElement builds one of these as its comparison
		/// baseline, so anything set here would shift that baseline as well.
		/// </summary>
		public AdvancedChromaKey()
		{
		}
		
		/// <summary>
		/// Expects the element that contains an AdvancedChromaKey child, not that child itself, so
		/// GetElement's result must be nested under a parent before it can be read back. Field
		/// initializers have already run when the body starts. Returning early when the child is
		/// missing therefore yields an all-default instance, and every absent section or attribute
		/// keeps its default. Individual values are parsed by SettingManager and Engine.setting.
		/// </summary>
		public AdvancedChromaKey(XElement parent)
        {
	        XElement perfKeyParent = parent.Element("AdvancedChromaKey");
	        if (perfKeyParent == null) return;

	        // Main
	        XElement mainElement = perfKeyParent.Element("Main");
	        if (mainElement != null)
	        {
		        // KeyColor
		        XAttribute idV = mainElement.Attribute("KeyColor");
		        // Colour attributes go through the ColorPicker converter and are cast to Color, so
		        // the cast throws if the converter returns anything else.
		        if (idV != null) KeyColor = (Color) Engine.setting.getValFromString("ColorPicker", idV.Value);
		        
		        // PreCorrectGamma
		        idV = mainElement.Attribute("PreCorrectGamma");
		        if (idV != null) PreCorrectGamma = (float)SettingManager.ConvertToFloat(idV.Value);
		        
		        // Threshold
		        idV = mainElement.Attribute("Threshold");
		        if (idV != null)
		        {
			        // The Vector converter's result is cast to float[] and only its first two
			        // entries are used. The attribute must therefore parse to at least two
			        // numbers, and any extra entries are ignored.
			        float[] t = (float[])Engine.setting.getValFromString("Vector", idV.Value);
			        Threshold = new Vector2(t[0], t[1]);
		        }
		        
		        // ThresholdL
		        idV = mainElement.Attribute("ThresholdL");
		        if (idV != null)
		        {
			        float[] t = (float[])Engine.setting.getValFromString("Vector", idV.Value);
			        ThresholdL = new Vector2(t[0], t[1]);
		        }
		        
		        // SoftTransition
		        idV = mainElement.Attribute("SoftTransition");
		        if (idV != null)
		        {
			        float[] t = (float[])Engine.setting.getValFromString("Vector", idV.Value);
			        SoftTransition = new Vector2(t[0], t[1]);
		        }
		        
		        // MaskPower
		        idV = mainElement.Attribute("MaskPower");
		        if (idV != null) MaskPower = (float)SettingManager.ConvertToFloat(idV.Value);
		        
		        // DespillChroma
		        idV = mainElement.Attribute("DespillChroma");
		        if (idV != null) DespillChroma = (float)SettingManager.ConvertToFloat(idV.Value);
		        
		        // DespillLuma
		        idV = mainElement.Attribute("DespillLuma");
		        if (idV != null) DespillLuma = (float)SettingManager.ConvertToFloat(idV.Value);
		        
		        // CompositeDespill
		        idV = mainElement.Attribute("CompositeDespill");
		        if (idV != null) CompositeDespill = (float)SettingManager.ConvertToFloat(idV.Value);
		        
		        // CompositeLumaDespill
		        idV = mainElement.Attribute("CompositeLumaDespill");
		        if (idV != null) CompositeLumaDespill = (float)SettingManager.ConvertToFloat(idV.Value);
		        
		        // GreenCastRemove
		        idV = mainElement.Attribute("GreenCastRemove");
		        if (idV != null) GreenCastRemove = (float)SettingManager.ConvertToFloat(idV.Value);
	        }
	        
	        // Refinement
	        XElement refinementElement = perfKeyParent.Element("Refinement");
	        if (refinementElement != null)
	        {
		        // BorderDefocus
		        XAttribute idV = refinementElement.Attribute("BorderDefocus");
		        if (idV != null) BorderDefocus = (float)SettingManager.ConvertToFloat(idV.Value);
		        
		        // CleanupMask
		        idV = refinementElement.Attribute("CleanupMask");
		        if (idV != null) CleanupMask = (float)SettingManager.ConvertToFloat(idV.Value);
		        
		        // CleanupRange
		        idV = refinementElement.Attribute("CleanupRange");
		        if (idV != null) CleanupRange = (float)SettingManager.ConvertToFloat(idV.Value);
	        }
	        
	        // ColorCorrection
	        XElement colorCorrectionElement = perfKeyParent.Element("ColorCorrection");
	        if (colorCorrectionElement != null)
	        {
		        // Gamma
		        XAttribute idV = colorCorrectionElement.Attribute("Gamma");
		        if (idV != null) Gamma = (float)SettingManager.ConvertToFloat(idV.Value);
		        
		        // WhiteBalance
		        idV = colorCorrectionElement.Attribute("WhiteBalance");
		        if (idV != null) WhiteBalance = (float)SettingManager.ConvertToFloat(idV.Value);
		        
		        // Tint
		        idV = colorCorrectionElement.Attribute("Tint");
		        if (idV != null) Tint = (float)SettingManager.ConvertToFloat(idV.Value);
		        
		        // TransitionPosition
		        idV = colorCorrectionElement.Attribute("TransitionPosition");
		        if (idV != null) TransitionPosition = (float)SettingManager.ConvertToFloat(idV.Value);
		        
		        // TransitionFalloff
		        idV = colorCorrectionElement.Attribute("TransitionFalloff");
		        if (idV != null) TransitionFalloff = (float)SettingManager.ConvertToFloat(idV.Value);
		        
		        // MidPoint
		        idV = colorCorrectionElement.Attribute("MidPoint");
		        if (idV != null) MidPoint = (float)SettingManager.ConvertToFloat(idV.Value);
		        
		        // Contrast
		        idV = colorCorrectionElement.Attribute("Contrast");
		        if (idV != null) Contrast = (float)SettingManager.ConvertToFloat(idV.Value);
		        
		        // Saturation
		        idV = colorCorrectionElement.Attribute("Saturation");
		        if (idV != null) Saturation = (float)SettingManager.ConvertToFloat(idV.Value);
		        
		        // Shadows
		        idV = colorCorrectionElement.Attribute("Shadows");
		        if (idV != null) Shadows = (float)SettingManager.ConvertToFloat(idV.Value);
		        
		        // Highlights
		        idV = colorCorrectionElement.Attribute("Highlights");
		        if (idV != null) Highlights = (float)SettingManager.ConvertToFloat(idV.Value);
		        
		        // LuminanceBased
		        idV = colorCorrectionElement.Attribute("LuminanceBased");
		        if (idV != null) LuminanceBased = (float)SettingManager.ConvertToFloat(idV.Value);
	        }
	        
	        // Relighting
	        XElement relightingElement = perfKeyParent.Element("RelightingGeneration");
	        if (relightingElement != null)
	        {
		        // Iterations
		        XAttribute idV = relightingElement.Attribute("Iterations");
		        // Iterations is the only value read through ConvertToInt, matching its int field.
		        if (idV != null) Iterations = SettingManager.ConvertToInt(idV.Value);
		        
		        // ColorInfluence
		        idV = relightingElement.Attribute("ColorInfluence");
		        if (idV != null) ColorInfluence = (float)SettingManager.ConvertToFloat(idV.Value);
		        
		        // NormalScale
		        idV = relightingElement.Attribute("NormalScale");
		        if (idV != null) NormalScale = (float)SettingManager.ConvertToFloat(idV.Value);
	        }
	        
	        // MaterialSettings
	        XElement materialSettingsElement = perfKeyParent.Element("MaterialSettings");
	        if (materialSettingsElement != null)
	        {
		        // BaseColor
		        XAttribute idV = materialSettingsElement.Attribute("BaseColor");
		        // Material colours use the same ColorPicker conversion and cast as KeyColor.
		        if (idV != null) BaseColor = (Color) Engine.setting.getValFromString("ColorPicker", idV.Value);
		        
		        // EmissiveColor
		        idV = materialSettingsElement.Attribute("EmissiveColor");
		        if (idV != null) EmissiveColor = (Color) Engine.setting.getValFromString("ColorPicker", idV.Value);
		        
		        // EmissiveColorIntensity
		        idV = materialSettingsElement.Attribute("EmissiveColorIntensity");
		        if (idV != null) EmissiveColorIntensity = (float)SettingManager.ConvertToFloat(idV.Value);
		        
		        // Smoothness
		        idV = materialSettingsElement.Attribute("Smoothness");
		        if (idV != null) Smoothness = (float)SettingManager.ConvertToFloat(idV.Value);
		        
		        // Metallic
		        idV = materialSettingsElement.Attribute("Metallic");
		        if (idV != null) Metallic = (float)SettingManager.ConvertToFloat(idV.Value);
	        }
	        
        }
		
		/// <summary>
		/// Builds the inverse of the XML constructor and returns an AdvancedChromaKey element,
		/// which the caller nests under a parent so the constructor can find it. A new default
		/// instance serves as the baseline, and only fields that differ from it are written, in one
		/// element per group. With all defaults the result is an empty AdvancedChromaKey element,
		/// which loads back as all defaults.
		/// </summary>
		public XElement GetElement()
        {
			AdvancedChromaKey defaultValues = new AdvancedChromaKey();
			XElement advancedChromaKeyElement = new XElement("AdvancedChromaKey");
			// Main
			XElement mainElement = new XElement("Main");
			// Color and Vector2 fields compare with Unity's == operators, which tolerate
			// differences of about 1e-5, while float and int fields compare exactly. For example,
			// a Threshold moved by 1e-6 is not written, but a MaskPower of 1.000001 is.
			if (KeyColor != defaultValues.KeyColor) 
				mainElement.Add(new XAttribute("KeyColor", KeyColor));
			if (PreCorrectGamma != defaultValues.PreCorrectGamma) 
				mainElement.Add(new XAttribute("PreCorrectGamma", PreCorrectGamma));
			if (Threshold != defaultValues.Threshold) 
				mainElement.Add(new XAttribute("Threshold", Threshold.ToString("G9")));
			if (ThresholdL != defaultValues.ThresholdL) 
				mainElement.Add(new XAttribute("ThresholdL", ThresholdL.ToString("G9")));
			if (SoftTransition != defaultValues.SoftTransition) 
				mainElement.Add(new XAttribute("SoftTransition", SoftTransition.ToString("G9")));
			if (MaskPower != defaultValues.MaskPower) 
				mainElement.Add(new XAttribute("MaskPower", MaskPower));
			if (DespillChroma != defaultValues.DespillChroma) 
				mainElement.Add(new XAttribute("DespillChroma", DespillChroma));
			if (DespillLuma != defaultValues.DespillLuma) 
				mainElement.Add(new XAttribute("DespillLuma", DespillLuma));
			if (CompositeDespill != defaultValues.CompositeDespill) 
				mainElement.Add(new XAttribute("CompositeDespill", CompositeDespill));
			if (CompositeLumaDespill != defaultValues.CompositeLumaDespill) 
				mainElement.Add(new XAttribute("CompositeLumaDespill", CompositeLumaDespill));
			if (GreenCastRemove != defaultValues.GreenCastRemove) 
				mainElement.Add(new XAttribute("GreenCastRemove", GreenCastRemove));
			// A section element is added only when at least one of its attributes was written.
			// Unchanged groups leave no trace and load back as defaults through the constructor's
			// null checks.
			if (mainElement.HasAttributes)
				advancedChromaKeyElement.Add(mainElement);
			// Refinement
			XElement refinementElement = new XElement("Refinement");
			if (BorderDefocus != defaultValues.BorderDefocus) 
				refinementElement.Add(new XAttribute("BorderDefocus", BorderDefocus));
			if (CleanupMask != defaultValues.CleanupMask) 
				refinementElement.Add(new XAttribute("CleanupMask", CleanupMask));
			if (CleanupRange != defaultValues.CleanupRange) 
				refinementElement.Add(new XAttribute("CleanupRange", CleanupRange));
			if (refinementElement.HasAttributes) 
				advancedChromaKeyElement.Add(refinementElement);
			// ColorCorrection
			XElement colorCorrectionElement = new XElement("ColorCorrection");
			if (Gamma != defaultValues.Gamma) 
				colorCorrectionElement.Add(new XAttribute("Gamma", Gamma));
			if (WhiteBalance != defaultValues.WhiteBalance) 
				colorCorrectionElement.Add(new XAttribute("WhiteBalance", WhiteBalance));
			if (Tint != defaultValues.Tint) 
				colorCorrectionElement.Add(new XAttribute("Tint", Tint));
			if (TransitionPosition != defaultValues.TransitionPosition) 
				colorCorrectionElement.Add(new XAttribute("TransitionPosition", TransitionPosition));
			if (TransitionFalloff != defaultValues.TransitionFalloff) 
				colorCorrectionElement.Add(new XAttribute("TransitionFalloff", TransitionFalloff));
			if (MidPoint != defaultValues.MidPoint) 
				colorCorrectionElement.Add(new XAttribute("MidPoint", MidPoint));
			if (Contrast != defaultValues.Contrast) 
				colorCorrectionElement.Add(new XAttribute("Contrast", Contrast));
			if (Saturation != defaultValues.Saturation) 
				colorCorrectionElement.Add(new XAttribute("Saturation", Saturation));
			if (Shadows != defaultValues.Shadows) 
				colorCorrectionElement.Add(new XAttribute("Shadows", Shadows));
			if (Highlights != defaultValues.Highlights) 
				colorCorrectionElement.Add(new XAttribute("Highlights", Highlights));
			if (LuminanceBased != defaultValues.LuminanceBased) 
				colorCorrectionElement.Add(new XAttribute("LuminanceBased", LuminanceBased));
			if (colorCorrectionElement.HasAttributes) 
				advancedChromaKeyElement.Add(colorCorrectionElement);
			// RelightingGeneration
			XElement relightingElement = new XElement("RelightingGeneration");
			if (Iterations != defaultValues.Iterations) 
				relightingElement.Add(new XAttribute("Iterations", Iterations));
			if (ColorInfluence != defaultValues.ColorInfluence) 
				relightingElement.Add(new XAttribute("ColorInfluence", ColorInfluence));
			if (NormalScale != defaultValues.NormalScale) 
				relightingElement.Add(new XAttribute("NormalScale", NormalScale));
			if (relightingElement.HasAttributes) 
				advancedChromaKeyElement.Add(relightingElement);
			// MaterialSettings
			XElement materialSettingsElement = new XElement("MaterialSettings");
			if (BaseColor != defaultValues.BaseColor) 
				materialSettingsElement.Add(new XAttribute("BaseColor", BaseColor));
			if (EmissiveColor != defaultValues.EmissiveColor) 
				materialSettingsElement.Add(new XAttribute("EmissiveColor", EmissiveColor));
			if (EmissiveColorIntensity != defaultValues.EmissiveColorIntensity) 
				materialSettingsElement.Add(new XAttribute("EmissiveColorIntensity", EmissiveColorIntensity));
			if (Smoothness != defaultValues.Smoothness) 
				materialSettingsElement.Add(new XAttribute("Smoothness", Smoothness));
			if (Metallic != defaultValues.Metallic) 
				materialSettingsElement.Add(new XAttribute("Metallic", Metallic));
			if (materialSettingsElement.HasAttributes) 
				advancedChromaKeyElement.Add(materialSettingsElement);
			return advancedChromaKeyElement;
        }

		/// <summary>
		/// Overwrites every field with the other instance's value but keeps this object's identity,
		/// so holders of a reference see the new values. A null source is a no-op. All fields are
		/// value types, so no state is shared with other afterwards.
		/// </summary>
		public void CopyFrom(AdvancedChromaKey other)
		{
			if (other == null) return;
			
	        KeyColor = other.KeyColor;
	        PreCorrectGamma = other.PreCorrectGamma;
	        Threshold = other.Threshold;
            ThresholdL = other.ThresholdL;
            SoftTransition = other.SoftTransition;
            MaskPower = other.MaskPower;
	        DespillChroma = other.DespillChroma;
	        DespillLuma = other.DespillLuma;
	        CompositeDespill = other.CompositeDespill;
	        CompositeLumaDespill = other.CompositeLumaDespill;
	        GreenCastRemove = other.GreenCastRemove;

	        BorderDefocus = other.BorderDefocus;
	        CleanupMask = other.CleanupMask;
	        CleanupRange = other.CleanupRange;

            Gamma = other.Gamma;
            WhiteBalance = other.WhiteBalance;
            Tint = other.Tint;
            TransitionPosition = other.TransitionPosition;
            TransitionFalloff = other.TransitionFalloff;
            MidPoint = other.MidPoint;
            Contrast = other.Contrast;
            Saturation = other.Saturation;
            Shadows = other.Shadows;
            Highlights = other.Highlights;
            LuminanceBased = other.LuminanceBased;

            Iterations = other.Iterations;
            ColorInfluence = other.ColorInfluence;
            NormalScale = other.NormalScale;

            BaseColor = other.BaseColor;
            EmissiveColor = other.EmissiveColor;
            EmissiveColorIntensity = other.EmissiveColorIntensity;
            Smoothness = other.Smoothness;
            Metallic = other.Metallic;
        }
        
        /// <summary>
        /// Returns true only when every field matches; it checks group by group and exits at the
        /// first difference. Floats compare exactly, so 0.5f and 0.50000006f differ, while Color
        /// and Vector2 use Unity's tolerant ==. A NaN field makes the instance unequal even to
        /// itself.
        /// </summary>
        public override bool Equals(object obj)
        {
            // If parameter is null, return false.
            if (!(obj is AdvancedChromaKey other)) return false;
            // Main
            if (KeyColor != other.KeyColor ||
                PreCorrectGamma != other.PreCorrectGamma ||
                Threshold != other.Threshold ||
                ThresholdL != other.ThresholdL ||
                SoftTransition != other.SoftTransition ||
                MaskPower != other.MaskPower ||
                DespillChroma != other.DespillChroma ||
                DespillLuma != other.DespillLuma ||
                CompositeDespill != other.CompositeDespill ||
                CompositeLumaDespill != other.CompositeLumaDespill ||
                GreenCastRemove != other.GreenCastRemove) return false;
            // Refinement
            if (BorderDefocus != other.BorderDefocus ||
                CleanupMask != other.CleanupMask ||
                CleanupRange != other.CleanupRange) return false;
            // ColorCorrection
            if (Gamma != other.Gamma ||
                WhiteBalance != other.WhiteBalance ||
                Tint != other.Tint ||
                MidPoint != other.MidPoint ||
                Contrast != other.Contrast ||
                Saturation != other.Saturation ||
                Shadows != other.Shadows ||
                Highlights != other.Highlights ||
                LuminanceBased != other.LuminanceBased ||
                TransitionPosition != other.TransitionPosition ||
                TransitionFalloff != other.TransitionFalloff) return false;
            // RelightingGeneration
            if (Iterations != other.Iterations ||
                ColorInfluence != other.ColorInfluence ||
                NormalScale != other.NormalScale) return false;
            // MaterialSettings
            if (BaseColor != other.BaseColor || 
                EmissiveColor != other.EmissiveColor ||
                EmissiveColorIntensity != other.EmissiveColorIntensity ||
                Smoothness != other.Smoothness ||
                Metallic != other.Metallic) return false;
            return true;
        }

        public override int GetHashCode()
        {
	        return base.GetHashCode();
        }
    }
}
