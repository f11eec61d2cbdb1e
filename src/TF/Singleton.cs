using UnityEngine;

namespace TF {
	/// <summary>
	/// Base of the engine's one-per-scene behaviours (TFEngine, TFGUI, TFProfiler). Awake records
	/// the instance; Instance is null while there is none.
	/// </summary>
	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {

		static T instance;

		public static T Instance {
			get { return instance; }
		}

		protected virtual void Awake() {
			instance = this as T;
		}
	}
}
