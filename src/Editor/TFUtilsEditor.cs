/*
 * Forwards each ITFUtilsEditor call unchanged to the editor's AssetDatabase or EditorUtility, so
 * the runtime data classes reach editor-only calls through an object the inspectors hand them.
 */
using UnityEditor;
using UnityEngine;

namespace TF
{
    /// <summary>
    /// The editor's asset calls behind ITFUtilsEditor, for the Create calls run from the inspectors.
    /// </summary>
    public class TFUtilsEditor : ITFUtilsEditor
    {
        public T LoadAssetAtPath<T>(string path) where T : Object
        {
            return AssetDatabase.LoadAssetAtPath<T>(path);
        }
        public void CreateAsset(Object asset, string path)
        {
            AssetDatabase.CreateAsset(asset, path);
        }
        public void SetDirty(Object target)
        {
            EditorUtility.SetDirty(target);
        }
        /// <summary>
        /// progress is the bar's fill fraction from 0 to 1; the bar stays up until ClearProgressBar
        /// is called.
        /// </summary>
        public void DisplayProgressBar(string title, string info, float progress)
        {
            EditorUtility.DisplayProgressBar(title, info, progress);
        }
        public void ClearProgressBar()
        {
            EditorUtility.ClearProgressBar();
        }
    }
}
