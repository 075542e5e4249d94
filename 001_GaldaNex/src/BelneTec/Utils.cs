using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using MiniExcel = MiniExcelLibs.MiniExcel;
using TMPro;
using UnityEngine;

namespace BelneTec
{
    /// <summary>
    /// Helpers of the charts: comparisons and rounding, text style, colours, the IVE labels and
    /// legends, and the data table.
    /// The data table is an .xlsx workbook with one sheet per cluster, named as the cluster, in
    /// the order of the clusters. A sheet holds two columns, Campo and Valore: one row for each
    /// setting of the cluster, named by its path ("Title", "BarSetting.BarSize.Depth",
    /// "Point[2].Font.Size", "IveLabel.ShowElement[0]"). A workbook without clusters keeps one
    /// empty sheet. Every write rewrites the whole workbook.
    /// Each data table call clears Error first and leaves in it the message of a failure.
    /// </summary>
    public static class Utils
    {
        public static string Error = "";

        private const string FieldColumn = "Campo";
        private const string ValueColumn = "Valore";
        private const string EmptySheet = "Foglio1";

        private static readonly Color[] Palette =
        {
            new Color(0.26f, 0.52f, 0.96f), new Color(0.92f, 0.26f, 0.21f), new Color(0.98f, 0.74f, 0.02f),
            new Color(0.20f, 0.66f, 0.33f), new Color(0.61f, 0.15f, 0.69f), new Color(0.00f, 0.74f, 0.83f),
            new Color(1.00f, 0.44f, 0.26f), new Color(0.55f, 0.76f, 0.29f),
        };
        private static int paletteIndex;

        #region Comparisons and rounding

        public static bool FloatEquals(float a, float b)
        {
            return Mathf.Abs(a - b) < 0.0001f;
        }

        public static bool Vector3Equals(Vector3 a, Vector3 b)
        {
            return FloatEquals(a.x, b.x) && FloatEquals(a.y, b.y) && FloatEquals(a.z, b.z);
        }

        /// <summary>
        /// Angles are compared on the circle, so 0 and 360 are equal.
        /// </summary>
        public static bool Vector3EqualsRotation(Vector3 a, Vector3 b)
        {
            return FloatEquals(Mathf.DeltaAngle(a.x, b.x), 0) && FloatEquals(Mathf.DeltaAngle(a.y, b.y), 0) && FloatEquals(Mathf.DeltaAngle(a.z, b.z), 0);
        }

        public static float Round(float value, int digits)
        {
            return (float)Math.Round(value, digits);
        }

        public static Vector3 Round(Vector3 value, int digits)
        {
            return new Vector3(Round(value.x, digits), Round(value.y, digits), Round(value.z, digits));
        }

        #endregion

        #region Style, colours, labels and legend

        /// <summary>
        /// Size, style and colour of the font; outline and underlay go to the text's material.
        /// </summary>
        public static void TMPstyle(TMP_Text text, Font font)
        {
            if (!text || font == null) return;
            text.fontSize = font.Size;
            text.fontStyle = font.Styles;
            text.color = font.Color;
            Material material = text.fontMaterial;
            material.SetFloat("_OutlineWidth", font.OutlineOn ? font.OutlineThickness : 0);
            material.SetColor("_OutlineColor", font.OutlineColor);
            material.SetColor("_UnderlayColor", font.UnderlayOn ? font.UnderlayColor : new Color(0, 0, 0, 0));
            material.SetFloat("_UnderlaySoftness", font.UnderlayOn ? font.UnderlaySoftness : 0);
        }

        /// <summary>
        /// The next colour of a fixed palette, for a category that has none yet.
        /// </summary>
        public static Color GetColor()
        {
            Color color = Palette[paletteIndex % Palette.Length];
            paletteIndex++;
            return color;
        }

        /// <summary>
        /// A new IVE label (a game object with ChartLabel), set from the parameters.
        /// </summary>
        public static ChartLabel AddIveLabel(ChartLabelParameter parameter)
        {
            GameObject go = new GameObject(parameter.header);
            ChartLabel label = go.AddComponent<ChartLabel>();
            label.Init(parameter);
            return label;
        }

        /// <summary>
        /// A new legend: Canvas/Rect/TitleCanvas/Title and Canvas/Rect/LegendCanvas, as ChartLegend
        /// expects, with its rows added later from the "LegendGroup" resource.
        /// </summary>
        public static ChartLegend AddLegend()
        {
            GameObject go = new GameObject("Legend");
            GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            canvas.transform.SetParent(go.transform);
            GameObject rect = new GameObject("Rect", typeof(RectTransform), typeof(UnityEngine.UI.HorizontalLayoutGroup));
            rect.transform.SetParent(canvas.transform);
            GameObject titleCanvas = new GameObject("TitleCanvas", typeof(RectTransform));
            titleCanvas.transform.SetParent(rect.transform);
            GameObject title = new GameObject("Title", typeof(RectTransform), typeof(TextMeshProUGUI));
            title.transform.SetParent(titleCanvas.transform);
            GameObject legendCanvas = new GameObject("LegendCanvas", typeof(RectTransform), typeof(UnityEngine.UI.VerticalLayoutGroup));
            legendCanvas.transform.SetParent(rect.transform);
            return go.AddComponent<ChartLegend>();
        }

        #endregion

        #region Data table

        /// <summary>
        /// A new data table for the current scene, holding only this cluster:
        /// <c>&lt;config dir&gt;/&lt;scene id&gt;.xlsx</c>, replacing any file there. The scene's
        /// chart element then names it, keeping the other chart options, and the environment is
        /// saved.
        /// </summary>
        public static void CreateDataTable(Cluster cluster)
        {
            Error = "";
            GaldaNex.Scene scene = IVE_Main.manager.GetCurrentScene();
            string file = Path.Combine(IVE_Main.IveConfigDirectory, scene.id + ".xlsx");
            try
            {
                Directory.CreateDirectory(IVE_Main.IveConfigDirectory);
                WriteSheets(file, new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>
                {
                    new KeyValuePair<string, List<KeyValuePair<string, string>>>(cluster.Name, Flatten(cluster)),
                });
            }
            catch (Exception e)
            {
                Error = "Impossibile creare la tabella dati " + file + Environment.NewLine + e.Message;
                return;
            }

            Option option = new Option();
            ChartData chartData = IVE_MainChart.ChartData;
            if (chartData != null)
                option.CopyFrom(chartData.Option);
            option.DataTable = file;

            // Il chart va dopo l'<environment>, come in Chart Add
            XElement sceneElement = IVE_Main.manager.GetSceneElement(scene.id);
            sceneElement.Element("chart")?.Remove();
            XElement environment = sceneElement.Element("environment");
            if (environment != null)
                environment.AddAfterSelf(option.GetElement());
            else
                sceneElement.AddFirst(option.GetElement());
            IVE_Main.manager.Save();
        }

        /// <summary>
        /// The clusters of the data table, one for each sheet that has rows, in sheet order. A
        /// missing file or a row that cannot be read gives no clusters and the message in Error.
        /// </summary>
        public static List<Cluster> Load(string file)
        {
            Error = "";
            List<Cluster> clusters = new List<Cluster>();
            if (!File.Exists(file))
            {
                Error = "Non trovo il file " + file;
                return clusters;
            }
            try
            {
                foreach (var sheet in ReadSheets(file))
                {
                    if (sheet.Value.Count == 0) continue;
                    clusters.Add(ToCluster(sheet.Key, sheet.Value));
                }
            }
            catch (Exception e)
            {
                Error = "Errore nella lettura della tabella dati " + file + Environment.NewLine + e.Message;
                clusters.Clear();
            }
            return clusters;
        }

        /// <summary>
        /// Writes the cluster into the sheet at <paramref name="index"/> (its position among the
        /// clusters), named as the cluster. A new cluster (<paramref name="add"/>) goes in a new
        /// sheet at that position, or last for -1; its name must not be taken.
        /// </summary>
        public static void SaveCluster(string file, int index, Cluster cluster, bool add = false)
        {
            Edit(file, sheets =>
            {
                var sheet = new KeyValuePair<string, List<KeyValuePair<string, string>>>(cluster.Name, Flatten(cluster));
                if (add)
                {
                    if (sheets.Any(x => x.Key.ToUpper() == cluster.Name.ToUpper()))
                        return "Esiste gia' un grafico di nome " + cluster.Name + " nella tabella dati";
                    if (index < 0 || index > sheets.Count)
                        sheets.Add(sheet);
                    else
                        sheets.Insert(index, sheet);
                    return "";
                }
                if (index < 0 || index >= sheets.Count)
                    return "Non trovo il grafico " + cluster.Name + " nella tabella dati";
                sheets[index] = sheet;
                return "";
            });
        }

        public static void RemoveCluster(string file, Cluster cluster)
        {
            Edit(file, sheets =>
            {
                int index = sheets.FindIndex(x => x.Key == cluster.Name);
                if (index < 0)
                    return "Non trovo il grafico " + cluster.Name + " nella tabella dati";
                sheets.RemoveAt(index);
                return "";
            });
        }

        /// <summary>
        /// Renames the sheet of a cluster, and the name written in it.
        /// </summary>
        public static void ChangeSheetName(string file, string oldName, string newName)
        {
            Edit(file, sheets =>
            {
                int index = sheets.FindIndex(x => x.Key == oldName);
                if (index < 0)
                    return "Non trovo il grafico " + oldName + " nella tabella dati";
                if (sheets.Any(x => x.Key != oldName && x.Key.ToUpper() == newName.ToUpper()))
                    return "Esiste gia' un grafico di nome " + newName + " nella tabella dati";
                Cluster cluster = ToCluster(oldName, sheets[index].Value);
                cluster.Name = newName;
                sheets[index] = new KeyValuePair<string, List<KeyValuePair<string, string>>>(newName, Flatten(cluster));
                return "";
            });
        }

        /// <summary>
        /// Writes one point of a cluster; an index past the points adds it last.
        /// </summary>
        public static void SaveInfoStand(string file, string clusterName, int index, StandPoint point)
        {
            EditPoints(file, clusterName, points =>
            {
                if (index < 0 || index >= points.Count)
                    points.Add(point);
                else
                    points[index] = point;
            });
        }

        /// <summary>
        /// Writes every point of a cluster, in this order.
        /// </summary>
        public static void SaveAllInfoStand(string file, string clusterName, List<StandPoint> points)
        {
            EditPoints(file, clusterName, stored =>
            {
                stored.Clear();
                stored.AddRange(points);
            });
        }

        public static void RemoveInfoStand(string file, string clusterName, int index)
        {
            EditPoints(file, clusterName, points =>
            {
                if (index >= 0 && index < points.Count)
                    points.RemoveAt(index);
            });
        }

        private static void EditPoints(string file, string clusterName, Action<List<StandPoint>> edit)
        {
            Edit(file, sheets =>
            {
                int index = sheets.FindIndex(x => x.Key == clusterName);
                if (index < 0)
                    return "Non trovo il grafico " + clusterName + " nella tabella dati";
                Cluster cluster = ToCluster(clusterName, sheets[index].Value);
                edit(cluster.Point);
                sheets[index] = new KeyValuePair<string, List<KeyValuePair<string, string>>>(clusterName, Flatten(cluster));
                return "";
            });
        }

        /// <summary>
        /// Reads the workbook, lets <paramref name="edit"/> change its sheets (it returns an error
        /// message, or "" to go on) and writes it back.
        /// </summary>
        private static void Edit(string file, Func<List<KeyValuePair<string, List<KeyValuePair<string, string>>>>, string> edit)
        {
            Error = "";
            if (!File.Exists(file))
            {
                Error = "Non trovo il file " + file;
                return;
            }
            try
            {
                var sheets = ReadSheets(file).Where(x => x.Value.Count > 0).ToList();
                Error = edit(sheets);
                if (Error.Length == 0)
                    WriteSheets(file, sheets);
            }
            catch (Exception e)
            {
                Error = "Errore nella scrittura della tabella dati " + file + Environment.NewLine + e.Message;
            }
        }

        private static List<KeyValuePair<string, List<KeyValuePair<string, string>>>> ReadSheets(string file)
        {
            var sheets = new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();
            foreach (string name in MiniExcel.GetSheetNames(file))
            {
                var rows = new List<KeyValuePair<string, string>>();
                foreach (object line in (IEnumerable<object>)MiniExcel.Query(file, true, name))
                {
                    var row = (IDictionary<string, object>)line;
                    row.TryGetValue(FieldColumn, out object field);
                    row.TryGetValue(ValueColumn, out object value);
                    string path = Convert.ToString(field, CultureInfo.InvariantCulture);
                    if (string.IsNullOrEmpty(path)) continue;
                    rows.Add(new KeyValuePair<string, string>(path, Convert.ToString(value, CultureInfo.InvariantCulture) ?? ""));
                }
                sheets.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(name, rows));
            }
            return sheets;
        }

        private static void WriteSheets(string file, List<KeyValuePair<string, List<KeyValuePair<string, string>>>> sheets)
        {
            var workbook = new Dictionary<string, object>();
            foreach (var sheet in sheets)
            {
                workbook[sheet.Key] = sheet.Value.Select(x => new Dictionary<string, object> { { FieldColumn, x.Key }, { ValueColumn, x.Value } }).ToList();
            }
            if (workbook.Count == 0)
            {
                workbook[EmptySheet] = new List<Dictionary<string, object>> { new Dictionary<string, object> { { FieldColumn, "" }, { ValueColumn, "" } } };
            }
            MiniExcel.SaveAs(file, workbook, overwriteFile: true);
        }

        #endregion

        #region Rows of a cluster

        private static Cluster ToCluster(string name, List<KeyValuePair<string, string>> rows)
        {
            Cluster cluster = new Cluster(name);
            foreach (var row in rows)
            {
                Assign(cluster, typeof(Cluster), row.Key.Split('.'), 0, row.Value);
            }
            cluster.Name = name;
            return cluster;
        }

        private static List<KeyValuePair<string, string>> Flatten(Cluster cluster)
        {
            var rows = new List<KeyValuePair<string, string>>();
            Flatten(cluster, "", rows);
            return rows;
        }

        /// <summary>
        /// One row for each plain value; objects and lists give their members, as path.member and
        /// path[index]. Game objects and components are left out: they are built from the rows.
        /// </summary>
        private static void Flatten(object value, string path, List<KeyValuePair<string, string>> rows)
        {
            Type type = value.GetType();
            foreach (var member in Members(type))
            {
                object child = member.Get(value);
                string childPath = path + member.Name;
                if (IsPlain(member.Type))
                {
                    rows.Add(new KeyValuePair<string, string>(childPath, ToText(child)));
                }
                else if (child is IList list)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i] == null) continue;
                        if (IsPlain(ElementType(member.Type)))
                            rows.Add(new KeyValuePair<string, string>(childPath + "[" + i + "]", ToText(list[i])));
                        else
                            Flatten(list[i], childPath + "[" + i + "].", rows);
                    }
                }
                else if (child != null)
                {
                    Flatten(child, childPath + ".", rows);
                }
            }
        }

        /// <summary>
        /// Sets the value named by path[i..] inside target (of type type, made when null) and
        /// gives target back, so a struct is written back by its owner. Unknown names are skipped.
        /// </summary>
        private static object Assign(object target, Type type, string[] path, int i, string text)
        {
            if (i == path.Length)
                return FromText(text, type);
            if (target == null)
                target = Activator.CreateInstance(type);

            string name = path[i];
            int index = -1;
            int bracket = name.IndexOf('[');
            if (bracket >= 0)
            {
                index = int.Parse(name.Substring(bracket + 1, name.Length - bracket - 2), CultureInfo.InvariantCulture);
                name = name.Substring(0, bracket);
            }

            Member member = Members(type).FirstOrDefault(x => x.Name == name);
            if (member == null)
                return target;

            object child = member.Get(target);
            if (index < 0)
            {
                child = Assign(child, member.Type, path, i + 1, text);
            }
            else if (member.Type.IsArray)
            {
                Type elementType = member.Type.GetElementType();
                Array array = (Array)child;
                if (array == null || array.Length <= index)
                {
                    Array larger = Array.CreateInstance(elementType, index + 1);
                    if (array != null)
                        Array.Copy(array, larger, array.Length);
                    array = larger;
                }
                array.SetValue(Assign(array.GetValue(index), elementType, path, i + 1, text), index);
                child = array;
            }
            else
            {
                Type elementType = ElementType(member.Type);
                IList list = (IList)(child ?? Activator.CreateInstance(member.Type));
                while (list.Count <= index)
                    list.Add(Activator.CreateInstance(elementType));
                list[index] = Assign(list[index], elementType, path, i + 1, text);
                child = list;
            }
            member.Set(target, child);
            return target;
        }

        private class Member
        {
            public string Name;
            public Type Type;
            public Func<object, object> Get;
            public Action<object, object> Set;
        }

        private static readonly Dictionary<Type, List<Member>> members = new Dictionary<Type, List<Member>>();

        /// <summary>
        /// Public fields and the public properties that can be set (even from inside), without
        /// Unity objects and lists of them.
        /// </summary>
        private static List<Member> Members(Type type)
        {
            if (members.TryGetValue(type, out var list))
                return list;
            list = new List<Member>();
            foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (f.IsInitOnly || IsUnityObject(f.FieldType)) continue;
                list.Add(new Member { Name = f.Name, Type = f.FieldType, Get = f.GetValue, Set = f.SetValue });
            }
            foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.GetIndexParameters().Length > 0 || p.GetSetMethod(true) == null || p.GetGetMethod() == null || IsUnityObject(p.PropertyType)) continue;
                list.Add(new Member { Name = p.Name, Type = p.PropertyType, Get = p.GetValue, Set = (o, v) => p.GetSetMethod(true).Invoke(o, new[] { v }) });
            }
            members[type] = list;
            return list;
        }

        private static bool IsUnityObject(Type type)
        {
            Type element = ElementType(type);
            return typeof(UnityEngine.Object).IsAssignableFrom(type) || (element != null && typeof(UnityEngine.Object).IsAssignableFrom(element));
        }

        private static Type ElementType(Type type)
        {
            if (type.IsArray) return type.GetElementType();
            if (type.IsGenericType && typeof(IList).IsAssignableFrom(type)) return type.GetGenericArguments()[0];
            return null;
        }

        private static bool IsPlain(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Uri) || type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Color);
        }

        private static string Number(float f)
        {
            return f.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Numbers in invariant form, vectors and colours as numbers joined by ';', a link as its
        /// text ("" for none).
        /// </summary>
        private static string ToText(object value)
        {
            switch (value)
            {
                case null: return "";
                case Vector2 v: return Number(v.x) + ";" + Number(v.y);
                case Vector3 v: return Number(v.x) + ";" + Number(v.y) + ";" + Number(v.z);
                case Color c: return Number(c.r) + ";" + Number(c.g) + ";" + Number(c.b) + ";" + Number(c.a);
                case Uri u: return u.OriginalString;
                case float f: return Number(f);
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        private static object FromText(string text, Type type)
        {
            if (type == typeof(string)) return text;
            if (type == typeof(Uri)) return text.Length == 0 ? null : new Uri(text, UriKind.RelativeOrAbsolute);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Color))
            {
                float[] n = text.Split(';').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                if (type == typeof(Vector2)) return new Vector2(n[0], n[1]);
                if (type == typeof(Vector3)) return new Vector3(n[0], n[1], n[2]);
                return new Color(n[0], n[1], n[2], n[3]);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
