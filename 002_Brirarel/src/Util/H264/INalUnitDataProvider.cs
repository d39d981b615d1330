using Core.Helpers.Util;

namespace Brirarel.Util.H264
{
	/// <summary>
	/// Source the H.264 decoder pulls its NAL units from, one at a time on its decoding thread.
	/// </summary>
	public interface INalUnitDataProvider
	{
		/// <summary>
		/// The next unit to decode; a null-object unit (IsNull) when none has arrived yet, never null.
		/// </summary>
		H264NalUnit GetNalUnit();

		/// <summary>
		/// Drops the units still waiting, so decoding starts again from what arrives next.
		/// </summary>
		void ClearNalUnitQueue();
	}
}
