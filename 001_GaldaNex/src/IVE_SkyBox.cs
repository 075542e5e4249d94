/*
 * Single scene-wide holder of named skybox materials and cubemaps. It also adjusts tint, exposure
 * and rotation on the active RenderSettings skybox, with rotation either set by calls or driven by
 * time.
 */
using System.Collections.Generic;
using UnityEngine;

public class IVE_SkyBox : MonoBehaviour
{

    public static IVE_SkyBox Instance { get; private set; }

    [System.Serializable]
    public class SkyboxMaterial
    {
        public Material material;
        public Cubemap cubemap;
    }

    public List<SkyboxMaterial> SkyboxMaterials = new List<SkyboxMaterial>();  
    
    public bool DynamicRotation;
    public float Speed = -0.2f;

    protected void Awake()
    {
        // A second instance removes only this component and leaves the first as Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        Instance = this;
    }

    public Material GetSkyboxMaterial(string value)
    {
        // Returns the first entry whose material name matches, or null when none does.
        var ret = SkyboxMaterials.Find(x => x.material.name == value);
        if (ret == null) return null;
        return ret.material;
    }
    public Cubemap GetSkyboxCubeMap(string value)
    {
        // Entries without a cubemap are skipped.
        var ret = SkyboxMaterials.Find(x => x.cubemap && x.cubemap.name == value);
        if (ret == null) return null;
        return ret.cubemap;
    }
    public void TintColor(Color color)
    {
        if (RenderSettings.skybox) RenderSettings.skybox.SetColor("_Tint", color);
    }
    public void Exposure(float value)
    {
        if (RenderSettings.skybox) RenderSettings.skybox.SetFloat("_Exposure", value);
    }
    public void Rotate(float value)
    {
        // Calls are ignored while DynamicRotation drives the rotation.
        if (!DynamicRotation && RenderSettings.skybox) RenderSettings.skybox.SetFloat("_Rotation", value);
    }

    private void FixedUpdate()
    {
        // Rotation is Time.time × Speed; at 10 s with the default -0.2, the value is -2.
        if (DynamicRotation && RenderSettings.skybox)
            RenderSettings.skybox.SetFloat("_Rotation", Time.time * Speed);
    }
}
