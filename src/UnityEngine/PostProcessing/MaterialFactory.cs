/*
 * Caches one post-effect material per shader name: the first Get builds it from Shader.Find, later
 * calls return the same instance, and Dispose destroys them all and empties the cache.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.PostProcessing {
public sealed class MaterialFactory : IDisposable
{
    Dictionary<string, Material> m_Materials;

    public MaterialFactory()
    {
        m_Materials = new Dictionary<string, Material>();
    }

    public Material Get(string shaderName)
    {
        Material material;

        if (!m_Materials.TryGetValue(shaderName, out material))
        {
            var shader = Shader.Find(shaderName);

            if (shader == null)
                throw new ArgumentException(string.Format("Shader not found ({0})", shaderName));

            // Only the text after the last slash is kept, so "Hidden/FX/Bloom" becomes "PostFX -
            // Bloom"; with no slash, -1 + 1 = 0 keeps the whole name.
            material = new Material(shader)
            {
                name = string.Format("PostFX - {0}", shaderName.Substring(shaderName.LastIndexOf("/") + 1)),
                hideFlags = HideFlags.DontSave
            };

            m_Materials.Add(shaderName, material);
        }

        return material;
    }

    public void Dispose()
    {
        foreach (var mat in m_Materials.Values)
            GraphicsUtils.Destroy(mat);

        m_Materials.Clear();
    }
}
}
