using UnityEngine;

namespace IxriNix.Base
{
	/// <summary>
	/// The one instance of T, on a GameObject of its own made at first use. OnInitialize runs once
	/// when it wakes, OnUninitialize when it is destroyed.
	/// </summary>
	public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
	{
		static T _instance;

		public static T sharedInstance
		{
			get
			{
				if (_instance == null)
				{
					var go = new GameObject(typeof(T).Name);
					DontDestroyOnLoad(go);
					go.AddComponent<T>();
				}
				return _instance;
			}
		}

		protected virtual void Awake()
		{
			if (_instance == null)
			{
				_instance = (T)this;
				OnInitialize();
			}
		}

		protected virtual void OnDestroy()
		{
			if (ReferenceEquals(_instance, this))
			{
				OnUninitialize();
				_instance = null;
			}
		}

		protected virtual void OnInitialize()
		{
		}

		protected virtual void OnUninitialize()
		{
		}
	}
}
