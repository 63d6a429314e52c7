namespace QuateVia.connection{
	/**
	 * Indicates the connection status
	 */
	public enum ServerConnectionStatus{
		/// <summary>
		/// UNKNOWN is 0, so the status reads as unknown until it is set.
		/// </summary>
		UNKNOWN, ONLINE, OFFLINE
	}	
}
