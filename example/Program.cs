/*
 * Builds a fresh spatial database, stores one point per argument, closes it with both flags true,
 * then reopens it and prints every row of the GCD and GCD1 layers in handle order.
 */
using System;
using System.Data.SQLite;
using System.Globalization;

namespace GCDB
{
    /// <summary>
    /// 示例：建库，写入高程点，再读出
    /// 用法：GCDB.Example.exe 数据库文件 图层,X,Y,高程 ...
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            // Fewer than a path and one point prints usage and exits with code 1.
            if (args.Length < 2)
            {
                Console.WriteLine("用法：GCDB.Example.exe 数据库文件 图层,X,Y,高程 ...");
                return 1;
            }

            string datasource = args[0];
            if (!GC.Creat_Dwg_Database(datasource))
            {
                return 1;
            }

            SQLiteConnection dwg_database = GC.OpenDatabase(datasource, "", true, true);
            for (int i = 1; i < args.Length; i++)
            {
                // An argument such as "GCD,100.5,200.25,12.3" gives layer GCD and three numbers
                // parsed with the invariant culture, so a dot is the decimal mark in any locale.
                string[] point = args[i].Split(',');
                double X = double.Parse(point[1], CultureInfo.InvariantCulture);
                double Y = double.Parse(point[2], CultureInfo.InvariantCulture);
                double elevation = double.Parse(point[3], CultureInfo.InvariantCulture);
                // The argument index is the ObjectHandle, so handles run 1, 2, 3 in input order,
                // and the invariant WKT reads POINT(100.5 200.25).
                GC.Add_point_db(dwg_database, point[0], i, "Point", "", X, Y, elevation,
                    string.Format(CultureInfo.InvariantCulture, "POINT({0} {1})", X, Y));
            }
            GC.CloseDatabase(dwg_database, true, true);

            dwg_database = GC.OpenDatabase(datasource, "", true, false);
            SQLiteCommand command = new SQLiteCommand(dwg_database);
            foreach (string layer in new[] { "GCD", "GCD1" })
            {
                // The layer name is spliced into the SQL text because a table name cannot be
                // passed as a parameter.
                command.CommandText = string.Format("select Layer,ObjectHandle,X,Y,Elevation,AsText(Geometry) from {0} order by ObjectHandle", layer);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4} {5}",
                            reader.GetString(0), reader.GetInt64(1), reader.GetDouble(2), reader.GetDouble(3), reader.GetDouble(4), reader.GetString(5)));
                    }
                }
            }
            command.Dispose();
            GC.CloseDatabase(dwg_database, false, false);
            return 0;
        }
    }
}
