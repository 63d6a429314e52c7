using System;
using QuateVia.adventuremap;
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.pets
{
	/// <summary>
	/// The player's pet on the map: follows the avatar, staying a little behind it. There is one
	/// at a time; its card ID is saved with the map.
	/// </summary>
	public class PlayerPet : SaveableScript
	{
		public float followDistance = 2.5f;
		public float speed = 4f;

		private static PlayerPet _instance;

		public static PlayerPet Instance
		{
			get { return _instance; }
		}

		public static bool HasInstance
		{
			get { return _instance != null; }
		}

		public int PetCardID { get; set; }

		private void Awake()
		{
			_instance = this;
		}

		private void OnDestroy()
		{
			if (_instance == this) { _instance = null; }
		}

		private void Update()
		{
			if (!AvatarNavigator.HasInstance) { return; }
			Vector3 target = AvatarNavigator.Instance.transform.position;
			Vector3 delta = target - transform.position;
			delta.y = 0f;
			float distance = delta.magnitude;
			if (distance > followDistance)
			{
				Vector3 step = delta / distance * Mathf.Min(distance - followDistance, speed * Time.deltaTime);
				transform.position += step;
				transform.rotation = Quaternion.LookRotation(delta, Vector3.up);
			}
		}

		public override byte[] SerializeBytes()
		{
			return BitConverter.GetBytes(PetCardID);
		}

		public override void DeserializeBytes(byte[] bytes)
		{
			PetCardID = bytes.Length >= 4 ? BitConverter.ToInt32(bytes, 0) : 0;
		}
	}
}
