namespace UnitySlippyMap.Input
{
	/// <summary>
	/// Represents a method that will process input for a given map.
	/// </summary>
	/// <param name="map">The current map instance.</param>
	/// <param name="wasInputInterceptedByGUI">Indicates whether the input was already processed.</param>
	public delegate void InputDelegate(Map map, bool wasInputInterceptedByGUI);
}
