using UnityEngine;
using QuateVia;

#if UNITY_WEBGL
using UnityEngine.Networking;
#endif

namespace QuateVia {
	public class StarField : MonoBehaviour {

		public ParticleSystem _particleSystem;

		void Start() {
			_particleSystem.Play();
		}

		void Update() 
		{
		}
	}
}
