using System;

namespace SimpleSignals
{
	/// <summary>
	/// Holds storage of delegates that get called when a Signal gets dispatched.
	/// </summary>
	public struct SignalListenerItem
	{
		/// <summary>Any kind of delegate. Normally they are subclasses of LittleListener or ButtonPressListener.</summary>
		public Delegate SignalDelegate;
		/// <summary>The type of the listener, which determines if it is called once or every time.</summary>
		public ListenerType ListenerType;
	}
}
