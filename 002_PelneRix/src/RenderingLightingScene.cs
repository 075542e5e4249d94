/*
 * Wraps a LightingSettings object for the editor. Get captures the active settings, or a fresh
 * "Default" instance when reading them fails or returns none, and records which case happened.
 * BasicLightingSettings overwrites the held object with a fixed preset, and Set makes the held
 * object the active lighting settings.
 */
using UnityEngine;
using System;
using System.Resources;
using UnityEditor;
using UnityEngine.Rendering;

namespace PelneRix
{
    [Serializable]
    public class RenderingLightingScene
    {
        public LightingSettings lightingSettings;

        /// <summary>
        /// True only after Get has found active lighting settings; the constructor and a failed Get
        /// leave it false.
        /// </summary>
        public bool CustomLightingSettings = false;

        public void Set()
        {
            Lightmapping.lightingSettings = lightingSettings;
        }

        public void Get()
        {
            CustomLightingSettings = false;
            lightingSettings = new LightingSettings
            {
                name = "Default"
            };
            // Any exception while reading the active settings is swallowed, leaving the fresh
            // "Default" instance and the flag false.
            try
            {
                if (Lightmapping.lightingSettings)
                {
                    CustomLightingSettings = true;
                    // This holds a reference to the active settings, not a copy, so a later
                    // BasicLightingSettings call changes them in place.
                    lightingSettings = Lightmapping.lightingSettings;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Mutates whatever object is held, which after a successful Get is the scene's own
        /// settings. The preset turns off baked GI, ambient occlusion, denoising and filtering. It
        /// also turns on realtime GI and uses non-directional, uncompressed lightmaps.
        /// </summary>
        public void BasicLightingSettings()
        {
            lightingSettings.name = "BASIC";
            lightingSettings.albedoBoost = 5;
            lightingSettings.ao = false;
            lightingSettings.aoExponentDirect = 0;
            lightingSettings.aoExponentIndirect = 0;
            lightingSettings.aoMaxDistance = 0;
            lightingSettings.autoGenerate = false;
            lightingSettings.bakedGI = false;
            lightingSettings.maxBounces = 0;
            lightingSettings.lightmapCompression = LightmapCompression.None;
            lightingSettings.denoiserTypeAO = LightingSettings.DenoiserType.None;
            lightingSettings.denoiserTypeDirect = LightingSettings.DenoiserType.None;
            lightingSettings.denoiserTypeIndirect = LightingSettings.DenoiserType.None;
            lightingSettings.directionalityMode = LightmapsMode.NonDirectional;
            lightingSettings.directSampleCount = 32;
            lightingSettings.environmentSampleCount = 256;
            lightingSettings.exportTrainingData = false;
            lightingSettings.extractAO = false;
            lightingSettings.filteringAtrousPositionSigmaAO = 1;
            lightingSettings.filteringAtrousPositionSigmaDirect = 0.5f;
            lightingSettings.filteringAtrousPositionSigmaIndirect = 2;
            lightingSettings.filteringGaussianRadiusAO = 2;
            lightingSettings.filteringGaussianRadiusDirect = 1;
            lightingSettings.filteringMode = LightingSettings.FilterMode.None;
            lightingSettings.filterTypeAO = LightingSettings.FilterType.None;
            lightingSettings.filterTypeDirect = LightingSettings.FilterType.None;
            lightingSettings.filterTypeIndirect = LightingSettings.FilterType.None;
            lightingSettings.indirectResolution = 0f;
            lightingSettings.indirectSampleCount = 512;
            lightingSettings.indirectScale = 1;
            lightingSettings.lightmapMaxSize = 1;
            lightingSettings.lightmapPadding = 1;
            lightingSettings.lightmapper = LightingSettings.Lightmapper.ProgressiveGPU;
            lightingSettings.lightmapResolution = 1;
            lightingSettings.lightProbeSampleCountMultiplier = 4;
            lightingSettings.mixedBakeMode = MixedLightingMode.Subtractive;
            lightingSettings.prioritizeView = true;
            lightingSettings.realtimeEnvironmentLighting = false;
            lightingSettings.realtimeGI = true;
            lightingSettings.minBounces = 0;
            lightingSettings.sampling = LightingSettings.Sampling.Auto;
            lightingSettings.trainingDataDestination = "";
        }

        public RenderingLightingScene()
        {
            lightingSettings = new LightingSettings
            {
                name = "Default"
            };
        }
    }
}
