using UnityEngine;

namespace TF {
	/// <summary>
	/// The editor's asset calls, kept out of the runtime code; implemented on the editor side.
	/// </summary>
	public interface ITFUtilsEditor {
		T LoadAssetAtPath<T>(string path) where T : Object;
		void CreateAsset(Object asset, string path);
		void SetDirty(Object target);
		void DisplayProgressBar(string title, string info, float progress);
		void ClearProgressBar();
	}
}
