/*
 * Base class for table helpers that lets them read an integer id from a cursor's first row.
 */
using Android.Database;

namespace Brirarel.Storage
{
    public abstract class SqLiteTable
    { 
        protected int GetId(ICursor cursor, string idColumnName)
        {
            int id = cursor.GetColumnIndex(idColumnName);

            cursor.MoveToFirst();

            return cursor.GetInt(id);
        }

    }
}
