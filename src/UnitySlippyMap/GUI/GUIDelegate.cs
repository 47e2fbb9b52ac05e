namespace UnitySlippyMap.GUI
{
	/// <summary>
	/// Represents a method that will process some GUI for a given map and inform if the GUI has intercepted the user input.
	/// </summary>
	/// <param name="map">The current map instance.</param>
	public delegate bool GUIDelegate(Map map);
}
