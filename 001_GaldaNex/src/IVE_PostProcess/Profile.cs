/*
 * Holds one scene's post-processing setup, made of eleven effect setting objects plus an extra
 * settings object, and moves it between memory and per-scene JSON files. The constructor builds
 * the scene folder path, resets every effect to defaults with parameter overrides on, gives each
 * effect a fixed name and registers it in Settings. Write saves each effect to a file named after
 * it and the extra settings to OtherPpProfile.json. Read loads the same files back over the live
 * objects and skips any file that is missing. The Equals overloads compare a fixed subset of
 * parameter values, so two profiles can be checked for differences.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace IVE_PostProcess
{
    /// <summary>
    /// Each Profile creates its own effect instances in its field initializers, so two profiles
    /// never share an effect object.
    /// </summary>
    public class Profile
    {

        /// <summary>
        /// Absolute folder for this scene's JSON files, built by SetSceneDir. Write and Read use it
        /// as it is, and nothing in this class creates the folder.
        /// </summary>
        public string PostProcessSceneDir;

        /// <summary>
        /// Field initializers run before the constructor body, so every effect instance already
        /// exists when DefaultValues and DefaultNames use it. CreateInstance returns a
        /// ScriptableObject, hence the casts.
        /// </summary>
        public AmbientOcclusion AmbientOcclusion = (AmbientOcclusion)ScriptableObject.CreateInstance(typeof(AmbientOcclusion));
        public ScreenSpaceReflections ScreenSpaceReflections = (ScreenSpaceReflections)ScriptableObject.CreateInstance(typeof(ScreenSpaceReflections));
        public DepthOfField DepthOfField = (DepthOfField)ScriptableObject.CreateInstance(typeof(DepthOfField));
        public LensDistortion LensDistortion = (LensDistortion)ScriptableObject.CreateInstance(typeof(LensDistortion));
        public MotionBlur MotionBlur = (MotionBlur)ScriptableObject.CreateInstance(typeof(MotionBlur));
        public ChromaticAberration ChromaticAberration = (ChromaticAberration)ScriptableObject.CreateInstance(typeof(ChromaticAberration));
        public AutoExposure AutoExposure = (AutoExposure)ScriptableObject.CreateInstance(typeof(AutoExposure));
        public Grain Grain = (Grain)ScriptableObject.CreateInstance(typeof(Grain));
        public ColorGrading ColorGrading = (ColorGrading)ScriptableObject.CreateInstance(typeof(ColorGrading));
        public Bloom Bloom = (Bloom)ScriptableObject.CreateInstance(typeof(Bloom));
        public Vignette Vignette = (Vignette)ScriptableObject.CreateInstance(typeof(Vignette));

        /// <summary>
        /// Filled once in the constructor with the eleven effect fields, and Write and Read go
        /// through it in that order. Its entries are the same objects as the named fields, so a
        /// change made through either one shows in both.
        /// </summary>
        public List<PostProcessEffectSettings> Settings { get; protected set; } = new List<PostProcessEffectSettings>();

        /// <summary>
        /// Extra settings saved beside the effects in OtherPpProfile.json. ReadOthers applies its
        /// texture references to Bloom and ChromaticAberration, and the matching Default methods
        /// reset them.
        /// </summary>
        public OtherProfileSettings Others = new OtherProfileSettings();

        /// <summary>
        /// The folder is set first, then defaults and names go onto the instances that already
        /// exist, and only then are the effects registered. Nothing is loaded from disk here, so a
        /// new Profile holds defaults until Read is called.
        /// </summary>
        public Profile(string sceneId)
        {

            SetSceneDir(sceneId);

            DefaultValues();
            // Names must be set before any Write, because Write builds each file name from the
            // object's name.
            DefaultNames();

            Settings.Add(AmbientOcclusion);
            Settings.Add(ScreenSpaceReflections);
            Settings.Add(DepthOfField);
            Settings.Add(LensDistortion);
            Settings.Add(MotionBlur);
            Settings.Add(ChromaticAberration);
            Settings.Add(AutoExposure);
            Settings.Add(Grain);
            Settings.Add(ColorGrading);
            Settings.Add(Bloom);
            Settings.Add(Vignette);

        }

        public void SetSceneDir(string sceneId)
        {
            // Example: with config directory C:/cfg and scene id Town, the folder is C:/cfg/Town
            // and Bloom is saved as C:/cfg/Town/Bloom.json. Calling this again points the profile
            // at another scene and leaves every value as it was.
            PostProcessSceneDir = Path.Combine(IVE_Main.IveConfigDirectory, sceneId);
        }

        public void Write()
        {

            // Each effect goes to its own file, and any earlier file of that name is overwritten.
            foreach (PostProcessEffectSettings pp in Settings)
            {
                // File.WriteAllText throws if the scene folder does not exist. If an exception is
                // thrown partway through the loop, the files already written keep their new
                // content and the later ones keep their old content.
                File.WriteAllText(Path.Combine(PostProcessSceneDir, $"{pp.name}.json"), JsonUtility.ToJson(pp));
            }
            // Written last, after all the effect files.
            File.WriteAllText(Path.Combine(PostProcessSceneDir, "OtherPpProfile.json"), JsonUtility.ToJson(Others));

        }

        /// <summary>
        /// Loads in the same order Write saves. A missing file leaves that object with its current
        /// values, which for a fresh profile are the constructor defaults.
        /// </summary>
        public void Read()
        {

            foreach (PostProcessEffectSettings pp in Settings)
                Read(pp);

            // Both flags default to true here, so Bloom's dirt texture and Chromatic Aberration's
            // spectral LUT are also replaced from the loaded settings.
            ReadOthers();

        }

        /// <summary>
        /// Picks the file name from the runtime type of e rather than from e.name, and overwrites e
        /// in place, so e need not be one of this profile's own fields. Each type name equals the
        /// name DefaultNames assigns, so Read finds the files Write produced.
        /// </summary>
        public void Read(PostProcessEffectSettings e)
        {

            string name = "";

            if (e is AmbientOcclusion)
                name = AmbientOcclusion.GetType().Name;
            else if (e is ScreenSpaceReflections)
                name = ScreenSpaceReflections.GetType().Name;
            else if (e is DepthOfField)
                name = DepthOfField.GetType().Name;
            else if (e is LensDistortion)
                name = LensDistortion.GetType().Name;
            else if (e is MotionBlur)
                name = MotionBlur.GetType().Name;
            else if (e is ChromaticAberration)
                name = ChromaticAberration.GetType().Name;
            else if (e is AutoExposure)
                name = AutoExposure.GetType().Name;
            else if (e is Grain)
                name = Grain.GetType().Name;
            else if (e is ColorGrading)
                name = ColorGrading.GetType().Name;
            else if (e is Bloom)
                name = Bloom.GetType().Name;
            else if (e is Vignette)
                name = Vignette.GetType().Name;

            string settingsPath = Path.Combine(PostProcessSceneDir, $"{name}.json");
            // FromJsonOverwrite replaces only the fields present in the JSON, so parameters absent
            // from an older file keep their current values. When there is no file, e is left
            // untouched.
            if (File.Exists(settingsPath))
                JsonUtility.FromJsonOverwrite(File.ReadAllText(settingsPath), e);

        }

        /// <summary>
        /// The flags let a caller load the stored texture references without pushing them onto the
        /// effects. If the file is absent, nothing changes, including both textures.
        /// </summary>
        public void ReadOthers(bool setBloom = true, bool setChromaticAberration = true)
        {

            string settingsPath = Path.Combine(PostProcessSceneDir, $"OtherPpProfile.json");
            if (File.Exists(settingsPath))
            {

                JsonUtility.FromJsonOverwrite(File.ReadAllText(settingsPath), Others);

                // Runs after the overwrite, so the value of GetTextureFrom comes from the
                // reference that was just loaded rather than the previous one.
                if (setBloom)
                    Bloom.dirtTexture.value = Others.BloomTexture.GetTextureFrom();
                if (setChromaticAberration)
                    ChromaticAberration.spectralLut.value = Others.ChromaticAberrationSpectralLut.GetTextureFrom();

            }
        }


        /// <summary>
        /// Each Default method resets one effect and then sets the override state of its parameters
        /// to true. The second argument leaves out the enabled parameter.
        /// </summary>
        public void DefaultAmbientOcclusion()
        {
            AmbientOcclusion.Default();
            AmbientOcclusion.SetAllOverridesTo(true, true);
        }

        public void DefaultScreenSpaceReflections()
        {
            ScreenSpaceReflections.Default();
            ScreenSpaceReflections.SetAllOverridesTo(true, true);
        }

        public void DefaultDepthOfField()
        {
            DepthOfField.Default();
            DepthOfField.SetAllOverridesTo(true, true);
        }

        public void DefaultLensDistortion()
        {
            LensDistortion.Default();
            LensDistortion.SetAllOverridesTo(true, true);
        }

        public void DefaultMotionBlur()
        {
            MotionBlur.Default();
            MotionBlur.SetAllOverridesTo(true, true);
        }

        public void DefaultChromaticAberration()
        {
            ChromaticAberration.Default();
            ChromaticAberration.SetAllOverridesTo(true, true);

            // Also resets the stored spectral LUT reference, so a later Write does not keep saving
            // the reference from earlier settings.
            Others.ChromaticAberrationSpectralLut = "";
        }

        public void DefaultAutoExposure()
        {
            AutoExposure.Default();
            AutoExposure.SetAllOverridesTo(true, true);
        }

        public void DefaultGrain()
        {
            Grain.Default();
            Grain.SetAllOverridesTo(true, true);
        }

        public void DefaultColorGrading()
        {
            ColorGrading.Default();
            ColorGrading.SetAllOverridesTo(true, true);
        }

        public void DefaultBloom()
        {
            Bloom.Default();
            Bloom.SetAllOverridesTo(true, true);
            // Resets the stored dirt texture reference together with the effect, in the same way
            // DefaultChromaticAberration does for its LUT.
            Others.BloomTexture = "";
        }

        public void DefaultVignette()
        {
            Vignette.Default();
            Vignette.SetAllOverridesTo(true, true);
        }

        /// <summary>
        /// Resets all eleven effects and both texture references held in Others. The constructor
        /// calls it, and it can be called later to restore a profile before a Write.
        /// </summary>
        public void DefaultValues()
        {

            DefaultAmbientOcclusion();
            DefaultScreenSpaceReflections();
            DefaultDepthOfField();
            DefaultLensDistortion();
            DefaultMotionBlur();
            DefaultChromaticAberration();
            DefaultAutoExposure();
            DefaultGrain();
            DefaultColorGrading();
            DefaultBloom();
            DefaultVignette();

        }

        /// <summary>
        /// These strings become the JSON file names in Write. Read looks files up by type name, so
        /// a name that differs from its type name would make Read miss that file.
        /// </summary>
        private void DefaultNames()
        {

            AmbientOcclusion.name = "AmbientOcclusion";
            ScreenSpaceReflections.name = "ScreenSpaceReflections";
            DepthOfField.name = "DepthOfField";
            LensDistortion.name = "LensDistortion";
            MotionBlur.name = "MotionBlur";
            ChromaticAberration.name = "ChromaticAberration";
            AutoExposure.name = "AutoExposure";
            Grain.name = "Grain";
            ColorGrading.name = "ColorGrading";
            Bloom.name = "Bloom";
            Vignette.name = "Vignette";

        }

        /// <summary>
        /// Compares this profile's effect with other using active and a fixed list of parameter
        /// values; override states and unlisted parameters are ignored. Unity's bool conversion is
        /// false for a null or destroyed object, and in that case the two count as equal only when
        /// this profile's effect is inactive.
        /// </summary>
        public bool Equals(AmbientOcclusion other)
        {

            if (!other)
                return (!AmbientOcclusion.active);

            if (AmbientOcclusion.active != other.active
                        || AmbientOcclusion.mode.value != other.mode.value
                        || AmbientOcclusion.intensity.value != other.intensity.value
                        || AmbientOcclusion.color.value != other.color.value
                        || AmbientOcclusion.ambientOnly.value != other.ambientOnly.value)
                return false;

            return true;

        }

        /// <summary>
        /// Same pattern as the other overloads: maximumIterationCount through vignette are compared
        /// only by their values.
        /// </summary>
        public bool Equals(ScreenSpaceReflections other)
        {

            if (!other)
                return (!ScreenSpaceReflections.active);

            if (ScreenSpaceReflections.active != other.active
                        || ScreenSpaceReflections.preset.value != other.preset.value
                        || ScreenSpaceReflections.maximumIterationCount.value != other.maximumIterationCount.value
                        || ScreenSpaceReflections.resolution.value != other.resolution.value
                        || ScreenSpaceReflections.thickness.value != other.thickness.value
                        || ScreenSpaceReflections.maximumMarchDistance.value != other.maximumMarchDistance.value
                        || ScreenSpaceReflections.distanceFade.value != other.distanceFade.value
                        || ScreenSpaceReflections.vignette.value != other.vignette.value)
                return false;

            return true;

        }

        public bool Equals(DepthOfField other)
        {

            if (!other)
                return (!DepthOfField.active);

            if (DepthOfField.active != other.active
                        || DepthOfField.focusDistance.value != other.focusDistance.value
                        || DepthOfField.aperture.value != other.aperture.value
                        || DepthOfField.focalLength.value != other.focalLength.value
                        || DepthOfField.kernelSize.value != other.kernelSize.value)
                return false;

            return true;

        }

        public bool Equals(LensDistortion other)
        {

            if (!other)
                return (!LensDistortion.active);

            if (LensDistortion.active != other.active
                        || LensDistortion.intensity.value != other.intensity.value
                        || LensDistortion.intensityX.value != other.intensityX.value
                        || LensDistortion.intensityY.value != other.intensityY.value
                        || LensDistortion.centerX.value != other.centerX.value
                        || LensDistortion.centerY.value != other.centerY.value
                        || LensDistortion.scale.value != other.scale.value)
                return false;

            return true;

        }

        public bool Equals(MotionBlur other)
        {

            if (!other)
                return (!MotionBlur.active);

            // Only shutter angle and sample count are compared; any other Motion Blur parameter
            // can differ and still be reported as equal.
            if (MotionBlur.active != other.active
                        || MotionBlur.shutterAngle.value != other.shutterAngle.value
                        || MotionBlur.sampleCount.value != other.sampleCount.value)
                return false;

            return true;

        }

        public bool Equals(ChromaticAberration other)
        {

            if (!other)
                return (!ChromaticAberration.active);

            if (ChromaticAberration.active != other.active
                        || ChromaticAberration.intensity.value != other.intensity.value
                        || ChromaticAberration.fastMode.value != other.fastMode.value)
                return false;

            return true;

        }

        public bool Equals(AutoExposure other)
        {

            if (!other)
                return (!AutoExposure.active);

            if (AutoExposure.active != other.active
                        || AutoExposure.filtering.value != other.filtering.value
                        || AutoExposure.minLuminance.value != other.minLuminance.value
                        || AutoExposure.maxLuminance.value != other.maxLuminance.value
                        || AutoExposure.keyValue.value != other.keyValue.value
                        || AutoExposure.eyeAdaptation.value != other.eyeAdaptation.value
                        || AutoExposure.speedUp.value != other.speedUp.value
                        || AutoExposure.speedDown.value != other.speedDown.value)
                return false;

            return true;

        }

        public bool Equals(Grain other)
        {

            if (!other)
                return (!Grain.active);

            if (Grain.active != other.active
                        || Grain.colored.value != other.colored.value
                        || Grain.intensity.value != other.intensity.value
                        || Grain.size.value != other.size.value
                        || Grain.lumContrib.value != other.lumContrib.value)
                return false;

            return true;

        }

        /// <summary>
        /// Compares tone curve, channel mixer and lift, gamma and gain values. The external and LDR
        /// LUTs are Unity objects compared with !=, so two distinct texture objects count as
        /// different even when their content matches.
        /// </summary>
        public bool Equals(ColorGrading other)
        {

            if (!other)
                return (!ColorGrading.active);

            if (ColorGrading.active != other.active
                        || ColorGrading.gradingMode.value != other.gradingMode.value
                        || ColorGrading.externalLut.value != other.externalLut.value
                        || ColorGrading.tonemapper.value != other.tonemapper.value
                        || ColorGrading.toneCurveToeStrength.value != other.toneCurveToeStrength.value
                        || ColorGrading.toneCurveToeLength.value != other.toneCurveToeLength.value
                        || ColorGrading.toneCurveShoulderStrength.value != other.toneCurveShoulderStrength.value
                        || ColorGrading.toneCurveShoulderLength.value != other.toneCurveShoulderLength.value
                        || ColorGrading.toneCurveShoulderAngle.value != other.toneCurveShoulderAngle.value
                        || ColorGrading.toneCurveGamma.value != other.toneCurveGamma.value
                        || ColorGrading.ldrLut.value != other.ldrLut.value
                        || ColorGrading.ldrLutContribution.value != other.ldrLutContribution.value
                        || ColorGrading.temperature.value != other.temperature.value
                        || ColorGrading.tint.value != other.tint.value
                        || ColorGrading.colorFilter.value != other.colorFilter.value
                        || ColorGrading.hueShift.value != other.hueShift.value
                        || ColorGrading.saturation.value != other.saturation.value
                        || ColorGrading.brightness.value != other.brightness.value
                        || ColorGrading.postExposure.value != other.postExposure.value
                        || ColorGrading.contrast.value != other.contrast.value
                        || ColorGrading.mixerRedOutRedIn.value != other.mixerRedOutRedIn.value
                        || ColorGrading.mixerRedOutGreenIn.value != other.mixerRedOutGreenIn.value
                        || ColorGrading.mixerRedOutBlueIn.value != other.mixerRedOutBlueIn.value
                        || ColorGrading.mixerGreenOutRedIn.value != other.mixerGreenOutRedIn.value
                        || ColorGrading.mixerGreenOutGreenIn.value != other.mixerGreenOutGreenIn.value
                        || ColorGrading.mixerGreenOutBlueIn.value != other.mixerGreenOutBlueIn.value
                        || ColorGrading.mixerBlueOutRedIn.value != other.mixerBlueOutRedIn.value
                        || ColorGrading.mixerBlueOutGreenIn.value != other.mixerBlueOutGreenIn.value
                        || ColorGrading.mixerBlueOutBlueIn.value != other.mixerBlueOutBlueIn.value
                        || ColorGrading.lift.value != other.lift.value
                        || ColorGrading.gamma.value != other.gamma.value
                        || ColorGrading.gain.value != other.gain.value
                        )
                return false;

            return true;

        }

        /// <summary>
        /// Bloom's dirt texture is not compared here. ReadOthers fills it from a reference held in
        /// Others, and Equals(object) compares Others separately.
        /// </summary>
        public bool Equals(Bloom other)
        {

            if (!other)
                return (!Bloom.active);

            if (Bloom.active != other.active
                        || Bloom.intensity.value != other.intensity.value
                        || Bloom.threshold.value != other.threshold.value
                        || Bloom.softKnee.value != other.softKnee.value
                        || Bloom.clamp.value != other.clamp.value
                        || Bloom.diffusion.value != other.diffusion.value
                        || Bloom.anamorphicRatio.value != other.anamorphicRatio.value
                        || Bloom.color.value != other.color.value
                        || Bloom.fastMode.value != other.fastMode.value
                        || Bloom.dirtIntensity.value != other.dirtIntensity.value
                )
                return false;

            return true;

        }

        public bool Equals(Vignette other)
        {

            if (!other)
                return (!Vignette.active);

            // The mask texture is compared as a Unity object reference, like the LUTs in
            // ColorGrading.
            if (Vignette.active != other.active
                        || Vignette.mode.value != other.mode.value
                        || Vignette.color.value != other.color.value
                        || Vignette.center.value != other.center.value
                        || Vignette.intensity.value != other.intensity.value
                        || Vignette.smoothness.value != other.smoothness.value
                        || Vignette.roundness.value != other.roundness.value
                        || Vignette.rounded.value != other.rounded.value
                        || Vignette.mask.value != other.mask.value
                        || Vignette.opacity.value != other.opacity.value
                )
                return false;

            return true;

        }

        /// <summary>
        /// Passes each effect of the other profile through the typed overloads in the same order as
        /// Settings and stops at the first difference. The extra settings are compared last through
        /// Others.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {

            // Any obj that is not a Profile, including null, gives false.
            if (obj is not Profile current)
                return false;

            if (!Equals(current.AmbientOcclusion))
                return false;

            if (!Equals(current.ScreenSpaceReflections))
                return false;

            if (!Equals(current.DepthOfField))
                return false;

            if (!Equals(current.LensDistortion))
                return false;

            if (!Equals(current.MotionBlur))
                return false;

            if (!Equals(current.ChromaticAberration))
                return false;

            if (!Equals(current.AutoExposure))
                return false;

            if (!Equals(current.Grain))
                return false;

            if (!Equals(current.ColorGrading))
                return false;

            if (!Equals(current.Bloom))
                return false;

            if (!Equals(current.Vignette))
                return false;

            // Reached only when all eleven effects matched.
            if (!Others.Equals(current.Others))
                return false;

            return true;

        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
