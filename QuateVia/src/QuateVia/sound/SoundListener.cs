namespace QuateVia.sound
{
	/// <summary>
	/// Told when a queued sound is done: it played to its end, or the queue was stopped or cleared
	/// (then <see cref="QueuedSound.stopped"/> is true).
	/// </summary>
	public delegate void SoundListener(QueuedSound sound);
}
