/*
 * Builds the tree data for database windows: each bundle group of the current database becomes a
 * root item holding its bundles, both sorted by name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace PelneRix
{
	public class DatabaseWindow : EditorWindow
	{
		protected static IList<TreeViewItemData<IBundleOrGroup>> TreeRoots
		{
			get
			{
				var db = Settings.Config.CurrentDatabase;

				// Ids count up from 0, with children numbered before their parent: group A with
				// bundles x and y gives x=0, y=1 and A=2.
				var id = 0;
				var roots = new List<TreeViewItemData<IBundleOrGroup>>(db.BundleGroups.Count);
				var grpOrd = from x in db.BundleGroups orderby x.Name ascending select x;

				foreach (var group in grpOrd)
				{
					var bundles = new List<TreeViewItemData<IBundleOrGroup>>(group.Bundles.Count);
					var bndOrd = from y in @group.Bundles orderby y.Name ascending select y; 

					foreach (var bundle in bndOrd)
					{
						bundles.Add(new TreeViewItemData<IBundleOrGroup>(id++, bundle, null));
					}

					roots.Add(new TreeViewItemData<IBundleOrGroup>(id++, group, bundles));
				}

				return roots;
			}
		}
	}
}
