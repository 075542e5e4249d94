/*
 * Keeps a list of bundle groups in step with a directory tree under Path: each group is a
 * subdirectory, and each bundle is a subdirectory of its group holding NAME.xml, NAME.manifest and
 * a file NAME with no extension. Validate reconciles the list with the disk, and can convert an
 * older layout in which those three files sit directly in the group directory. The lookup helpers
 * map group and bundle names to directories and return an empty string when the root, the group or
 * the bundle is unknown. Loading reads a bundle's .xml through DbContent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEditor;
using UnityEngine;

namespace PelneRix
{
    public class Database
    {
        public string Path = "";

        public List<BundleGroup> BundleGroups = new List<BundleGroup>();

        public Database()
        {
        }

        public Database(string path)
        {
            Path = path;
        }
        public void Validate(bool checkOldVersion)
        {
            // With no root directory, the list is left exactly as it is.
            if (!Exists())
            {
                return;
            }

            // remove
            for (int i = BundleGroups.Count - 1; i >= 0; i--)
            {
                // Drops groups whose directory no longer exists. The loop runs backwards so that
                // RemoveAt does not skip the element that slides into index i.
                if (!Directory.Exists(System.IO.Path.Combine(Path, BundleGroups[i].Name)))
                {
                    BundleGroups.RemoveAt(i);
                }
            }

            // add missing BG
            DirectoryInfo DI = new DirectoryInfo(Path);
            // Every subdirectory of the root becomes a group, even an empty one.
            foreach (DirectoryInfo didir in DI.GetDirectories())
            {
                if (!ExistsBundleGroup(didir.Name))
                {
                    BundleGroups.Add(new BundleGroup(didir.Name));
                }
            }
            // The two default groups are registered, and their directories are created only if
            // missing, so both exist after validation.
            CreateBundleGroup("Scene");
            CreateBundleGroup("Object");

            // remove unknown Bundles
            foreach (BundleGroup g in BundleGroups)
            {
                // Removes bundles whose directory is gone. Whether the three files exist is
                // checked later.
                for (int i = g.Bundles.Count - 1; i >= 0; i--)
                {
                    if (!Directory.Exists(System.IO.Path.Combine(Path, g.Name, g.Bundles[i].Name)))
                    {
                        g.Bundles.RemoveAt(i);
                    }
                }
            }

            // update vecchio database
            if (checkOldVersion && IsOldVersion())
            {
                // Conversion runs before the bundle scan, so bundles moved into their own
                // subdirectories are registered in this same call.
                if (EditorUtility.DisplayDialog("Warning!", "Database" + Environment.NewLine + Path + Environment.NewLine + "is an old version." + Environment.NewLine + "Do you want convert it to new one?" + Environment.NewLine + "Warning: conversion precludes loading old environment files for the LORLELOR Editor/Player.", "YES", "NO"))
                {
                    UpdateVersion();
                }
            }

            // aggiunge i Bundles mancanti
            foreach (BundleGroup g in BundleGroups)
            {
                DirectoryInfo BundlesDir = new DirectoryInfo(System.IO.Path.Combine(Path, g.Name));
                foreach (DirectoryInfo subdir in BundlesDir.GetDirectories())
                {
                    // Builds the path without an extension, e.g. Object/Tree/Tree, to test the
                    // three required files.
                    String name_no_ext = System.IO.Path.Combine(subdir.FullName, subdir.Name);
                    bool file_xml = File.Exists(name_no_ext + ".xml");
                    bool file_manifest = File.Exists(name_no_ext + ".manifest");
                    bool file_bundle = File.Exists(name_no_ext);
                    // A directory missing any of the three files is not a bundle, and an entry
                    // already registered for it is dropped.
                    if (!file_xml || !file_manifest || !file_bundle)
                    {
                        Bundle b = g.GetBundle(subdir.Name);
                        if (b != null) g.Bundles.Remove(b);
                        continue;
                    }
                    if (!g.ExistBundle(subdir.Name))
                    {
                        g.Bundles.Add(new Bundle(subdir.Name));
                    }
                }
            }
        }
        /// <summary>
        /// True as soon as any group directory directly holds a triple such as Object/Tree.xml,
        /// Object/Tree.manifest and a file Object/Tree. In the newer layout Object/Tree is a
        /// directory, for which File.Exists is false, so it does not count.
        /// </summary>
        private bool IsOldVersion()
        {
            foreach (BundleGroup g in BundleGroups)
            {
                DirectoryInfo InfoDir = new DirectoryInfo(System.IO.Path.Combine(Path, g.Name));
                foreach (FileInfo f in InfoDir.GetFiles("*.xml"))
                {
                    String subdir = System.IO.Path.Combine(InfoDir.FullName, System.IO.Path.GetFileNameWithoutExtension(f.FullName));
                    string f_xml = f.FullName;
                    string f_mf = subdir + ".manifest";
                    string f_bundle = subdir;
                    if (File.Exists(f_xml) && File.Exists(f_mf) && File.Exists(f_bundle))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Moves each old-layout triple into a subdirectory named after it, skipping triples for
        /// which DbContent reports a null Xml.
        /// </summary>
        private void UpdateVersion()
        {
            foreach (BundleGroup g in BundleGroups)
            {
                DirectoryInfo InfoDir = new DirectoryInfo(System.IO.Path.Combine(Path, g.Name));
                foreach (FileInfo f in InfoDir.GetFiles("*.xml"))
                {
                    String subdir = System.IO.Path.Combine(InfoDir.FullName, System.IO.Path.GetFileNameWithoutExtension(f.FullName));
                    string f_xml = f.FullName;
                    string f_mf = subdir + ".manifest";
                    string f_bundle = subdir;
                    if (File.Exists(f_xml) && File.Exists(f_mf) && File.Exists(f_bundle))
                    {
                        DbContent db = new DbContent(f.FullName, f.Name);
                        if (db.Xml != null)
                        {
                            // The bundle file has the same path as the new directory, so it is
                            // first moved aside to a temporary name. For Object/Tree, the file
                            // moves aside, Object/Tree/ is created, the .xml and .manifest move
                            // in, and then the temporary file becomes Object/Tree/Tree.
                            string temporaryBundle = Utils.GetTemporaryFileName(InfoDir.FullName);
                            File.Move(f_bundle, temporaryBundle);
                            Directory.CreateDirectory(subdir);
                            File.Move(f_xml, System.IO.Path.Combine(subdir, System.IO.Path.GetFileName(f_xml)));
                            File.Move(f_mf, System.IO.Path.Combine(subdir, System.IO.Path.GetFileName(f_mf)));
                            File.Move(temporaryBundle, System.IO.Path.Combine(subdir, System.IO.Path.GetFileName(f_bundle)));
                        }
                    }
                }
            }
        }
        public bool Exists()
        {
            return Directory.Exists(Path);
        }
        public bool ExistsBundleGroup(string group)
        {
            return BundleGroups.Find(x => x.Name == group) != null;
        }

        public BundleGroup GetBundleGroup(string group)
        {
            return BundleGroups.Find(x => x.Name == group);
        }
        public Bundle GetBundle(string group, string bundle)
        {
            var b = GetBundleGroup(group);
            return b == null ? null : b.GetBundle(bundle);
        }

        public string BundleGroupDirectory(string group)
        {
            // Returns an empty string when the root or the group is unknown. Callers test for
            // length zero.
            if (!Exists()) return "";
            var b = GetBundleGroup(group);
            if (b == null) return "";
            return System.IO.Path.Combine(Path, b.Name);
        }
        public string BundleDirectory(string groupName, string bundleName)
        {
            string dirGroup = BundleGroupDirectory(groupName);
            if (dirGroup.Length == 0) return "";
            // The bundle must also be registered in the group. The directory itself is not checked
            // here.
            if (GetBundle(groupName, bundleName) == null) return "";
            return System.IO.Path.Combine(dirGroup, bundleName);
        }
        /// <summary>
        /// Walks the disk two levels deep instead of the in-memory list, so unregistered groups and
        /// bundles are included. Each .xml in a bundle directory yields one entry, and the list is
        /// empty when the root is missing.
        /// </summary>
        public List<DbContent> AssetBundleList()
        {
            List<DbContent> done = new List<DbContent>();

            if (!Exists()) return done;

            // Richiamo tutte le directories
            string[] dir_rootArray = System.IO.Directory.GetDirectories(Path);

            foreach (var dir_group in dir_rootArray)
            {
                string[] dir_bundle = System.IO.Directory.GetDirectories(dir_group);
                foreach (var d1 in dir_bundle)
                {
                    DirectoryInfo BundlesDir = new DirectoryInfo(d1);
                    foreach (FileInfo b in BundlesDir.GetFiles("*.xml"))
                    {
                        string it = b.Name.Replace(".xml", ""); //this is the prefab name
                        done.Add(new DbContent(b.FullName, it));
                    }
                }
            }
            return done;
        }
        public DbContent GetDbContent(string groupName, string bundleName)
        {
            return new DbContent(BundleDirectory(groupName, bundleName) + "/" + bundleName + ".xml", bundleName);
        }
        public GameObject LoadBundle(string group, string bundle)
        {
            var dir = BundleDirectory(group, bundle);
            if (dir.Length == 0) return null;

            DirectoryInfo BundlesDir = new DirectoryInfo(dir);
            // Only the first .xml file found is loaded. Null comes back when the bundle is unknown
            // or its directory holds no .xml.
            foreach (FileInfo f in BundlesDir.GetFiles("*.xml"))
            {
                string it = f.Name.Replace(".xml", ""); //this is the prefab name
                DbContent db = new DbContent(f.FullName, it);
                return db.Load(true);
            }
            return null;
        }
        public void RemoveBundleGroup(string group)
        {
            // The directory is deleted first, recursively. If that throws, for instance on a
            // missing directory, the group stays in the list.
            Directory.Delete(System.IO.Path.Combine(Path, group), true);
            BundleGroups.Remove(GetBundleGroup(group));
        }
        public void CreateBundleGroup(string groupName)
        {
            // Does nothing for a name already registered, even if its directory has since been
            // removed.
            if (ExistsBundleGroup(groupName)) return;
            BundleGroups.Add(new BundleGroup(groupName));
            string dir = System.IO.Path.Combine(Path, groupName);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }
    }
}
