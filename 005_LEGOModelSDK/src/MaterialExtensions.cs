using UnityEngine;

namespace LEGO.ModelSDK
{
    public static class MaterialExtensions
    {
        private const string INSTANCE_SUFFIX = " (Instance)";

        /// <summary>
        /// The material's name without the " (Instance)" suffixes that copies made through
        /// Renderer.material add, so a copy is counted under the name of its original.
        /// </summary>
        public static string CleanName(this Material material)
        {
            return material.name.Replace(INSTANCE_SUFFIX, "");
        }

        /// <summary>
        /// Turns on the foil effect of a decoration material: tinted with the colour of the shell
        /// behind it when there is one, and switched to the given shader when one is given.
        /// </summary>
        public static void ApplyFoilBrickFix(this Material decoration, Material shellMaterial, Shader shader = null)
        {
            if (shader != null)
            {
                decoration.shader = shader;
            }
            if (shellMaterial != null)
            {
                decoration.SetColor(Constants.SHADER_FOIL_COLOR, shellMaterial.color);
            }
            decoration.EnableKeyword(Constants.KW_FOIL_EFFECT);
        }

        /// <summary>
        /// Gives the material the same enabled shader keywords as source.
        /// </summary>
        public static void CopyKeywords(this Material material, Material source)
        {
            material.shaderKeywords = source.shaderKeywords;
        }
    }
}
