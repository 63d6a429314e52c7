using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace QuateVia.adventuremap.serialization
{
	/// <summary>
	/// Map object whose state is saved with the map: whether it is active, its place, and the bytes
	/// of each SaveableScript on it or on its children (up to the next saveable object below).
	/// </summary>
	public class SaveableMapObject : IdentifiableMapObject
	{
		internal override MapObjectType ObjectType
		{
			get { return MapObjectType.Saveable; }
		}

		/// <summary>
		/// The saveable scripts that belong to this object, in hierarchy order.
		/// </summary>
		internal List<SaveableScript> GetSaveableScripts()
		{
			var scripts = new List<SaveableScript>();
			foreach (var script in GetComponentsInChildren<SaveableScript>(true))
			{
				if (script.GetComponentInParent<SaveableMapObject>(true) == this)
				{
					scripts.Add(script);
				}
			}
			return scripts;
		}

		/// <summary>
		/// Writes active flag, local place, then (type name, bytes) per script that has state.
		/// </summary>
		internal virtual void WriteState(BinaryWriter writer)
		{
			writer.Write(gameObject.activeSelf);
			Transform t = transform;
			WriteVector(writer, t.localPosition);
			Quaternion r = t.localRotation;
			writer.Write(r.x); writer.Write(r.y); writer.Write(r.z); writer.Write(r.w);
			WriteVector(writer, t.localScale);

			var states = new List<KeyValuePair<string, byte[]>>();
			foreach (var script in GetSaveableScripts())
			{
				byte[] bytes = script.SerializeBytes();
				if (bytes != null)
				{
					states.Add(new KeyValuePair<string, byte[]>(script.GetType().FullName, bytes));
				}
			}
			writer.Write(states.Count);
			foreach (var state in states)
			{
				writer.Write(state.Key);
				writer.Write(state.Value.Length);
				writer.Write(state.Value);
			}
		}

		/// <summary>
		/// Reads what WriteState wrote. The scripts get their bytes first; a saved inactive flag
		/// then hides the object (an active one is left as the scripts set it).
		/// </summary>
		internal virtual void ReadState(BinaryReader reader)
		{
			bool active = reader.ReadBoolean();
			Transform t = transform;
			t.localPosition = ReadVector(reader);
			t.localRotation = new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
			t.localScale = ReadVector(reader);

			var scripts = GetSaveableScripts();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				string typeName = reader.ReadString();
				byte[] bytes = reader.ReadBytes(reader.ReadInt32());
				SaveableScript script = scripts.Find(s => s.GetType().FullName == typeName);
				if (script == null)
				{
					Debug.LogWarning("No script " + typeName + " on " + this + " for its saved state");
					continue;
				}
				// Each script takes one saved entry; a second script of the same type takes the next.
				scripts.Remove(script);
				try
				{
					script.DeserializeBytes(bytes);
				}
				catch (System.Exception e)
				{
					Debug.LogError("Failed to load state of " + typeName + " on " + this + ": " + e);
				}
			}
			if (!active)
			{
				gameObject.SetActive(false);
			}
		}

		protected static void WriteVector(BinaryWriter writer, Vector3 v)
		{
			writer.Write(v.x); writer.Write(v.y); writer.Write(v.z);
		}

		protected static Vector3 ReadVector(BinaryReader reader)
		{
			return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
		}
	}
}
