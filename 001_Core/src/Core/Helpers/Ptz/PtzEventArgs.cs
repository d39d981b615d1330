/*
 * Event data carrying an array of PTZ preset strings.
 */
namespace Core.Helpers.Ptz
{
	using System;

	public class PtzEventArgs : EventArgs
	{
		public PtzEventArgs(string[] presetsList)
		{
			PresetsList = presetsList;
		}
		public string[] PresetsList { get; private set; }
	}
}
