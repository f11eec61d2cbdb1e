/*
 * Inspector for TFTerrainData assets: the default fields, then two buttons that rebuild the
 * terrain from its texture.
 */
using UnityEditor;
using UnityEngine;

namespace TF
{
    [CustomEditor(typeof(TFTerrainData))]
    public class TFTerrainDataEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();
            // false asks CreateFromTexture for the flat build, true for the smooth one.
            if (GUILayout.Button("Create From Texture (flat)"))
                ((TFTerrainData)target).CreateFromTexture(false, new TFUtilsEditor());
            if (GUILayout.Button("Create From Texture (smooth)"))
                ((TFTerrainData)target).CreateFromTexture(true, new TFUtilsEditor());
        }
    }
}
