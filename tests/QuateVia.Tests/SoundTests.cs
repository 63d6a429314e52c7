/*
 * Tests SoundEngine's queue and MusicEngine by running EngineLoop frames and checking which sounds
 * have ended. xUnit makes a new instance for each test, and EngineLoop.Reset on both sides clears
 * the engine state the previous test left behind. Ended records each finished sound's path and
 * adds " stopped" if it was cut off.
 */
using System;
using System.Collections.Generic;
using QuateVia.sound;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace QuateVia.Tests
{
	/// <summary>
	/// The sound queue and the music through the game's own engines; a missing clip is a blank
	/// one-second placeholder, so each queued sound lasts one second of unscaled time.
	/// </summary>
	public class SoundTests : IDisposable
	{
		/// <summary>
		/// Filled by Ended in the order the engine reports sounds finishing.
		/// </summary>
		private readonly List<string> ended = new List<string>();

		public SoundTests()
		{
			EngineLoop.Reset();
		}

		public void Dispose()
		{
			EngineLoop.Reset();
		}

		private void Ended(QueuedSound sound)
		{
			ended.Add(sound.sound.path + (sound.stopped ? " stopped" : ""));
		}

		[Fact]
		public void QueuedSoundsPlayOneAfterAnotherAndTellTheirListenerInOrder()
		{
			SoundEngine engine = SoundEngine.CreateInstance();
			// Ended records the path without the ".wav" extension, as "sound/first".
			engine.QueueSound(new RandomSound("sound/first.wav"), 0f, Ended);
			engine.QueueSound(new RandomSound("sound/second"), 0.5f, Ended);
			Assert.True(engine.HasQueuedSounds());

			// The timing checks need 30 frames to be less than one second and 90 frames to be
			// between one and one and a half seconds.
			EngineLoop.RunFrames(30);
			Assert.True(engine.IsPlaying());
			Assert.Empty(ended);

			EngineLoop.RunFrames(60);
			Assert.Equal(new[] { "sound/first" }, ended);
			Assert.False(engine.IsPlaying()); // the half-second pause before the second

			EngineLoop.RunFrames(100);
			Assert.Equal(new[] { "sound/first", "sound/second" }, ended);
			Assert.True(engine.IsQueueEmpty());
		}

		[Fact]
		public void StopInTheMiddleEndsTheQueue()
		{
			SoundEngine engine = SoundEngine.CreateInstance();
			engine.QueueSound(new RandomSound("sound/first"), 0f, Ended);
			engine.QueueSound(new RandomSound("sound/second"), 0f, Ended);
			engine.QueueSound(new RandomSound("sound/third"), 0f, Ended);
			EngineLoop.RunFrames(90);
			Assert.Equal(new[] { "sound/first" }, ended);

			// Passing false drops the second and third sounds without calling their listener, so
			// ended still holds only the first after 200 more frames.
			engine.StopAllSounds(false);
			Assert.False(engine.HasQueuedSounds());
			Assert.False(engine.IsPlaying());
			EngineLoop.RunFrames(200);
			Assert.Equal(new[] { "sound/first" }, ended);

			engine.QueueSound(new RandomSound("sound/fourth"), 0f, Ended);
			EngineLoop.RunFrames(10);
			// Passing true reports the playing fourth sound to its listener with stopped set.
			engine.ClearQueue(true);
			Assert.Equal(new[] { "sound/first", "sound/fourth stopped" }, ended);
		}

		[Fact]
		public void MusicChangesWithTheModule()
		{
			MusicEngine music = MusicEngine.CreateInstance();
			AudioSource source = music.GetComponent<AudioSource>();
			// One frame after the scene load, the music has switched to the clip for that scene.
			// The same MusicEngine instance stays in place across scenes.
			SceneManager.LoadScene(SceneName.PlayerSelector.ToString());
			EngineLoop.RunFrames(1);
			Assert.Equal("menu", source.clip.name);
			Assert.True(source.isPlaying);

			SceneManager.LoadScene(SceneName.BubbleGame.ToString());
			EngineLoop.RunFrames(1);
			Assert.Equal("BubbleGame", source.clip.name);
			Assert.Same(music, MusicEngine.Instance);
		}
	}
}
