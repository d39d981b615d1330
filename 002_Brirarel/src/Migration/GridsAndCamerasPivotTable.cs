/*
 * Defines the schema of the grids_cameras_pivot_table link table, which maps camera identifiers to
 * grid rows by grid _id, with a cell position. Only the column names and the CREATE TABLE column
 * list are declared here. Rows are removed by cascade when their grid or server row is deleted.
 */
namespace Brirarel.Migration
{
    [System.Obsolete("не использовать с версии 3.3, оставлено для совместимости")]
    public class GridsAndCamerasPivotTable
    {
        public static readonly string ColumnId = "_id";
        public static readonly string ColumnCameraId = "camera_id";
        public static readonly string ColumnGridId = "grid_id";
        public static readonly string ColumnPosition = "camera_position";
        public static readonly string ColumnServerId = "server_id";

        public static readonly string DatabaseName = "grids_cameras_pivot_table";

        #region Query Builders

        public static string GetColumnsQuery()
        {
            // camera_id is text, while grid_id and server_id are integer row ids of the grids and
            // servers tables.
            return "(" + ColumnId + " integer primary key autoincrement, " +
                ColumnCameraId + " text, " +
                ColumnGridId + " integer, " +
                ColumnPosition + " integer, " +         // положение камеры в гриде
                ColumnServerId + " integer, " +
                "foreign key(" + ColumnGridId + ") references " + GridTable.DatabaseName +
                "(" + GridTable.ColumnId + ") on delete cascade, " +
                "foreign key(" + ColumnServerId + ") references " + ServerTable.DatabaseName +
                "(" + ServerTable.ColumnId + ") on delete cascade)";
        }

        #endregion
    }
}
