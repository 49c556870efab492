using System;

namespace SimpleSignals
{
	/// <summary>
	/// Signal interface.
	/// Methods to add and remove listeners. Properties to get the count of parameters the dispatcher expects and the
	/// type of the signal in case listeners have a wrong parameter count.
	/// </summary>
	public interface ISignal
	{
		/// <summary>
		/// Adds the listener. Note that you can pass in either Actions or Funcs for the delegates because they are
		/// both subclasses of Delegate. Must call base.AddListener(delegate, listenerType) internally.
		/// </summary>
		/// <param name="d">The delegate to add.</param>
		/// <param name="t">The listener type defining if the delegate will be called every time or just until called
		/// once.</param>
		void AddListener (Delegate d, ListenerType t);
		/// <summary>
		/// Removes d from its internal storage.
		/// </summary>
		/// <param name="d">The delegate to remove.</param>
		void RemoveListener (Delegate d);
		/// <summary>
		/// Returns the type of the listener in case we get a delegate that doesn't work with this signals dispatch
		/// function.
		/// </summary>
		/// <returns>The listener type.</returns>
		Type GetListenerType ();

		/// <summary>
		/// Gets the parameter count.
		/// </summary>
		/// <value>The parameter count.</value>
		int ParameterCount { get; }
	}
}
