using System;
using System.Collections.Generic;
using UnityEngine;

public class IVE_ApplyOn : MonoBehaviour
{
	public const string DefaultApplyOnShader = "Original Object Shader";
	public const string StandardOpaque = "Standard Opaque";
	public const string StandardFade = "Standard Fade";

	public static IVE_ApplyOn Instance { get; private set; }
	public List<ShaderForApplyOn> ApplyOnShaders { get; private set; } = new List<ShaderForApplyOn>();

	protected void Awake()
	{
		if (Instance != null && Instance != this)
		{
			Destroy(this);
		}
		else
		{
			Instance = this;
		}

		LoadShaders();
	}

	public Shader FindShader(string name)
	{
		// name must be one of the registered names: Find returns null otherwise and reading Shader
		// throws. The default entry yields a null Shader.
		return ApplyOnShaders.Find(x => x.Name == name).Shader;
	}

	private void LoadShaders()
	{
		// Clearing first keeps reloads from duplicating entries.
		ApplyOnShaders.Clear();

		ApplyOnShaders.Add(new ShaderForApplyOn(DefaultApplyOnShader, null)); // No shader used when the Session scene is loaded - Fixes the invisilble objects in the 3rd gallery.

		// Shader.Find returns null when the shader is not in the build.
		var standardFind = Shader.Find("Standard");
		// Standard includes parameters that handle transparency, the player can select between Standard, Transparent or Cutout - https://answers.unity.com/questions/1374099/what-is-the-shadershader-for-the-builtin-standard-1.html
		ApplyOnShaders.Add(new ShaderForApplyOn(StandardOpaque, standardFind));
		// Opaque and Fade share one Shader object; they differ only in Name.
		ApplyOnShaders.Add(new ShaderForApplyOn(StandardFade, standardFind));
		// The opaque and texture shaders that work in any light levels - https://docs.unity3d.com/Manual/shader-StandardShader.html
		ApplyOnShaders.Add(new ShaderForApplyOn("Unlit", Shader.Find("Unlit/Texture")));
		ApplyOnShaders.Add(new ShaderForApplyOn("Unlit Transparent", Shader.Find("Unlit/Transparent")));
	}

	public class ShaderForApplyOn
	{
		public string Name;
		public Shader Shader;

		public ShaderForApplyOn(string name, Shader shader)
		{
			Name = name;
			Shader = shader;
		}
	}
}
