/*
 * Extension methods that move post-processing settings between the project's Profile type and
 * Unity's PostProcessProfile, copy one Profile into another, reset single effects to fixed values,
 * and load a texture from disk. Each per-effect CopyFrom overload first calls the private Copy
 * helper, which turns on every override and copies the active and enabled flags, then copies that
 * effect's parameters one by one. The profile-level overloads only pick effects and hand each one
 * to its per-effect overload. The Default methods set hard-coded values and deactivate the effect,
 * independent of any copy. Parameters holding textures or curves are assigned by reference, so
 * after a copy both sides point to the same object.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace IVE_PostProcess
{
    public static class PostProcessProfileExtension
    {
        /// <summary>
        /// Loads an image file into a new Texture2D, or returns null when no file is found. Each
        /// call creates a new texture, so repeated calls on the same path give separate objects
        /// that the caller has to manage.
        /// </summary>
        public static Texture GetTextureFrom(this string path)
        {
            string newPath = path;
            // A path that does not exist as given is retried relative to IVE_Main.IveSceneManager.
            // If path is already absolute, Path.Combine returns it unchanged and the second check
            // fails the same way.
            if (!File.Exists(path))
                newPath = Path.Combine(IVE_Main.IveSceneManager, path);
            if (File.Exists(newPath))
            {
                var data = File.ReadAllBytes(newPath);
                // The 1x1 size is only a placeholder, because LoadImage resizes the texture to the
                // dimensions stored in the file.
                var tex = new Texture2D(1, 1);
                tex.LoadImage(data);
                return tex;
            }

            // Reached only when neither the given path nor the combined path exists.
            return null;
        }

        /// <summary>
        /// Copies all twelve members of one Profile into another through their own CopyFrom
        /// methods. It is the only overload that also copies Others, which has no counterpart in
        /// the PostProcessProfile overloads.
        /// </summary>
        public static void CopyFrom(this Profile dest, Profile source)
        {
            dest.AmbientOcclusion.CopyFrom(source.AmbientOcclusion);
            dest.ScreenSpaceReflections.CopyFrom(source.ScreenSpaceReflections);
            dest.Bloom.CopyFrom(source.Bloom);
            dest.DepthOfField.CopyFrom(source.DepthOfField);
            dest.LensDistortion.CopyFrom(source.LensDistortion);
            dest.MotionBlur.CopyFrom(source.MotionBlur);
            dest.ChromaticAberration.CopyFrom(source.ChromaticAberration);
            dest.AutoExposure.CopyFrom(source.AutoExposure);
            dest.Grain.CopyFrom(source.Grain);
            dest.Vignette.CopyFrom(source.Vignette);
            dest.ColorGrading.CopyFrom(source.ColorGrading);
            dest.Others.CopyFrom(source.Others);
        }

        /// <summary>
        /// Copies from a Unity profile only the effects that profile actually contains. An effect
        /// missing from source is neither reset nor deactivated in dest, so it keeps whatever
        /// values it had before.
        /// </summary>
        public static void CopyFrom(this Profile dest, PostProcessProfile source)
        {
            // With both arguments typed as the concrete effect class, this call resolves to that
            // effect's per-effect overload, not to a profile-level one.
            if (source.TryGetSettings<AmbientOcclusion>(out var _AmbientOcclusion)) CopyFrom(dest.AmbientOcclusion, _AmbientOcclusion);
            if (source.TryGetSettings<ScreenSpaceReflections>(out var _ScreenSpaceReflections)) CopyFrom(dest.ScreenSpaceReflections, _ScreenSpaceReflections);
            if (source.TryGetSettings<Bloom>(out var _Bloom)) CopyFrom(dest.Bloom, _Bloom);
            if (source.TryGetSettings<DepthOfField>(out var _DepthOfField)) CopyFrom(dest.DepthOfField, _DepthOfField);

            if (source.TryGetSettings<LensDistortion>(out var _LensDistortion)) CopyFrom(dest.LensDistortion, _LensDistortion);
            if (source.TryGetSettings<MotionBlur>(out var _MotionBlur)) CopyFrom(dest.MotionBlur, _MotionBlur);
            if (source.TryGetSettings<ChromaticAberration>(out var _ChromaticAberration)) CopyFrom(dest.ChromaticAberration, _ChromaticAberration);
            if (source.TryGetSettings<AutoExposure>(out var _AutoExposure)) CopyFrom(dest.AutoExposure, _AutoExposure);
            if (source.TryGetSettings<Grain>(out var _Grain)) CopyFrom(dest.Grain, _Grain);
            if (source.TryGetSettings<Vignette>(out var _Vignette)) CopyFrom(dest.Vignette, _Vignette);
            if (source.TryGetSettings<ColorGrading>(out var _ColorGrading)) CopyFrom(dest.ColorGrading, _ColorGrading);
        }


        /// <summary>
        /// Writes Profile values only into effects already present in the Unity profile;
        /// TryGetSettings never adds settings, so an effect the profile lacks is skipped even if it
        /// is active in source.
        /// </summary>
        public static void CopyFrom(this PostProcessProfile dest, Profile source)
        {
            if (dest.TryGetSettings<AmbientOcclusion>(out var _AmbientOcclusion)) CopyFrom(_AmbientOcclusion, source.AmbientOcclusion);
            if (dest.TryGetSettings<ScreenSpaceReflections>(out var _ScreenSpaceReflections)) CopyFrom(_ScreenSpaceReflections, source.ScreenSpaceReflections);
            if (dest.TryGetSettings<Bloom>(out var _Bloom)) CopyFrom(_Bloom, source.Bloom);
            if (dest.TryGetSettings<DepthOfField>(out var _DepthOfField)) CopyFrom(_DepthOfField, source.DepthOfField);

            if (dest.TryGetSettings<LensDistortion>(out var _LensDistortion)) CopyFrom(_LensDistortion, source.LensDistortion);
            if (dest.TryGetSettings<MotionBlur>(out var _MotionBlur)) CopyFrom(_MotionBlur, source.MotionBlur);
            if (dest.TryGetSettings<ChromaticAberration>(out var _ChromaticAberration)) CopyFrom(_ChromaticAberration, source.ChromaticAberration);
            if (dest.TryGetSettings<AutoExposure>(out var _AutoExposure)) CopyFrom(_AutoExposure, source.AutoExposure);
            if (dest.TryGetSettings<Grain>(out var _Grain)) CopyFrom(_Grain, source.Grain);
            if (dest.TryGetSettings<Vignette>(out var _Vignette)) CopyFrom(_Vignette, source.Vignette);
            if (dest.TryGetSettings<ColorGrading>(out var _ColorGrading)) CopyFrom(_ColorGrading, source.ColorGrading);
        }

        /// <summary>
        /// Shared first step of every per-effect copy; it returns true only when source exists, and
        /// the caller then copies the effect's own parameters.
        /// </summary>
        private static bool Copy(PostProcessEffectSettings dest, PostProcessEffectSettings source)
        {
            // Overrides are turned on before the source check, so dest ends up with every override
            // enabled even when the copy is abandoned.
            dest.SetAllOverridesTo(true);

            // The Unity object test treats both a null reference and a destroyed settings asset as
            // missing; in that case dest is deactivated and keeps its old parameter values.
            if (!source)
            {
                dest.active = false;
                return false;
            }
            // active is the settings object's own flag and enabled is a separate parameter, so
            // both are copied to keep them matching the source.
            dest.active = source.active;
            dest.enabled.value = source.enabled.value;
            return true;
        }

        /// <summary>
        /// For each per-effect overload, a missing source ends the copy after Copy has deactivated
        /// dest.
        /// </summary>
        public static void CopyFrom(this AmbientOcclusion dest, AmbientOcclusion source)
        {
            if (!Copy(dest, source)) return;
            dest.mode.value = source.mode.value;
            dest.intensity.value = source.intensity.value;
            dest.thicknessModifier.value = source.thicknessModifier.value;
            dest.color.value = source.color.value;
            dest.ambientOnly.value = source.ambientOnly.value;
        }

        public static void CopyFrom(this ScreenSpaceReflections dest, ScreenSpaceReflections source)
        {
            if (!Copy(dest, source)) return;
            dest.preset.value = source.preset.value;
            dest.maximumIterationCount.value = source.maximumIterationCount.value;
            dest.resolution.value = source.resolution.value;
            dest.thickness.value = source.thickness.value;
            dest.maximumMarchDistance.value = source.maximumMarchDistance.value;
            dest.distanceFade.value = source.distanceFade.value;
            dest.vignette.value = source.vignette.value;
        }

        /// <summary>
        /// Besides the numeric values, the dirt texture is copied as a reference, so both profiles
        /// use the same Texture object afterwards.
        /// </summary>
        public static void CopyFrom(this Bloom dest, Bloom source)
        {
            if (!Copy(dest, source)) return;
            dest.intensity.value = source.intensity.value;
            dest.threshold.value = source.threshold.value;
            dest.softKnee.value = source.softKnee.value;
            dest.clamp.value = source.clamp.value;
            dest.diffusion.value = source.diffusion.value;
            dest.anamorphicRatio.value = source.anamorphicRatio.value;
            dest.color.value = source.color.value;
            dest.fastMode.value = source.fastMode.value;
            dest.dirtTexture.value = source.dirtTexture.value;
            dest.dirtIntensity.value = source.dirtIntensity.value;
        }

        /// <summary>
        /// Only the four listed depth-of-field parameters are copied; any other parameter of dest
        /// keeps its previous value.
        /// </summary>
        public static void CopyFrom(this DepthOfField dest, DepthOfField source)
        {
            if (!Copy(dest, source)) return;
            dest.focusDistance.value = source.focusDistance.value;
            dest.aperture.value = source.aperture.value;
            dest.focalLength.value = source.focalLength.value;
            dest.kernelSize.value = source.kernelSize.value;
        }

        public static void CopyFrom(this LensDistortion dest, LensDistortion source)
        {
            if (!Copy(dest, source)) return;
            dest.intensity.value = source.intensity.value;
            dest.intensityX.value = source.intensityX.value;
            dest.intensityY.value = source.intensityY.value;
            dest.centerX.value = source.centerX.value;
            dest.centerY.value = source.centerY.value;
            dest.scale.value = source.scale.value;
        }

        /// <summary>
        /// Copies the shutter angle and sample count; the active and enabled flags already came
        /// from Copy.
        /// </summary>
        public static void CopyFrom(this MotionBlur dest, MotionBlur source)
        {
            if (!Copy(dest, source)) return;
            dest.shutterAngle.value = source.shutterAngle.value;
            dest.sampleCount.value = source.sampleCount.value;
        }

        public static void CopyFrom(this ChromaticAberration dest, ChromaticAberration source)
        {
            if (!Copy(dest, source)) return;
            // spectralLut is a texture reference, so source and dest share the same lookup texture
            // after the copy.
            dest.spectralLut.value = source.spectralLut.value;
            dest.intensity.value = source.intensity.value;
            dest.fastMode.value = source.fastMode.value;
        }

        public static void CopyFrom(this AutoExposure dest, AutoExposure source)
        {
            if (!Copy(dest, source)) return;
            dest.filtering.value = source.filtering.value;
            dest.minLuminance.value = source.minLuminance.value;
            dest.maxLuminance.value = source.maxLuminance.value;
            dest.keyValue.value = source.keyValue.value;
            dest.eyeAdaptation.value = source.eyeAdaptation.value;
            dest.speedUp.value = source.speedUp.value;
            dest.speedDown.value = source.speedDown.value;
        }

        public static void CopyFrom(this Grain dest, Grain source)
        {
            if (!Copy(dest, source)) return;
            dest.colored.value = source.colored.value;
            dest.intensity.value = source.intensity.value;
            dest.size.value = source.size.value;
            dest.lumContrib.value = source.lumContrib.value;
        }

        public static void CopyFrom(this Vignette dest, Vignette source)
        {
            // mask is a texture reference and is shared between the two effects after the copy,
            // like the other texture parameters in this class.
            if (!Copy(dest, source)) return;
            dest.mode.value = source.mode.value;
            dest.color.value = source.color.value;
            dest.center.value = source.center.value;
            dest.intensity.value = source.intensity.value;
            dest.smoothness.value = source.smoothness.value;
            dest.roundness.value = source.roundness.value;
            dest.rounded.value = source.rounded.value;
            dest.mask.value = source.mask.value;
            dest.opacity.value = source.opacity.value;
        }

        public static void CopyFrom(this ColorGrading dest, ColorGrading source)
        {
            // Copies grading mode, tonemapping, LUTs, white balance, tone, channel mixer,
            // lift/gamma/gain and curves. Both LUT textures are shared by reference like the
            // curves.
            if (!Copy(dest, source)) return;
            dest.gradingMode.value = source.gradingMode.value;
            dest.externalLut.value = source.externalLut.value;

            dest.tonemapper.value = source.tonemapper.value;
            dest.toneCurveToeStrength.value = source.toneCurveToeStrength.value;
            dest.toneCurveToeLength.value = source.toneCurveToeLength.value;
            dest.toneCurveShoulderStrength.value = source.toneCurveShoulderStrength.value;
            dest.toneCurveShoulderLength.value = source.toneCurveShoulderLength.value;
            dest.toneCurveShoulderAngle.value = source.toneCurveShoulderAngle.value;
            dest.toneCurveGamma.value = source.toneCurveGamma.value;

            dest.ldrLut.value = source.ldrLut.value;
            dest.ldrLutContribution.value = source.ldrLutContribution.value;

            dest.temperature.value = source.temperature.value;
            dest.tint.value = source.tint.value;
            dest.colorFilter.value = source.colorFilter.value;
            dest.hueShift.value = source.hueShift.value;
            dest.saturation.value = source.saturation.value;
            dest.brightness.value = source.brightness.value;

            dest.postExposure.value = source.postExposure.value;
            dest.contrast.value = source.contrast.value;
            // The nine mixer values form a 3x3 matrix named by output and input channel, copied
            // one entry at a time.
            dest.mixerRedOutRedIn.value = source.mixerRedOutRedIn.value;
            dest.mixerRedOutGreenIn.value = source.mixerRedOutGreenIn.value;
            dest.mixerRedOutBlueIn.value = source.mixerRedOutBlueIn.value;

            dest.mixerGreenOutRedIn.value = source.mixerGreenOutRedIn.value;
            dest.mixerGreenOutGreenIn.value = source.mixerGreenOutGreenIn.value;
            dest.mixerGreenOutBlueIn.value = source.mixerGreenOutBlueIn.value;

            dest.mixerBlueOutRedIn.value = source.mixerBlueOutRedIn.value;
            dest.mixerBlueOutGreenIn.value = source.mixerBlueOutGreenIn.value;
            dest.mixerBlueOutBlueIn.value = source.mixerBlueOutBlueIn.value;
            // lift, gamma and gain are Vector4 structs, so these three assignments copy the values
            // rather than sharing them.
            dest.lift.value = source.lift.value;
            dest.gamma.value = source.gamma.value;
            dest.gain.value = source.gain.value;

            // Curves are copied via .value, the same level at which Default(ColorGrading)
            // replaces them with new Spline objects.
            dest.masterCurve.value = source.masterCurve.value;
            dest.redCurve.value = source.redCurve.value;
            dest.greenCurve.value = source.greenCurve.value;
            dest.blueCurve.value = source.blueCurve.value;
            dest.hueVsHueCurve.value = source.hueVsHueCurve.value;
            dest.hueVsSatCurve.value = source.hueVsSatCurve.value;
            dest.satVsSatCurve.value = source.satVsSatCurve.value;
            dest.lumVsSatCurve.value = source.lumVsSatCurve.value;
        }

        /// <summary>
        /// The Default methods set fixed values and active = false on the effect they are called
        /// on. They do not touch the enabled parameter or any override state, so an effect reset
        /// here and later activated keeps its earlier enabled value.
        /// </summary>
        public static void Default(this AmbientOcclusion effetc)
        {
            effetc.active = false;
            // Intensity 0 below goes with this mode and color; all six ambient occlusion values
            // are overwritten on each call.
            effetc.mode.value = AmbientOcclusionMode.MultiScaleVolumetricObscurance;
            effetc.intensity.value = 0;
            effetc.thicknessModifier.value = 1;
            effetc.color.value = Color.black;
            effetc.ambientOnly.value = true;
        }

        public static void Default(this ScreenSpaceReflections effetc)
        {
            effetc.active = false;
            effetc.preset.value = ScreenSpaceReflectionPreset.Medium;
            // Preset, iteration count and resolution are all written even though preset is also
            // set, so each field has a known value after the reset.
            effetc.maximumIterationCount.value = 16;
            effetc.resolution.value = ScreenSpaceReflectionResolution.Downsampled;
            effetc.thickness.value = 8;
            effetc.maximumMarchDistance.value = 100;
            effetc.distanceFade.value = 0.5f;
            effetc.vignette.value = 0.5f;
        }

        public static void Default(this DepthOfField effetc)
        {
            effetc.active = false;
            // Focus distance 10, aperture 5.6 and focal length 50 are written as plain numbers; no
            // value is derived from the camera.
            effetc.focusDistance.value = 10;
            effetc.aperture.value = 5.6f;
            effetc.focalLength.value = 50;
            effetc.kernelSize.value = KernelSize.Medium;
        }

        public static void Default(this LensDistortion effetc)
        {
            effetc.active = false;
            effetc.intensity.value = 0;
            // Intensity 0 with both axis multipliers at 1, center (0,0) and scale 1.
            effetc.intensityX.value = 1;
            effetc.intensityY.value = 1;
            effetc.centerX.value = 0;
            effetc.centerY.value = 0;
            effetc.scale.value = 1;
        }

        public static void Default(this MotionBlur effetc)
        {
            effetc.active = false;
            // Shutter angle 270 and 10 samples; the effect stays inactive until something sets
            // active again.
            effetc.shutterAngle.value = 270;
            effetc.sampleCount.value = 10;
        }

        public static void Default(this ChromaticAberration effetc)
        {
            effetc.active = false;
            // Setting the texture to null drops any reference shared with another effect by an
            // earlier copy.
            effetc.spectralLut.value = null;
            effetc.intensity.value = 0;
            effetc.fastMode.value = false;
        }

        public static void Default(this AutoExposure effetc)
        {
            effetc.active = false;
            // filtering is the pair (50, 95); min and max luminance are both set to 0.
            effetc.filtering.value = new Vector2(50, 95);
            effetc.minLuminance.value = 0;
            effetc.maxLuminance.value = 0;
            effetc.keyValue.value = 1;
            effetc.eyeAdaptation.value = EyeAdaptation.Progressive;
            effetc.speedUp.value = 2;
            effetc.speedDown.value = 1;
        }

        public static void Default(this Grain effetc)
        {
            effetc.active = false;
            effetc.colored.value = true;
            effetc.intensity.value = 0;
            effetc.size.value = 1;
            effetc.lumContrib.value = 0.8f;
        }

        /// <summary>
        /// Resets every color grading parameter that CopyFrom copies, plus the fallback state of
        /// ldrLut.
        /// </summary>
        public static void Default(this ColorGrading effetc)
        {
            effetc.active = false;
            effetc.gradingMode.value = GradingMode.HighDefinitionRange;
            effetc.externalLut.value = null;

            effetc.tonemapper.value = Tonemapper.None;
            effetc.toneCurveToeStrength.value = 0f;
            effetc.toneCurveToeLength.value = 0.5f;
            effetc.toneCurveShoulderStrength.value = 0f;
            effetc.toneCurveShoulderLength.value = 0.5f;
            effetc.toneCurveShoulderAngle.value = 0f;
            effetc.toneCurveGamma.value = 1;

            effetc.ldrLut.value = null;
            // defaultState selects what the texture parameter falls back to while its value is
            // null, so setting value to null alone would not fully define it.
            effetc.ldrLut.defaultState = TextureParameterDefault.Lut2D;
            effetc.ldrLutContribution.value = 1f;

            effetc.temperature.value = 0f;
            effetc.tint.value = 0f;
            effetc.colorFilter.value = Color.white;
            effetc.hueShift.value = 0f;
            effetc.saturation.value = 0f;
            effetc.brightness.value = 0f;

            effetc.postExposure.value = 0f;
            effetc.contrast.value = 0f;
            // Diagonal entries at 100 and all others at 0 make each output channel take only its
            // own input channel.
            effetc.mixerRedOutRedIn.value = 100f;
            effetc.mixerRedOutGreenIn.value = 0f;
            effetc.mixerRedOutBlueIn.value = 0f;
            effetc.mixerGreenOutRedIn.value = 0f;
            effetc.mixerGreenOutGreenIn.value = 100f;
            effetc.mixerGreenOutBlueIn.value = 0f;
            effetc.mixerBlueOutRedIn.value = 0f;
            effetc.mixerBlueOutGreenIn.value = 0f;
            effetc.mixerBlueOutBlueIn.value = 100f;

            // Each of lift, gamma and gain gets (1, 1, 1, 0).
            effetc.lift.value = new Vector4(1f, 1f, 1f, 0f);
            effetc.gamma.value = new Vector4(1f, 1f, 1f, 0f);
            effetc.gain.value = new Vector4(1f, 1f, 1f, 0f);

            // New Spline values replace any shared instances, so resetting one profile
            // never changes another that received the same curve by reference. Keyframes from
            // (0,0) to (1,1) with tangents of 1 form an identity curve.
            effetc.masterCurve.value = new Spline(new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f)), 0f, false, new Vector2(0f, 1f));
            effetc.redCurve.value = new Spline(new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f)), 0f, false, new Vector2(0f, 1f));
            effetc.greenCurve.value = new Spline(new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f)), 0f, false, new Vector2(0f, 1f));
            effetc.blueCurve.value = new Spline(new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f)), 0f, false, new Vector2(0f, 1f));

            // The four curves indexed by hue or saturation or luminance start empty with a zero
            // value of 0.5; only the two hue-indexed curves loop, since hue wraps around while
            // saturation and luminance do not.
            effetc.hueVsHueCurve.value = new Spline(new AnimationCurve(), 0.5f, true, new Vector2(0f, 1f));
            effetc.hueVsSatCurve.value = new Spline(new AnimationCurve(), 0.5f, true, new Vector2(0f, 1f));
            effetc.satVsSatCurve.value = new Spline(new AnimationCurve(), 0.5f, false, new Vector2(0f, 1f));
            effetc.lumVsSatCurve.value = new Spline(new AnimationCurve(), 0.5f, false, new Vector2(0f, 1f));
        }

        public static void Default(this Bloom effetc)
        {
            effetc.active = false;
            // Intensity 0, threshold 1, soft knee 0.5 and diffusion 7; the dirt texture is set to
            // null, which ends any sharing from an earlier copy.
            effetc.intensity.value = 0;
            effetc.threshold.value = 1;
            effetc.softKnee.value = 0.5f;
            effetc.clamp.value = 65472;
            effetc.diffusion.value = 7;
            effetc.anamorphicRatio.value = 0;
            effetc.color.value = Color.white;
            effetc.fastMode.value = false;
            effetc.dirtTexture.value = null;
            effetc.dirtIntensity.value = 0;
        }

        public static void Default(this Vignette effetc)
        {
            effetc.active = false;
            // Classic mode with an opaque black color centered at (0.5, 0.5); mask is cleared to
            // null so no shared mask texture remains.
            effetc.mode.value = VignetteMode.Classic;
            effetc.color.value = new Color(0f, 0f, 0f, 1f);
            effetc.center.value = new Vector2(0.5f, 0.5f);
            effetc.intensity.value = 0f;
            effetc.smoothness.value = 0.2f;
            effetc.roundness.value = 1f;
            effetc.rounded.value = false;
            effetc.mask.value = null;
            effetc.opacity.value = 1f;
        }
    }
}
