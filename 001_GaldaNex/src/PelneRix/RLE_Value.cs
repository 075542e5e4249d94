using System;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;

namespace PelneRix {
	[Serializable]
	public class RLE_Value {
		// False: AssetBundle
		// True: Resource
		public bool IsResource = false;
		// The name of the material
		public string Name = "";
		// The shader name of the material
		public string ShaderName = "";
		// The path of the material inside the model project / Resources
		public string Path = "";
		// The path of the material inside the model project / Resources
		public string AssetPath = "";
	}
}
