/*
 * Inspector for TFTrimeshData assets: the default fields, then a button that builds the triangle
 * data from its mesh.
 */
using UnityEditor;
using UnityEngine;

namespace TF
{
    [CustomEditor(typeof(TFTrimeshData))]
    public class TFTrimeshDataEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();
            if (GUILayout.Button("Create From Mesh"))
                ((TFTrimeshData)target).CreateFromMesh(new TFUtilsEditor());
        }
    }
}
