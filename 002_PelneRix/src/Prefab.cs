/*
 * Editor helpers that recenter a GameObject's pivot, fit box, sphere, capsule or combined-mesh
 * colliders to its geometry, and save it as a prefab asset. The fitting steps take their box from
 * CalculateBoundingBox, which measures the root at the origin with no rotation by merging
 * per-object world-space vertex boxes. The primitive collider helpers divide that box by
 * lossyScale to get collider units. Each helper first destroys an existing collider of the same
 * type, and saved assets are named after the GameObject.
 */
using UnityEditor;
using UnityEngine;
using System.IO;
using System;

namespace PelneRix
{
    public static class Prefab
    {
        public static void LocalAssetBundleList()
        {
            var cartelle = AssetDatabase.FindAssets("t:prefab");

            foreach (string prefab in cartelle)
            {
                AssetImporter asset = AssetImporter.GetAtPath(AssetDatabase.GUIDToAssetPath(prefab));
            }
        }
        /// <summary>
        /// Wraps go in a new parent named like it, so that the geometry is centered on the parent's
        /// origin, and returns that parent.
        /// </summary>
        public static GameObject PivotCenter(GameObject go)
        {
            // sposta 0 dell'oggetto corrente
            go.transform.position = Vector3.zero;

            // itera all'interno del gameOObject per determinare il bounding box
            Bounds B = CalculateBoundingBox(go, true);

            //Crea l'oggetto Parent e ci sposta il centro del bounding box
            GameObject parent = new GameObject(go.name);
            // Assigning transform.parent keeps go's world position. With a box center of (1,2,0),
            // go's local position becomes (-1,-2,0), and moving the parent to the origin then
            // centers the geometry there.
            parent.transform.position = B.center;

            // Attacca l'oggetto nel parent
            go.transform.parent = parent.transform;

            // Infine sposta il Parent a 0
            parent.transform.position = Vector3.zero;

            return parent; // ritorna il parent
        }

        /// <summary>
        /// Fits the collider to the box measured with go at the origin and unrotated. Dividing by
        /// lossyScale gives local units, e.g. a world size (2,4,2) under scale (2,2,2) becomes
        /// (1,2,1). Abs keeps sizes positive under negative scale.
        /// </summary>
        public static void AddBoxCollider(GameObject go)
        {
            UnityEngine.Object.DestroyImmediate(go.GetComponent<BoxCollider>());
            Bounds B = CalculateBoundingBox(go, true);
            BoxCollider BC = go.AddComponent<BoxCollider>();
            Vector3 s = go.transform.lossyScale;
            BC.center = new Vector3(B.center.x / s.x, B.center.y / s.y, B.center.z / s.z);
            BC.size = new Vector3(Mathf.Abs(B.size.x / s.x), Mathf.Abs(B.size.y / s.y), Mathf.Abs(B.size.z / s.z));
        }

        /// <summary>
        /// The radius is half the diagonal of the scaled-back box, so the sphere encloses all of
        /// it. A box of size (2,2,1) has diagonal 3 and gets radius 1.5.
        /// </summary>
        public static void AddSphereCollider(GameObject go)
        {
            UnityEngine.Object.DestroyImmediate(go.GetComponent<SphereCollider>());
            Bounds B = CalculateBoundingBox(go, true);
            Vector3 s = go.transform.lossyScale;
            B = new Bounds(new Vector3(B.center.x / s.x, B.center.y / s.y, B.center.z / s.z), new Vector3(Mathf.Abs(B.size.x / s.x), Mathf.Abs(B.size.y / s.y), Mathf.Abs(B.size.z / s.z)));
            SphereCollider SC = go.AddComponent<SphereCollider>();
            SC.center = B.center;
            SC.radius = B.size.magnitude / 2;
        }

        /// <summary>
        /// Lays the capsule along the strictly longest axis (direction 0, 1 or 2 for x, y, z). The
        /// radius is half the cross-section's diagonal, and the height is the length plus the
        /// radius. Size (4,1,1) gives direction 0, radius about 0.707 and height about 4.707.
        /// </summary>
        public static void AddCapsuleCollider(GameObject go)
        {
            UnityEngine.Object.DestroyImmediate(go.GetComponent<CapsuleCollider>());
            Bounds B = CalculateBoundingBox(go, true);
            Vector3 s = go.transform.lossyScale;
            B = new Bounds(new Vector3(B.center.x / s.x, B.center.y / s.y, B.center.z / s.z), new Vector3(Mathf.Abs(B.size.x / s.x), Mathf.Abs(B.size.y / s.y), Mathf.Abs(B.size.z / s.z)));
            CapsuleCollider CC = go.AddComponent<CapsuleCollider>();
            CC.center = B.center;
            if ((B.size.x > B.size.y) && (B.size.x > B.size.z))
            {
                CC.direction = 0;
                CC.radius = new Vector2(B.size.y, B.size.z).magnitude / 2;
                CC.height = B.size.x + CC.radius;
                return;
            }
            if ((B.size.y > B.size.x) && (B.size.y > B.size.z))
            {
                CC.direction = 1;
                CC.radius = new Vector2(B.size.x, B.size.z).magnitude / 2;
                CC.height = B.size.y + CC.radius;
                return;
            }
            // Ties fall through to the z axis: size (2,2,1) gets direction 2, because neither x
            // nor y is strictly largest.
            CC.direction = 2;
            CC.radius = new Vector2(B.size.x, B.size.y).magnitude / 2;
            CC.height = B.size.z + CC.radius;
        }

        /// <summary>
        /// Returns the saved asset path on success, or a message beginning "Could not create
        /// prefab" on failure, so callers tell the two apart by the string's content.
        /// </summary>
        public static string Create(GameObject go)
        {
            string Root = "LORLELOR_Prefab";
            if (!Directory.Exists(Application.dataPath + "/" + Root))
            {
                AssetDatabase.CreateFolder("Assets", Root);
            }
            // If go sits inside a prefab instance, that instance's root is fully unpacked before
            // saving.
            GameObject x = PrefabUtility.GetNearestPrefabInstanceRoot(go);
            // se fosse un prefab si scioglie.
            if (x)
            {
                PrefabUtility.UnpackPrefabInstance(x, PrefabUnpackMode.Completely, InteractionMode.AutomatedAction);
            }

            string prefabPath = "Assets/" + Root + "/" + go.name + ".prefab";
            PrefabUtility.SaveAsPrefabAsset(go, prefabPath, out bool prefabSuccess);
            if (!prefabSuccess) return "Could not create prefab " + prefabPath;

            AssetDatabase.Refresh();
            return prefabPath;
        }

        /// <summary>
        /// Combines every mesh under go, go's own and those of skinned renderers included, into one
        /// mesh in go's local space. It assigns that mesh to a new MeshCollider and saves it as an
        /// asset named after go. Skinned renderers contribute their shared mesh, not their current
        /// pose.
        /// </summary>
        public static void AddMeshCollider(GameObject go)
        {
            UnityEngine.Object.DestroyImmediate(go.GetComponent<MeshCollider>());

            //ottiene una lista di componenti mesh filter
            MeshFilter[] meshFilters = go.GetComponentsInChildren<MeshFilter>();
            SkinnedMeshRenderer[] smeshFilters = go.GetComponentsInChildren<SkinnedMeshRenderer>();

            // ottiene una lista di mesh da combinare
            int num_v = 0;
            CombineInstance[] combine = new CombineInstance[meshFilters.Length + smeshFilters.Length];

            for (var i = 0; i < meshFilters.Length; i++)
            {
                combine[i].mesh = meshFilters[i].sharedMesh;
                combine[i].transform = go.transform.worldToLocalMatrix * meshFilters[i].transform.localToWorldMatrix;
                num_v += combine[i].mesh.vertexCount;
            }
            int a = meshFilters.Length;
            for (var i = 0; i < smeshFilters.Length; i++)
            {
                combine[a + i].mesh = smeshFilters[i].sharedMesh;
                combine[a + i].transform = go.transform.worldToLocalMatrix * smeshFilters[i].transform.localToWorldMatrix;
                num_v += combine[a + i].mesh.vertexCount;
            }

            // Above 65536 vertices in total, the method logs and stops. The earlier MeshCollider
            // was already destroyed above, so go is left with none.
            if (num_v > 65536)
            {
                Debug.LogError("Non posso creare un Mesh Collider che abbia piu' di 65536 vertici (AddMeshCollider to GameObject " + go.name + ")");
                return;
            }

            // Combina le mesh
            bool mf_ok = false;
            MeshFilter mf = go.transform.GetComponent<MeshFilter>();
            // A temporary filter is added only to carry the combined mesh, and it is removed at
            // the end. An existing filter keeps its shared mesh, and the combined mesh is built
            // in a new Mesh instead.
            if (mf == null)
            {
                mf = go.AddComponent<MeshFilter>();
                mf.sharedMesh = new Mesh();
            }
            else
            {
                mf_ok = true;
            }
            // The matrices are relative to go, so the result is in go's local space.
            Mesh combined = mf_ok ? new Mesh() : mf.sharedMesh;
            combined.CombineMeshes(combine);

            // aggiunge il componente collider
            go.AddComponent<MeshCollider>().sharedMesh = combined;

            // salva la mesh in un file
            string Root = "LORLELOR_MeshCollider";
            if (!Directory.Exists(Application.dataPath + "/" + Root))
            {
                AssetDatabase.CreateFolder("Assets", Root);
            }
            string Path = "Assets/" + Root + "/" + go.name + ".asset";
            AssetDatabase.CreateAsset(combined, Path);
            AssetDatabase.SaveAssets();
            AssetDatabase.Refresh();

            if (!mf_ok) UnityEngine.Object.DestroyImmediate(go.GetComponent<MeshFilter>());
        }

        /// <summary>
        /// Merges the world-space boxes of go and its active descendants. The merge starts from a
        /// zero-size box at the origin, and objects without a mesh add a zero-size box at their
        /// position, so the origin and those pivots lie inside the result. Lights are deactivated
        /// while measuring and reactivated afterwards. A null go yields a zero-size box at the
        /// origin.
        /// </summary>
        private static Bounds CalculateBoundingBox(GameObject go, bool recenter)
        {
            Bounds B = new Bounds(Vector3.zero, Vector3.zero);
            if (go == null) return B;

            // disattiva le luci
            Light[] luci = go.GetComponentsInChildren<Light>();
            foreach (Light l in luci) l.gameObject.SetActive(false);

            // Resetta la posizione
            Vector3 v = go.transform.position;
            Quaternion q = go.transform.rotation;
            if (recenter)
            {
                go.transform.position = Vector3.zero;
                go.transform.rotation = Quaternion.identity;
            }

            // Determina il bounding box di tutto il gameobject
            foreach (Transform t in go.GetComponentsInChildren<Transform>())
            {
                Bounds Bc = GetBoundingBox(t.gameObject);

                Vector3 min = B.min;
                Vector3 max = B.max;

                VectorMinMax(ref min, ref max, Bc.max);
                VectorMinMax(ref min, ref max, Bc.min);

                B.max = max;
                B.min = min;
            }

            // Reimposta la pos
            if (recenter)
            {
                go.transform.rotation = q;
                go.transform.position = v;
            }

            // Determina il nuovo metodo bounding box
            Vector3 center = (B.max - B.min) / 2;
            Bounds r = new Bounds(center, Vector3.zero);
            r.SetMinMax(B.min, B.max);

            // riattiva le luci
            foreach (Light l in luci) l.gameObject.SetActive(true);

            return r;
        }

        /// <summary>
        /// Gives one object's own world-space box, ignoring its children. The mesh comes from a
        /// MeshFilter, else from a SkinnedMeshRenderer, and no mesh or no vertices yields a
        /// zero-size box at the object's position.
        /// </summary>
        private static Bounds GetBoundingBox(GameObject aObj)
        {
            Bounds B = new Bounds(aObj.transform.position, Vector3.zero);
            if (aObj == null)
            {
                Debug.LogError("CalculateBoundingBox: object is null");
                return B;
            }

            Transform T = aObj.transform;
            Mesh M = null;

            if (aObj.TryGetComponent<MeshFilter>(out MeshFilter TmF))
            {
                M = TmF.sharedMesh;
            }
            else
            {
                if (aObj.TryGetComponent<SkinnedMeshRenderer>(out SkinnedMeshRenderer TsmF))
                {
                    M = TsmF.sharedMesh;
                }
            }

            if (M == null) return B;

            var Vertices = M.vertices;
            if (Vertices.Length == 0)
                return B;

            return MinMax(T, Vertices);
        }

        /// <summary>
        /// Transforms every vertex to world space and keeps the per-axis extremes, seeded from the
        /// first vertex. It therefore needs a non-empty array, which GetBoundingBox ensures.
        /// </summary>
        private static Bounds MinMax(Transform t, Vector3[] vertices)
        {
            Vector3 min, max;
            min = max = t.TransformPoint(vertices[0]);
            for (int k = 1; k < vertices.Length; k++)
            {
                var temp = t.TransformPoint(vertices[k]);
                VectorMinMax(ref min, ref max, temp);
            }
            Vector3 center = (max - min) / 2;
            Bounds r = new Bounds(center, Vector3.zero);
            r.SetMinMax(min, max);
            return r;
        }

        /// <summary>
        /// Widens min and max on each axis to include V. For example, min (0,0,0), max (1,1,1) and
        /// V (2,-1,0.5) give min (0,-1,0) and max (2,1,1).
        /// </summary>
        private static void VectorMinMax(ref Vector3 min, ref Vector3 max, Vector3 V)
        {
            for (int i = 0; i < 3; i++)
            {
                if (V[i] > max[i]) max[i] = V[i];
                if (V[i] < min[i]) min[i] = V[i];
            }
        }
    }

}
