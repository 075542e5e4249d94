/*
 * Keeps lighting-related scene settings in plain fields that round-trip through XML elements and
 * can be pushed to or pulled from live Unity objects. IVE_Light holds one light's parameters. Its
 * property setters write through to the attached GameObject's Light when one exists, while
 * SetFromElement and CopyFrom change only fields, so SetLight or Reset must run afterwards to
 * apply them. IVE_ImportedLight refers by path to a Light already in a scene, switches it on or
 * off and shows an icon for it. SeaSimulation shows or hides a Crest ocean and, when it is on,
 * enables and repositions boat alignment components on scene objects.
 */
namespace GaldaNex
{
    using System;
    using System.Xml.Linq;
    using UnityEngine;

    [Serializable]
    public class IVE_Light
    {
        /// <summary>
        /// Renaming also renames the GameObject, and this setter is the only place the name reaches
        /// Unity; SetLight does not rename it.
        /// </summary>
        public string Name
        {
            get => name;
            set
            {
                name = value;
                if (go) go.name = value;
            }
        }

        /// <summary>
        /// Like the other Light-backed properties, the field is always updated, but the change
        /// reaches the Light component only when go exists and carries one; otherwise it waits for
        /// the next SetLight.
        /// </summary>
        public bool Active
        {
            get => active;
            set
            {
                active = value;
                Light lgt = go ? go.GetComponent<Light>() : null;
                if (lgt) lgt.enabled = value;
            }
        }

        public LightType Type
        {
            get => type;
            set
            {
                type = value;
                Light lgt = go ? go.GetComponent<Light>() : null;
                if (lgt) lgt.type = value;
            }
        }

        /// <summary>
        /// Position and Rotation act on the GameObject's transform rather than on the Light, in
        /// world space, with rotation as Euler angles in degrees.
        /// </summary>
        public Vector3 Position
        {
            get => position;
            set
            {
                position = value;
                if (go) go.transform.position = value;
            }
        }

        public Vector3 Rotation
        {
            get => rotation;
            set
            {
                rotation = value;
                if (go) go.transform.eulerAngles = value;
            }
        }

        public float Intensity
        {
            get => intensity;
            set
            {
                intensity = value;
                Light lgt = go ? go.GetComponent<Light>() : null;
                if (lgt) lgt.intensity = value;
            }
        }

        public Color Color
        {
            get => color;
            set
            {
                color = value;
                Light lgt = go ? go.GetComponent<Light>() : null;
                if (lgt) lgt.color = value;
            }
        }

        public LightShadows ShadowType
        {
            get => shadowType;
            set
            {
                shadowType = value;
                Light lgt = go ? go.GetComponent<Light>() : null;
                if (lgt) lgt.shadows = value;
            }
        }

        public float ShadowStrength
        {
            get => shadowStrength;
            set
            {
                shadowStrength = value;
                Light lgt = go ? go.GetComponent<Light>() : null;
                if (lgt) lgt.shadowStrength = value;
            }
        }

        public int CullingMask
        {
            get => cullingMask;
            set
            {
                cullingMask = value;
                Light lgt = go ? go.GetComponent<Light>() : null;
                if (lgt) lgt.cullingMask = value;
            }
        }

        public float Range
        {
            get => range;
            set
            {
                range = value;
                Light lgt = go ? go.GetComponent<Light>() : null;
                if (lgt) lgt.range = value;
            }
        }

        public float SpotAngle
        {
            get => spotAngle;
            set
            {
                spotAngle = value;
                Light lgt = go ? go.GetComponent<Light>() : null;
                if (lgt) lgt.spotAngle = value;
            }
        }

        /// <summary>
        /// Defaults describe an inactive directional light named "Light", tilted 50 and -30
        /// degrees, with soft shadows at half strength; a cullingMask of -1 has every bit set, so
        /// all layers are lit.
        /// </summary>
        string name = "Light";
        bool active;
        LightType type = LightType.Directional;
        Vector3 rotation = new Vector3(50, -30, 0);
        Vector3 position = Vector3.zero;
        float intensity = 1;
        Color color = Color.white;
        LightShadows shadowType = LightShadows.Soft;
        float shadowStrength = 0.5f;
        int cullingMask = -1;
        float range = 10;
        float spotAngle = 30;
        /// <summary>
        /// Scene object this instance mirrors; it may be null, in which case setters and SetLight
        /// touch only fields.
        /// </summary>
        public GameObject go;

        public IVE_Light() { }

        /// <summary>
        /// Settings are read first so the new GameObject is created with the stored name; it is
        /// then parented, given a Light, and every field is pushed onto it. A null element leaves
        /// all defaults.
        /// </summary>
        public IVE_Light(XElement xe, Transform parent)
        {
            SetFromElement(xe);
            go = new GameObject(name);
            go.transform.SetParent(parent);
            go.AddComponent<Light>();
            SetLight();
        }

        /// <summary>
        /// Reapplies the stored fields, discarding edits made directly on the Light component;
        /// SetFromLight works in the opposite direction.
        /// </summary>
        public void Reset()
        {
            SetLight();
        }

        /// <summary>
        /// Intensity and shadowStrength use two decimals in invariant culture, so 1 becomes "1.00".
        /// Position and range are written only for Spot and Point lights, and spotAngle only for
        /// Spot, so a directional light's position is not saved and reloads as the zero default.
        /// </summary>
        public XElement GetElement()
        {
            XElement element = new XElement("light");
            element.Add(new XAttribute("name", Name));
            element.Add(new XAttribute("active", active.ToString()));
            element.Add(new XAttribute("type", type));
            element.Add(new XAttribute("color", color.ToString("F3")));
            element.Add(new XAttribute("rotation", rotation.ToString("F2")));
            element.Add(new XAttribute("intensity", intensity.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)));
            element.Add(new XAttribute("shadowType", shadowType.ToString()));
            element.Add(new XAttribute("shadowStrength", shadowStrength.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)));
            element.Add(new XAttribute("cullingMask", cullingMask));

            if (type == LightType.Spot)
            {
                element.Add(new XAttribute("position", position.ToString("F2")));
                element.Add(new XAttribute("range", range));
                element.Add(new XAttribute("spotAngle", spotAngle));
            }

            if (type == LightType.Point)
            {
                element.Add(new XAttribute("position", position.ToString("F2")));
                element.Add(new XAttribute("range", range));
            }

            return element;
        }

        /// <summary>
        /// Each attribute is optional, and a missing one keeps the current field value; enum text
        /// that fails TryParse is also ignored. Only fields change, and go is left untouched.
        /// </summary>
        public void SetFromElement(XElement element)
        {
            if (element == null) return;

            XAttribute att = element.Attribute("name");
            if (att != null) name = att.Value;

            att = element.Attribute("active");
            if (att != null) active = SettingManager.ConvertToBool(att.Value);

            att = element.Attribute("type");
            if (att != null && Enum.TryParse(att.Value, out LightType lgtType)) type = lgtType;

            att = element.Attribute("color");
            if (att != null)
            {
                // Only the first three parsed values are used, so the alpha that Color.ToString
                // writes is dropped and the loaded color always has alpha 1.
                float[] v = (float[])Engine.setting.getValFromString("Vector", att.Value);
                color = new Color(v[0], v[1], v[2]);
            }

            att = element.Attribute("position");
            if (att != null)
            {
                float[] v = (float[])Engine.setting.getValFromString("Vector", att.Value);
                position = new Vector3(v[0], v[1], v[2]);
            }

            att = element.Attribute("rotation");
            if (att != null)
            {
                float[] v = (float[])Engine.setting.getValFromString("Vector", att.Value);
                rotation = new Vector3(v[0], v[1], v[2]);
            }

            att = element.Attribute("intensity");
            if (att != null) intensity = SettingManager.ConvertToFloat(att.Value);

            att = element.Attribute("shadowType");
            if (att != null && Enum.TryParse(att.Value, out LightShadows lgtShadow)) shadowType = lgtShadow;

            att = element.Attribute("shadowStrength");
            if (att != null) shadowStrength = SettingManager.ConvertToFloat(att.Value);

            att = element.Attribute("cullingMask");
            if (att != null) cullingMask = SettingManager.ConvertToInt(att.Value);

            att = element.Attribute("range");
            if (att != null) range = SettingManager.ConvertToFloat(att.Value);

            att = element.Attribute("spotAngle");
            if (att != null) spotAngle = SettingManager.ConvertToFloat(att.Value);
        }

        /// <summary>
        /// Pulls the live component's values back into the fields, reading position and rotation
        /// from the transform in world space. The name is not read, and nothing changes when go or
        /// its Light is missing.
        /// </summary>
        public void SetFromLight()
        {
            Light lgt = go ? go.GetComponent<Light>() : null;
            if (lgt == null) return;
            active = lgt.enabled;
            intensity = lgt.intensity;
            color = lgt.color;
            position = lgt.transform.position;
            rotation = lgt.transform.eulerAngles;
            shadowType = lgt.shadows;
            shadowStrength = lgt.shadowStrength;
            type = lgt.type;
            cullingMask = lgt.cullingMask;
            range = lgt.range;
            spotAngle = lgt.spotAngle;
        }

        /// <summary>
        /// Writes every field, including position for directional lights, whose stored position is
        /// otherwise not saved.
        /// </summary>
        public void SetLight()
        {
            if (go == null) return;
            Light lgt = go.GetComponent<Light>();
            if (lgt == null) return;
            lgt.enabled = active;
            lgt.intensity = intensity;
            lgt.color = color;
            lgt.transform.position = position;
            lgt.transform.eulerAngles = rotation;
            lgt.shadows = shadowType;
            lgt.shadowStrength = shadowStrength;
            lgt.type = type;
            lgt.cullingMask = cullingMask;
            lgt.range = range;
            lgt.spotAngle = spotAngle;
        }

        /// <summary>
        /// Copies the go reference as well, so both instances then drive the same GameObject; the
        /// values are not applied to the Light until SetLight runs.
        /// </summary>
        public void CopyFrom(IVE_Light other)
        {
            name = other.name;
            active = other.active;
            intensity = other.intensity;
            color = other.color;
            position = other.position;
            rotation = other.rotation;
            shadowType = other.shadowType;
            shadowStrength = other.shadowStrength;
            type = other.type;
            cullingMask = other.cullingMask;
            range = other.range;
            spotAngle = other.spotAngle;
            go = other.go;
        }

        /// <summary>
        /// Compares stored settings field by field, with floats compared exactly and position and
        /// rotation compared through Vector3EqualsRotation; go is not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            IVE_Light other = obj as IVE_Light;
            if (other == null) return false;

            if (name != other.name ||
                active != other.active ||
                intensity != other.intensity ||
                shadowStrength != other.shadowStrength ||
                shadowType != other.shadowType ||
                !BelneTec.Utils.Vector3EqualsRotation(position, other.position) ||
                !BelneTec.Utils.Vector3EqualsRotation(rotation, other.rotation) ||
                color != other.color ||
                type != other.type ||
                cullingMask != other.cullingMask ||
                range != other.range ||
                spotAngle != other.spotAngle) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// Holds only a scene path and an on/off flag for a Light that already exists in a scene; the
    /// Light and its icon are resolved at runtime by Init.
    /// </summary>
    [Serializable]
    public class IVE_ImportedLight
    {
        public string path;
        public bool active;

        /// <summary>
        /// Last segment of the path; for example "Lights/Sun" gives "Sun".
        /// </summary>
        public string Name { get { return System.IO.Path.GetFileName(path); } }
        public Light light;
        public IVE_LightIcon icon;

        public IVE_ImportedLight() { }

        public IVE_ImportedLight(string path, bool active)
        {
            this.path = path;
            this.active = active;
        }

        /// <summary>
        /// Looks up the object under the "Object3D" prefix followed by the path. If nothing is
        /// found, light and icon stay unset. Otherwise the icon is created from the prefab in the
        /// same folder as the light, at the light's position, and labelled with the name and light
        /// type.
        /// </summary>
        public void Init(SceneBase scene, GameObject prefab)
        {
            GameObject go = scene.Find("Object3D" + path, out GameObject folder, out string goName);
            if (!go) return;

            light = go.GetComponent<Light>();

            GameObject iconGO = GameObject.Instantiate(prefab);
            iconGO.name = Name;
            iconGO.transform.SetParent(folder.transform);
            iconGO.transform.position = light.transform.position;
            icon = iconGO.GetComponent<IVE_LightIcon>();
            icon.Text($"{Name} - Type:{light.type}");
            // Applies the active flag to the Light and the icon, then hides the icon until
            // EnableIcon(true) is called.
            Update();
            EnableIcon(false);
        }
        /// <summary>
        /// Returns without doing anything until Init has found a Light; the icon's on or off state
        /// follows the same flag as Light.enabled.
        /// </summary>
        public void Update()
        {
            if (light == null) return;

            light.enabled = active;
            if (icon == null) return;
            if (active)
                icon.On();
            else
                icon.Off();
        }

        public void Update(bool mode)
        {
            active = mode;
            Update();
        }

        /// <summary>
        /// Expects Init to have created the icon.
        /// </summary>
        public void EnableIcon(bool mode)
        {
            icon.gameObject.SetActive(mode);
        }

        /// <summary>
        /// A null element or missing attributes leave path null and the light inactive.
        /// </summary>
        public IVE_ImportedLight(XElement element)
        {
            if (element == null) return;

            XAttribute att = element.Attribute("path");
            if (att != null) path = att.Value;

            att = element.Attribute("active");
            if (att != null) active = SettingManager.ConvertToBool(att.Value);
        }

        /// <summary>
        /// Uses the same "light" tag as IVE_Light but writes only path and active.
        /// </summary>
        public XElement GetElement()
        {
            XElement element = new XElement("light");
            element.Add(new XAttribute("path", path));
            element.Add(new XAttribute("active", active));
            return element;
        }

        /// <summary>
        /// Shares the light and icon references and does not call Update, so the Light keeps its
        /// current state until Update runs.
        /// </summary>
        public void CopyFrom(IVE_ImportedLight other)
        {
            path = other.path;
            active = other.active;
            light = other.light;
            icon = other.icon;
        }

        /// <summary>
        /// Only path and active are compared; the resolved Light and icon are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            IVE_ImportedLight other = obj as IVE_ImportedLight;
            if (other == null) return false;

            if (path != other.path || active != other.active) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    [Serializable]
    public class SeaSimulation
    {
        public bool Active;

        /// <summary>
        /// Caches the ocean components on the given transform and applies the current flag; Reset
        /// depends on OceanRenderer, so Init must run first.
        /// </summary>
        public void Init(Transform t)
        {
            OceanRenderer = t.GetComponent<Crest.OceanRenderer>();
            ShapeFFT = t.GetComponent<Crest.ShapeFFT>();
            Reset();
        }

        /// <summary>
        /// When inactive, this hides the ocean and stops, leaving any boat alignment components as
        /// they are. When active, every child Rigidbody in each scene object that also has a
        /// BoatAlignNormal gets it enabled and is moved to the object's stored place at water
        /// height, so a place of (12, 3, -4) becomes (12, 0, -4).
        /// </summary>
        public void Reset()
        {
            OceanRenderer.gameObject.SetActive(Active);
            if (!Active) return;
            foreach (var ch in IVE_Main.manager.GetCurrentScene().object3dList)
            {
                foreach (var rb in ch.go.GetComponentsInChildren<Rigidbody>())
                {
                    BoatAlignNormal align;
                    if (rb.gameObject.TryGetComponent<BoatAlignNormal>(out align))
                    {
                        align.enabled = true;
                        align.transform.position = new Vector3(ch.place.pos.x, 0, ch.place.pos.z);
                    }
                }
            }
        }

        public Crest.OceanRenderer OceanRenderer;
        public Crest.ShapeFFT ShapeFFT;

        /// <summary>
        /// Saves only the on/off flag; the ocean components are found again by Init.
        /// </summary>
        public XElement GetElement()
        {
            XElement element = new XElement("SeaSimulation");
            element.Add(new XAttribute("active", Active));
            return element;
        }

        /// <summary>
        /// A missing attribute keeps the current flag, and the ocean is not updated until Reset
        /// runs.
        /// </summary>
        public void SetFromElement(XElement element)
        {
            if (element == null) return;

            XAttribute attActive = element.Attribute("active");
            if (attActive != null) Active = SettingManager.ConvertToBool(attActive.Value);
        }

        /// <summary>
        /// Copies only the flag, leaving this instance's cached components and the ocean's
        /// visibility unchanged.
        /// </summary>
        public void CopyFrom(SeaSimulation other)
        {
            Active = other.Active;
        }

        public override bool Equals(object obj)
        {
            SeaSimulation other = obj as SeaSimulation;
            if (other == null) return false;
            if (Active != other.Active) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
