using System.Collections.Generic;
using QuateVia.levels;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.levelselector.stars
{
	/// <summary>
	/// The level selector of the CrystalPath scene. Its levels come one stream at a time, as the
	/// level chooser gives them.
	/// </summary>
	public class StarsLevelSelector : BaseLevelSelector
	{
		/// <summary>
		/// Marks every level of the stream that the next level belongs to as passed, so the chooser
		/// moves on to the following stream.
		/// </summary>
		public void SkipStream()
		{
			List<GameLevel> next = FindNextPlayLevels();
			if (next.Count == 0)
				return;
			GameLevelStream stream = GameLevels.Instance.GetStream(next[0].StreamName);
			if (stream == null)
				return;
			foreach (GameLevel level in stream.streamLevels)
			{
				PlayerHandler.CurrentPlayer.playedLevels.AddTimes(level.FullName, 1, 1);
			}
			Debug.Log("Skipped level stream " + stream.streamName);
		}
	}
}
