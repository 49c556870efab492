namespace SimpleSignals
{
	/// <summary>
	/// Listener type defining how often the delegate is called.
	/// </summary>
	public enum ListenerType
	{
		/// <summary>Triggers whenever the Signal gets dispatched.</summary>
		Every,
		/// <summary>Triggers only once when the Signal gets dispatched the first time after the listener was added.</summary>
		Once
	}
}
