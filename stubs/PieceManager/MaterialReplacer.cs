// Stand-in for the PieceManager library's MaterialReplacer: it keeps the objects registered for a shader swap.
// The swap itself is the renderer's, which is not rebuilt here.
using System.Collections.Generic;
using UnityEngine;

namespace PieceManager
{
    public static class MaterialReplacer
    {
        public static readonly Dictionary<GameObject, ShaderType> ObjectsForShaderReplace = new();

        public enum ShaderType
        {
            UseUnityShader
        }

        public static void RegisterGameObjectForShaderSwap(GameObject go, ShaderType type) => ObjectsForShaderReplace[go] = type;
    }
}
