/*
 * Maps a server-side grid value to the local GridType. Several server values collapse into one
 * local layout, and any value not listed falls back to List.
 */
using Core.Helpers.Helpers;
using System.Collections.Generic;

namespace Core.Helpers.Profiles
{
    public static class ServerGridTypesExtension
    {
        public static GridType ConvertToGridType(this ServerGridTypes serverGridTypes)
        {
            switch (serverGridTypes)
            {
                case ServerGridTypes.GridType1:
                    return GridType.One;
                case ServerGridTypes.GridType2:
                    return GridType.Two;
                case ServerGridTypes.GridType3:
                case ServerGridTypes.GridType4:
                    return GridType.Four;
                case ServerGridTypes.GridType1x4:
                case ServerGridTypes.GridType5:
                case ServerGridTypes.GridType5X1:
                case ServerGridTypes.GridType6:
                    return GridType.SixCustom;
                case ServerGridTypes.GridType3x2:
                    return GridType.Six;
                // GridType7, GridType4x2 and GridType2X4 all give Eight, while GridType8 gives
                // EightCustom, so the server number does not follow the local name.
                case ServerGridTypes.GridType7:
                    return GridType.Eight;
                case ServerGridTypes.GridType8:
                    return GridType.EightCustom;
                case ServerGridTypes.GridType4x2:
                case ServerGridTypes.GridType2X4:
                    return GridType.Eight;
                case ServerGridTypes.GridType9:
                case ServerGridTypes.GridType10:
                case ServerGridTypes.GridType12:
                case ServerGridTypes.GridType13:
                    return GridType.Fifteen;
                // Any value without a case above, including a numeric value cast to the enum that
                // has no named member, yields List.
                default:
                    return GridType.List;

            }
        }
    }
}
