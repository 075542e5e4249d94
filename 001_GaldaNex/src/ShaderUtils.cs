/*
 * ChangeRenderMode stores the chosen mode in the material's _Mode property. It then uses a single
 * switch to set the source and destination blend factors, depth writing, which of the three alpha
 * keywords is on (at most one), and the render queue. A null material returns at once with nothing
 * changed.
 */
using UnityEngine;

/// <summary>
/// Switches a Standard-shader material between its blend modes at run time, as the material
/// inspector does: blend factors, depth writing, keywords and render queue.
/// </summary>
public static class ShaderUtils
{
    /// <summary>
    /// The enum is cast to a number for _Mode, so the declaration order sets the stored values:
    /// Opaque 0, Cutout 1, Ghost 2, Transparent 3. Reordering the members changes what is written.
    /// </summary>
    public enum IveBlendMode
    {
        Opaque,
        Cutout,
        Ghost,
        Transparent
    }

    public static void ChangeRenderMode(Material material, IveBlendMode mode)
    {
        if (material == null)
        {
            return;
        }
        // Ghost, for example, writes 2.
        material.SetFloat("_Mode", (float)mode);
        switch (mode)
        {
            case IveBlendMode.Opaque:
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                material.SetInt("_ZWrite", 1);
                material.DisableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                // A render queue of -1 makes the material use the shader's own queue.
                material.renderQueue = -1;
                break;
            case IveBlendMode.Cutout:
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                material.SetInt("_ZWrite", 1);
                material.EnableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                // 2450 is Unity's AlphaTest queue, drawn after the opaque geometry.
                material.renderQueue = 2450;
                break;
            case IveBlendMode.Ghost:
                // Classic alpha blending: the colour is scaled by its alpha and the background by
                // one minus it.
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                material.SetInt("_ZWrite", 0);
                material.DisableKeyword("_ALPHATEST_ON");
                material.EnableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                material.renderQueue = 3000;
                break;
            case IveBlendMode.Transparent:
                // Premultiplied blending: the colour is added in full and only the background is
                // scaled by one minus alpha.
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                // Depth writing stays off in both blended modes, so surfaces behind still draw.
                material.SetInt("_ZWrite", 0);
                material.DisableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                material.renderQueue = 3000;
                break;
        }
    }
}
