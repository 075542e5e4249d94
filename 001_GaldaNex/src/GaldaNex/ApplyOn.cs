/*
 * Lays a texture on one material slot of another scene object. The target comes from
 * objectToApplyPath through FindObject, or is given directly by Initialize. ApplyOnObject puts a
 * fresh copy of the object's own material into the slot and remembers the original in
 * originalMaterial. UpdateProperties then writes shader, texture, tiling, flip, offset and colour
 * onto that copy, and RemoveFromObject puts the remembered material back. The Update methods
 * change one setting and push it to the applied copy. GetApplyOnAttributes, SetFromElement,
 * CopyApplyOnFrom and ApplyOnEquals save, load, copy and compare the settings for subclasses that
 * supply ApplyTexture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using UnityEngine;

namespace GaldaNex
{
    /// <summary>
    /// Shows a texture (an image or a movie frame) on a material of another object of the scene:
    /// the object path, the material index, the shader and how the texture is laid on it. The
    /// object's own material is kept and put back by RemoveFromObject.
    /// </summary>
    [Serializable]
    public class ApplyOn
    {
        public bool applyOnObject;
        /// <summary>
        /// With an empty path, FindObject returns false without searching the scene.
        /// </summary>
        public string objectToApplyPath = "";
        /// <summary>
        /// ApplyOnObject clamps this into the renderer's range. Elsewhere, an out-of-range index
        /// makes CurrentObjectMaterial null.
        /// </summary>
        public int materialIndex;
        /// <summary>
        /// While the name is the default one, UpdateProperties keeps the copied material's own
        /// shader.
        /// </summary>
        public string shaderName = IVE_ApplyOn.DefaultApplyOnShader;
        public bool flipHorizontal;
        public bool flipVertical;
        /// <summary>
        /// A flip negates the matching tile component: tile (2, 1) with flipHorizontal becomes a
        /// texture scale of (-2, 1).
        /// </summary>
        public Vector2 tile = Vector2.one;
        public Vector2 offset = Vector2.zero;
        public Color materialColor = Color.white;
        /// <summary>
        /// The object found at objectToApplyPath and the item object that holds it.
        /// </summary>
        public GameObject objectToApply;
        /// <summary>
        /// FindObject sets this to the parent given by the scene lookup, or to the object itself
        /// when there is none. Initialize sets it to the transform's root instead.
        /// </summary>
        public GameObject objectToApplyRoot;
        public Renderer ObjectRenderer;
        /// <summary>
        /// The material now at materialIndex of the object: the copy showing the texture while it
        /// is applied, the object's own material otherwise.
        /// </summary>
        public Material CurrentObjectMaterial
        {
            get
            {
                // Unity's bool conversion treats a destroyed renderer as missing, just like null.
                if (!ObjectRenderer)
                {
                    return null;
                }
                var materials = ObjectRenderer.sharedMaterials;
                // An index outside the slots, such as 3 on a renderer with 2 materials, gives null
                // instead of throwing.
                return materialIndex >= 0 && materialIndex < materials.Length ? materials[materialIndex] : null;
            }
        }
        /// <summary>
        /// True from ApplyOnObject until RemoveFromObject. It decides whether originalMaterial is
        /// taken afresh.
        /// </summary>
        public bool IsApplied { get; protected set; }
        public int NumMaterials => ObjectRenderer ? ObjectRenderer.sharedMaterials.Length : 0;

        /// <summary>
        /// Saved on the first ApplyOnObject only, so a reapply never records its own copy as the
        /// original.
        /// </summary>
        private Material originalMaterial;

        /// <summary>
        /// The texture laid on the object.
        /// </summary>
        protected virtual Texture ApplyTexture => null;

        public bool IsAppliedOn(string root)
        {
            // Leading slashes or backslashes are dropped and case is ignored: path "/Room/Table"
            // matches root "room". This returns false whenever applyOnObject is off.
            return applyOnObject && objectToApplyPath.TrimStart('/', '\\').StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Looks up the object and renderer at objectToApplyPath in the scene.
        /// </summary>
        protected bool FindObject(Scene scene, string itemId)
        {
            // Clearing first means a failed lookup leaves no stale object or renderer behind.
            objectToApply = objectToApplyRoot = null;
            ObjectRenderer = null;
            if (scene == null || string.IsNullOrEmpty(objectToApplyPath))
            {
                return false;
            }
            var go = scene.Find(objectToApplyPath, out GameObject parent, out _);
            if (!go)
            {
                Engine.ShowError($"Could not find GameObject {objectToApplyPath} in Scene {scene.id}");
                return false;
            }
            objectToApply = go;
            objectToApplyRoot = parent ? parent : go;
            // The result converts to bool through Unity's object operator, so this returns true
            // only when a renderer was found.
            ObjectRenderer = scene.FindRenderer(go, objectToApplyPath);
            return ObjectRenderer;
        }

        /// <summary>
        /// Sets the object and renderer chosen by the user.
        /// </summary>
        public void Initialize(GameObject obj, Renderer renderer)
        {
            objectToApply = obj;
            // transform.root is the top of the whole hierarchy, which can differ from the parent
            // that FindObject uses.
            objectToApplyRoot = obj ? obj.transform.root.gameObject : null;
            ObjectRenderer = renderer;
        }

        public bool ItIsMe(GameObject obj, string path)
        {
            // Matches only while applied, on the same object and with the exact same path text.
            return IsApplied && objectToApply == obj && objectToApplyPath == path;
        }

        /// <summary>
        /// Replaces the material at materialIndex with a copy that shows the texture.
        /// </summary>
        public void ApplyOnObject()
        {
            if (!ObjectRenderer)
            {
                return;
            }
            var materials = ObjectRenderer.sharedMaterials;
            if (materials.Length == 0)
            {
                return;
            }
            // For example, index 5 on a renderer with 3 slots becomes 2, and a negative index
            // becomes 0.
            materialIndex = Mathf.Clamp(materialIndex, 0, materials.Length - 1);
            if (!IsApplied)
            {
                // Taking the original only when not yet applied keeps a reapply from saving the
                // previous copy as the original.
                originalMaterial = materials[materialIndex];
            }
            // Every call makes a new copy from the original, so the changes below touch the copy
            // and not the original. Without an original, a Standard-shader material is used.
            materials[materialIndex] = originalMaterial ? new Material(originalMaterial) : new Material(Shader.Find("Standard"));
            // sharedMaterials hands back a copy of the array, so the edited array has to be
            // assigned back to take effect.
            ObjectRenderer.sharedMaterials = materials;
            IsApplied = true;
            // This runs after IsApplied is set, because UpdateProperties does nothing while not
            // applied.
            UpdateProperties();
        }

        /// <summary>
        /// Puts the object's own material back.
        /// </summary>
        public void RemoveFromObject()
        {
            if (IsApplied && ObjectRenderer)
            {
                var materials = ObjectRenderer.sharedMaterials;
                // If the slot no longer exists, nothing is written back, but IsApplied still
                // becomes false.
                if (materialIndex < materials.Length)
                {
                    materials[materialIndex] = originalMaterial;
                    ObjectRenderer.sharedMaterials = materials;
                }
            }
            // Cleared even without a renderer, so the next ApplyOnObject saves a fresh original.
            IsApplied = false;
        }

        protected void UpdateProperties()
        {
            var material = CurrentObjectMaterial;
            if (!IsApplied || material == null)
            {
                return;
            }
            // Only a non-default name is looked up. If no shader is found, the current one stays,
            // while StandardFade also switches the blend mode to Ghost.
            if (shaderName != IVE_ApplyOn.DefaultApplyOnShader && IVE_ApplyOn.Instance != null)
            {
                var shader = IVE_ApplyOn.Instance.FindShader(shaderName);
                if (shader != null)
                {
                    material.shader = shader;
                }
                if (shaderName == IVE_ApplyOn.StandardFade)
                {
                    ShaderUtils.ChangeRenderMode(material, ShaderUtils.IveBlendMode.Ghost);
                }
            }
            material.mainTexture = ApplyTexture;
            material.mainTextureScale = new Vector2(flipHorizontal ? -tile.x : tile.x, flipVertical ? -tile.y : tile.y);
            material.mainTextureOffset = offset;
            material.color = materialColor;
        }

        public void UpdateMaterialIndex(int value)
        {
            bool applied = IsApplied;
            // Removing first restores the old slot before the index moves. The new slot gets a
            // copy only if the material was applied before.
            RemoveFromObject();
            materialIndex = value;
            if (applied)
            {
                ApplyOnObject();
            }
        }

        public void UpdateMaterial(string value)
        {
            // Reapplying makes a new copy from the original, so a new shader starts from the
            // object's own material, and switching back to the default name restores the original
            // shader.
            shaderName = value;
            if (IsApplied)
            {
                ApplyOnObject();
            }
        }

        public void UpdateHorizontalFlip(bool value)
        {
            flipHorizontal = value;
            // This affects the material only while applied; otherwise the value is just stored for
            // the next ApplyOnObject.
            UpdateProperties();
        }

        public void UpdateVerticalFlip(bool value)
        {
            flipVertical = value;
            UpdateProperties();
        }

        public void UpdateTile(Vector2 value)
        {
            tile = value;
            UpdateProperties();
        }

        public void UpdateOffset(Vector2 value)
        {
            offset = value;
            UpdateProperties();
        }

        public void UpdateMaterialColor(Color value)
        {
            materialColor = value;
            UpdateProperties();
        }

        /// <summary>
        /// Attributes of the apply-on settings, written beside those of the image or movie.
        /// </summary>
        protected List<XAttribute> GetApplyOnAttributes()
        {
            // Vectors and the colour are written with three decimals: tile (1, 1) is stored as
            // "(1.000, 1.000)".
            return new List<XAttribute>
            {
                new XAttribute("applyOnObject", applyOnObject),
                new XAttribute("objectToApply", objectToApplyPath ?? ""),
                new XAttribute("materialIndex", materialIndex),
                new XAttribute("shader", shaderName ?? ""),
                new XAttribute("flipHorizontal", flipHorizontal),
                new XAttribute("flipVertical", flipVertical),
                new XAttribute("tile", tile.ToString("F3")),
                new XAttribute("offset", offset.ToString("F3")),
                new XAttribute("materialColor", materialColor.ToString("F3")),
            };
        }

        /// <summary>
        /// Reads the attributes written by GetApplyOnAttributes; the missing ones keep their value.
        /// </summary>
        public virtual void SetFromElement(XElement element)
        {
            var a = element.Attribute("applyOnObject");
            if (a != null) applyOnObject = SettingManager.ConvertToBool(a.Value);
            a = element.Attribute("objectToApply");
            if (a != null) objectToApplyPath = a.Value;
            a = element.Attribute("materialIndex");
            if (a != null) materialIndex = SettingManager.ConvertToInt(a.Value);
            a = element.Attribute("shader");
            if (a != null) shaderName = a.Value;
            a = element.Attribute("flipHorizontal");
            if (a != null) flipHorizontal = SettingManager.ConvertToBool(a.Value);
            a = element.Attribute("flipVertical");
            if (a != null) flipVertical = SettingManager.ConvertToBool(a.Value);
            a = element.Attribute("tile");
            if (a != null) tile = ReadVector2(a.Value, tile);
            a = element.Attribute("offset");
            if (a != null) offset = ReadVector2(a.Value, offset);
            a = element.Attribute("materialColor");
            if (a != null)
            {
                // A colour with fewer than four numbers keeps the current colour.
                float[] v = (float[])Engine.setting.getValFromString("Vector", a.Value);
                if (v != null && v.Length >= 4) materialColor = new Color(v[0], v[1], v[2], v[3]);
            }
        }

        private static Vector2 ReadVector2(string s, Vector2 value)
        {
            float[] v = (float[])Engine.setting.getValFromString("Vector", s);
            // With fewer than two numbers, the value passed in is returned, which is the current
            // one.
            return v != null && v.Length >= 2 ? new Vector2(v[0], v[1]) : value;
        }

        protected void CopyApplyOnFrom(ApplyOn other)
        {
            applyOnObject = other.applyOnObject;
            objectToApplyPath = other.objectToApplyPath;
            materialIndex = other.materialIndex;
            shaderName = other.shaderName;
            flipHorizontal = other.flipHorizontal;
            flipVertical = other.flipVertical;
            tile = other.tile;
            offset = other.offset;
            materialColor = other.materialColor;
            // The found object and renderer are shared, but IsApplied and originalMaterial are not
            // copied, so the copy starts out not applied.
            objectToApply = other.objectToApply;
            objectToApplyRoot = other.objectToApplyRoot;
            ObjectRenderer = other.ObjectRenderer;
        }

        protected bool ApplyOnEquals(ApplyOn other)
        {
            // Only the saved settings are compared, not the found object, renderer or applied
            // state. Tile, offset and colour use Unity's == operators, which allow tiny
            // differences.
            return applyOnObject == other.applyOnObject && objectToApplyPath == other.objectToApplyPath &&
                materialIndex == other.materialIndex && shaderName == other.shaderName &&
                flipHorizontal == other.flipHorizontal && flipVertical == other.flipVertical &&
                tile == other.tile && offset == other.offset && materialColor == other.materialColor;
        }
    }
}
