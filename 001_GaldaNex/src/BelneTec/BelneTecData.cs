/*
 * Holds a chart's settings and the clusters it shows. Option reads its settings from a "chart" XML
 * element, writes them back with GetElement, and can be copied and compared field by field. While
 * reading, it may move the data table file into the config directory and rewrite the element's
 * path. ChartData owns one Option, the Cluster list, the selected cluster index and a Content list
 * built from the clusters. Init binds the clusters to a scene and selects the first one,
 * InitContent fills the Content list, and Clear empties everything so the object can be loaded
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.IO;

namespace BelneTec
{
	/// <summary>
	/// Settings of one chart, kept in step with the XML written by GetElement and read by
	/// SetFromElement.
	/// </summary>
	public class Option
    {
        public bool LookAtCamera;
        /// <summary>
        /// After SetFromElement this is a resolved file path; GetElement writes it back relative to
        /// the scene manager's directory.
        /// </summary>
        public string DataTable = "";
        public int SlotNumber;
        public float SlotExtraSpace;
        public string Text3d = "";
        public GaldaNex.Place Text3dPlace = new GaldaNex.Place();
        /// <summary>
        /// Default of 2 stays in place only when the Animation element or its "time" attribute is
        /// absent; an unparsable value still overwrites it.
        /// </summary>
        public float AnimationTime = 2;

        public FadeEffect FadeEffectIn;
        public FadeEffect FadeEffectOut;
        public float FadeTimeIn;
        public float FadeTimeOut;

        /// <summary>
        /// Read from and written to the "right" attribute of the Slide element.
        /// </summary>
        public float EffectOutSlidingSpace = 3;
        /// <summary>
        /// Read from and written to the "up" attribute of the Slide element.
        /// </summary>
        public float EffectInSlidingSpace = 3;
        /// <summary>
        /// Not copied by CopyFrom and not compared by Equals, so it only reports what the last
        /// SetFromElement call did.
        /// </summary>
        public bool DataTableMoved = false;

        public List<string> Carousels = new List<string>();

        /// <summary>
        /// Returns -1 for a null element or a missing data file, 1 when the data file was moved,
        /// and 0 otherwise. Absent elements and attributes leave their fields unchanged. TryParse
        /// writes the default value on bad input, so a time of "abc" sets AnimationTime to 0 rather
        /// than keeping 2.
        /// </summary>
        public int SetFromElement(XElement chart)
        {
            if (chart == null)
                return -1;

            XElement element;
            element = chart.Element("LookAtCamera");
            if (element != null)
            {
                bool.TryParse(element.Value, out LookAtCamera);
            }
            // Reset before the DataTable check, so a chart without a DataTable element returns 0.
            DataTableMoved = false;
            element = chart.Element("DataTable");
			XAttribute attribute;
            if (element != null)
            {
                // When the file is missing, the method returns -1 here, and the Slot, Text3d,
                // Animation, Slide and Carousel sections are not read at all.
                DataTable = IVE_Main.manager.GetFullPath(element.Value);
                if (!File.Exists(DataTable))
                {
                    Engine.Message("Non trovo il file " + DataTable);
                    return -1;
                }

                // Only the last folder name of the config directory is used as the prefix test. If
                // the config directory ends in "Config" and the value is "data.csv", the file
                // moves to that directory and the element becomes "Config/data.csv". The caller's
                // XML is therefore changed in place. File.Move throws if a file already exists at
                // the target.
                string configDir = Path.GetFileName(IVE_Main.IveConfigDirectory);
                if (!element.Value.StartsWith(configDir))
                {
                    string toFolder = Path.Combine(IVE_Main.IveConfigDirectory, element.Value);
                    File.Move(DataTable, toFolder);
                    DataTable = toFolder;
                    DataTableMoved = true;
                    element.SetValue(Path.Combine(configDir, element.Value));
                }
            }

            element = chart.Element("Slot");
            if (element != null)
            {
                attribute = element.Attribute("number");
                if (attribute != null)
                {
                    int.TryParse(attribute.Value, out SlotNumber);
                }
                attribute = element.Attribute("extraspace");
                if (attribute != null)
                {
                    float.TryParse(attribute.Value, out SlotExtraSpace);
                }
            }

            element = chart.Element("Text3d");
            if (element != null)
            {
                attribute = element.Attribute("text");
                if (attribute != null)
                {
                    Text3d = attribute.Value;
                }
                attribute = element.Attribute("position");
                if (attribute != null)
                {
                    // The result is cast to a float array and indexed 0 to 2, so the attribute
                    // must yield at least three values.
                    float[] data = (float[])Engine.setting.getValFromString("Vector", attribute.Value);
                    Text3dPlace.pos = new Vector3(data[0], data[1], data[2]);
                }
                attribute = element.Attribute("rotation");
                if (attribute != null)
                {
                    float[] data = (float[])Engine.setting.getValFromString("Vector", attribute.Value);
                    Text3dPlace.rot = new Vector3(data[0], data[1], data[2]);
                }
                attribute = element.Attribute("scale");
                if (attribute != null)
                {
                    float[] data = (float[])Engine.setting.getValFromString("Vector", attribute.Value);
                    Text3dPlace.scale = new Vector3(data[0], data[1], data[2]);
                }
            }

            element = chart.Element("Animation");
            if (element != null)
            {
                attribute = element.Attribute("time");
                if (attribute != null)
                {
                    float.TryParse(attribute.Value, out AnimationTime);
                }
                attribute = element.Attribute("fadeTimeIn");
                if (attribute != null)
                {
                    float.TryParse(attribute.Value, out FadeTimeIn);
                }
                attribute = element.Attribute("fadeTimeOut");
                if (attribute != null)
                {
                    float.TryParse(attribute.Value, out FadeTimeOut);
                }

                attribute = element.Attribute("fadeEffectIn");
                if (attribute != null)
                {
                    // Matching ignores case; an unknown name sets the enum's default value.
                    Enum.TryParse(attribute.Value, true, out FadeEffectIn);
                }
                attribute = element.Attribute("fadeEffectOut");
                if (attribute != null)
                {
                    Enum.TryParse(attribute.Value, true, out FadeEffectOut);
                }
            }

            element = chart.Element("Slide");
            if (element != null)
            {
                attribute = element.Attribute("right");
                if (attribute != null)
                {
                    float.TryParse(attribute.Value, out EffectOutSlidingSpace);
                }
                attribute = element.Attribute("up");
                if (attribute != null)
                {
                    float.TryParse(attribute.Value, out EffectInSlidingSpace);
                }
            }

            // Replaced on every call, so carousels from an earlier load do not accumulate;
            // Carousel elements without an "id" are skipped.
            Carousels = new List<string>();
            foreach (XElement xElement in chart.Elements("Carousel"))
            {
                attribute = xElement.Attribute("id");
                if (attribute != null)
                {
                    Carousels.Add(attribute.Value);
                }
            }

            return DataTableMoved ? 1 : 0;
        }

        /// <summary>
        /// Builds a new element with every section present, defaults included, so its output always
        /// has the full structure SetFromElement reads. Float attributes use two decimals, so 1.237
        /// comes back as 1.24 after a round trip. Both the formatting here and the TryParse calls
        /// use the current culture.
        /// </summary>
        public XElement GetElement()
        {
            XElement chart = new XElement("chart");

            chart.Add(new XElement("LookAtCamera", LookAtCamera.ToString()));
            string dataDir = Path.GetDirectoryName(IVE_Main.IveSceneManager);
            chart.Add(new XElement("DataTable", Path.GetRelativePath(dataDir, DataTable)));

            XElement slot = new XElement("Slot");
            slot.Add(new XAttribute("number", SlotNumber.ToString()));
            slot.Add(new XAttribute("extraspace", SlotExtraSpace.ToString()));
            chart.Add(slot);

            XElement text3d = new XElement("Text3d");
            text3d.Add(new XAttribute("text", Text3d));
            text3d.Add(new XAttribute("position", Text3dPlace.pos.ToString("F2")));
            text3d.Add(new XAttribute("rotation", Text3dPlace.rot.ToString("F2")));
            text3d.Add(new XAttribute("scale", Text3dPlace.scale.ToString("F2")));
            chart.Add(text3d);

            XElement animation = new XElement("Animation");
            animation.Add(new XAttribute("time", AnimationTime.ToString("F2")));
            animation.Add(new XAttribute("fadeEffectIn", FadeEffectIn.ToString()));
            animation.Add(new XAttribute("fadeEffectOut", FadeEffectOut.ToString()));
            animation.Add(new XAttribute("fadeTimeIn", FadeTimeIn.ToString("F2")));
            animation.Add(new XAttribute("fadeTimeOut", FadeTimeOut.ToString("F2")));
            chart.Add(animation);

            XElement slide = new XElement("Slide");
            slide.Add(new XAttribute("right", EffectOutSlidingSpace.ToString("F2")));
            slide.Add(new XAttribute("up", EffectInSlidingSpace.ToString("F2")));
            chart.Add(slide);

            foreach (string s in Carousels)
            {
                XElement carousel = new XElement("Carousel");
                carousel.Add(new XAttribute("id", s));
                chart.Add(carousel);
            }

            return chart;
        }

        /// <summary>
        /// Text3dPlace is copied into this instance's own Place, and Carousels gets a new list, so
        /// later edits to either option do not reach the other. DataTableMoved is left as it is.
        /// </summary>
        public void CopyFrom(Option other)
        {
            LookAtCamera = other.LookAtCamera;

            DataTable = other.DataTable;

            SlotNumber = other.SlotNumber;

            SlotExtraSpace = other.SlotExtraSpace;

            Text3d = other.Text3d;
            Text3dPlace.CopyFrom(other.Text3dPlace);

            AnimationTime = other.AnimationTime;

            FadeEffectIn = other.FadeEffectIn;
            FadeEffectOut = other.FadeEffectOut;
            FadeTimeIn = other.FadeTimeIn;
            FadeTimeOut = other.FadeTimeOut;

            EffectOutSlidingSpace = other.EffectOutSlidingSpace;
            EffectInSlidingSpace = other.EffectInSlidingSpace;

            Carousels = new List<string>(other.Carousels);
        }


        /// <summary>
        /// Compares the same fields that CopyFrom copies; carousel ids must match in the same
        /// order.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Option other))
                return false;

            if (LookAtCamera != other.LookAtCamera)
                return false;
            if (DataTable != other.DataTable)
                return false;
            if (SlotNumber != other.SlotNumber)
                return false;
            if (SlotExtraSpace != other.SlotExtraSpace)
                return false;
            if (Text3d != other.Text3d)
                return false;
            if (!Text3dPlace.Equals(other.Text3dPlace))
                return false;
            if (AnimationTime != other.AnimationTime)
                return false;
            if (FadeEffectIn != other.FadeEffectIn)
                return false;
            if (FadeEffectOut != other.FadeEffectOut)
                return false;
            if (FadeTimeIn != other.FadeTimeIn)
                return false;
            if (FadeTimeOut != other.FadeTimeOut)
                return false;

            // Comparing counts first keeps the index loop below within range of the other list.
            if (Carousels.Count != other.Carousels.Count)
                return false;
            
            if (EffectOutSlidingSpace != other.EffectOutSlidingSpace)
                return false;
            if (EffectInSlidingSpace != other.EffectInSlidingSpace)
                return false;
            
            for (int i=0; i<Carousels.Count; i++)
            {
                if (Carousels[i] != other.Carousels[i])
                    return false;
            }

            return true;
        }



        // override object.GetHashCode
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// Runtime data of one chart: its options, its clusters, the selected cluster and the content
    /// entries built from them.
    /// </summary>
    [Serializable]
    public class ChartData
    {
        public Option Option = new Option();

        public List<Cluster> Cluster = new List<Cluster>();

        /// <summary>
        /// -1 means no cluster is selected; GetCurrentCluster and GetCurrentStands check for
        /// negative values.
        /// </summary>
        public int ClusterIndex { get; protected set; } = -1;
        public GaldaNex.Scene Scene { get; protected set; }

        /// <summary>
        /// Each cluster is cleared before the list is emptied. Option is replaced with a new
        /// object, so any reference to the old Option held elsewhere keeps its values.
        /// CurrentContent keeps its last value until InitContent runs.
        /// </summary>
        public void Clear()
        {
            foreach (var cl in Cluster)
            {
                cl.Clear();
            }
            Scene = null;
            Cluster.Clear();
            ClusterIndex = -1;
            Content.Clear();
            Option = new Option();
        }

        /// <summary>
        /// Sets the scene, then for each cluster turns sub-type indices into the target cluster's
        /// name and point title before calling that cluster's Init. Scene must be set before the
        /// parenting step, which reads Scene.Chart.
        /// </summary>
        public void Init(GaldaNex.Scene scene)
        {
            Scene = scene;

            for (int i=0; i<Cluster.Count; i++)
            {
                var cluster = Cluster[i];
                foreach (var stand in cluster.Point)
                {
                    //If this point is a subtype search the real cluster name
                    if (stand.SubType.Is())
                    {
                        if (stand.SubType.clusterIndex >= Cluster.Count)
                        {
                            Engine.Message($"SubType.clusterIndex ({stand.SubType.clusterIndex}) fuori dal range Cluster.Count ({Cluster.Count})");
                            // Leaves only the point loop, so the remaining points of this cluster
                            // stay unresolved, but the cluster's Init and parenting still run.
                            break;
                        }
                        stand.SubType.cluster = Cluster[stand.SubType.clusterIndex].Name;
                        stand.SubType.point = Cluster[stand.SubType.clusterIndex].Point[stand.SubType.pointIndex].TitleLine;
                    }
                }

                cluster.Init();

                //Setta chart come parent di tutti i cluster
                if (cluster.Go)
                {
                    // SetParent keeps the cluster's world position by default.
                    cluster.Go.transform.SetParent(Scene.Chart.transform);
                }
            }
            ClusterIndex = Cluster.Count > 0 ? 0 : -1;
        }

        /// <summary>
        /// Builds entries in this order: one per cluster; then page entries for clusters with more
        /// stands than SlotNumber; then one per sub-type, each followed by its own pages. With 7
        /// stands and SlotNumber 3, this adds "da 1 a 3", "da 4 a 6" and "da 7 a 7". With exactly 3
        /// stands, no pages are added. Page entries pass true as the first flag, and sub-type
        /// entries pass true as the second.
        /// </summary>
        public void InitContent()
        {
            Content.Clear();

            foreach (var item in Cluster)
            {
                Content.Add(new Content(item.Name, false, false, null));
            }

            if (Option.SlotNumber > 0)
            {
                foreach (var cl in Cluster)
                {
                    if (cl.Stands.Count > Option.SlotNumber && Option.SlotNumber > 0)
                    {
                        for (int i = 0; i < cl.Stands.Count; i += Option.SlotNumber)
                        {
                            int last = i + Option.SlotNumber;
                            // Clamps the last page to the stand count, so a partial page ends at
                            // the real last stand.
                            if (last > cl.Stands.Count)
                            {
                                last = cl.Stands.Count;
                            }
                            Content.Add(new Content(cl.Name + " da " + (i + 1).ToString() + " a " + last.ToString(), true, false, null));
                        }
                    }
                }
            }

            foreach (var cl in Cluster)
            {
                foreach (var stand in cl.ListOfSubType)
                {
                    Content.Add(new Content(cl.Name + " " + stand.point, false, true, stand));
                    
                    
                    var ss = cl.SubType(stand);
                    if (Option.SlotNumber > 0 && ss.Count > Option.SlotNumber && Option.SlotNumber > 0)
                    {
                        for (int i = 0; i < ss.Count; i += Option.SlotNumber)
                        {
                            int last = i + Option.SlotNumber;
                            if (last > ss.Count)
                            {
                                last = ss.Count;
                            }
                            Content.Add(new Content(cl.Name + " " + stand.point + " da " + (i + 1).ToString() + " a " + last.ToString(), true, true, stand));
                        }
                    }
                }
            }

            // The first entry is selected; with no clusters, the first carousel id is used
            // instead, and "None" when there are no carousels either.
            if (Content.Count > 0)
            {
                CurrentContent = Content[0];
            }
            else if (Option.Carousels.Count > 0)
            {
                CurrentContent = new Content(Option.Carousels[0], false, false, null);
            }
            else
            {
                CurrentContent = new Content("None", false, false, null);
            }
        }
        

        public Content CurrentContent = new Content();

        public List<Content> Content = new List<Content>();

        /// <summary>
        /// Scene must be set, since carousels are looked up by the scene's id; ids with no matching
        /// carousel are skipped.
        /// </summary>
        public void DisableAll()
        {
            foreach (var item in Cluster)
            {
                item.EnableAll(false);
            }
            foreach (string id in Option.Carousels)
            {
                var car = IVE_Main.manager.GetCarouselById(Scene.id, id);
                if (car != null)
                    car.go.SetActive(false);
            }
        }

        /// <summary>
        /// Valid indices run from 0 to Cluster.Count - 1.
        /// </summary>
        public bool IsClusterIndex(int index)
        {
            if (index < 0 || index >= Cluster.Count)
                return false;
            return true;
        }

        /// <summary>
        /// Only the upper bound is checked. -1 is accepted and deselects, and any negative value
        /// makes GetCurrentCluster return null.
        /// </summary>
        public void SetClusterIndex(int index)
        {
            if (index >= Cluster.Count)
                return;
            ClusterIndex = index;
        }

        /// <summary>
        /// Returns -1 when no cluster matches and the first match when names repeat.
        /// </summary>
        public int ClusterIndexFromName(string name)
        {
            return Cluster.FindIndex(x => x.Name == name);
        }

        public Cluster GetClusterFromName(string name)
        {
            return Cluster.Find(x => x.Name == name);
        }

        public Cluster GetCurrentCluster()
        {
            if (ClusterIndex < 0)
                return null;
            return Cluster[ClusterIndex];
        }

        /// <summary>
        /// Matches by GameObject reference.
        /// </summary>
        public Cluster GetClusterFromGameObject(GameObject go)
        {
            return Cluster.Find(x => x.Go == go);
        }


        /// <summary>
        /// Returns a new empty list when no cluster is selected.
        /// </summary>
        public List<InfoStand> GetCurrentStands()
        {
            if (ClusterIndex < 0)
                return new List<InfoStand>();
            return Cluster[ClusterIndex].Stands;
        }

        /// <summary>
        /// Keeps only Standard clusters, in list order.
        /// </summary>
        public List<Cluster> GetInfostandCluster()
        {
            var list = new List<Cluster>();
            foreach (var cl in Cluster)
            {
                if (cl.Type == ClusterType.Standard)
                    list.Add(cl);
            }
            return list;
        }

        /// <summary>
        /// Keeps only each cluster's Y rotation, with X and Z set to zero. Unlike Init, this does
        /// not check Go, so every cluster must have one.
        /// </summary>
        public void Rotate()
        {
            foreach (var cl in Cluster)
            {
                cl.Go.transform.rotation = Quaternion.Euler(0, cl.Rotation.y, 0);
            }
        }

        /// <summary>
        /// Delegates to each cluster; the selection and content are left unchanged.
        /// </summary>
        public void ResetScore()
        {
            foreach (var cl in Cluster)
            {
                cl.ResetScore();
            }
        }
    }

}
