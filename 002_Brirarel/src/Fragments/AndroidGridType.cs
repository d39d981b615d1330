using Core.Helpers.Helpers;

namespace Brirarel.Fragments
{
	/// <summary>
	/// GridType under the names of the grid_multipicture_* layouts; each name holds the GridType
	/// value whose cells its layout has. Kept apart from GridType because an enum with two names
	/// for a value may print either of them, and GridType's names are shown and compared.
	/// </summary>
	internal enum AndroidGridType
	{
		G1X1 = GridType.One,
		G2X2 = GridType.Two,
		G4X4 = GridType.Four,
		G6X6 = GridType.Six,
		G8X8 = GridType.Eight,
		G5X1 = GridType.SixCustom,
		G3X3 = GridType.EightCustom,
		G5 = GridType.Fifteen
	}
}
