/*
 * Builds and fills a SQLite database of point records with SpatiaLite geometry. Creat_Dwg_Database
 * opens a connection through OpenDatabase, with the spatial extension loaded and a transaction
 * begun. It then drops and recreates the GCD and GCD1 tables with POINT geometry columns and
 * indexes, and commits and vacuums through CloseDatabase. Add_point_db inserts one row on a
 * connection the caller opened, so the expected order is open, insert, then close with commit. The
 * open, create and close steps report errors in a message box instead of throwing.
 */
using System;
using System.Windows.Forms;
using System.Data.SQLite;
using System.IO;
using System.Runtime.InteropServices;

namespace GCDB
{
    public class GC
    {
        public static bool Creat_Dwg_Database(string datasource)
        {
            // The file is created only when absent; an existing file is reused and its GCD and
            // GCD1 tables are dropped below.
            if (!File.Exists(datasource))
            {
                //创建数据库文件
                SQLiteConnection.CreateFile(datasource);
            }

            // The password is empty, SpatiaLite is loaded and a transaction is begun, so nothing
            // below is committed until CloseDatabase runs.
            SQLiteConnection dwg_database = OpenDatabase(datasource, "", true, true);

            SQLiteCommand command = new SQLiteCommand(dwg_database);

            try
            {                
                // These are parallel arrays: index i pairs a table name with its geometry column
                // name.
                string[] layers = { "GCD", "GCD1" };
                string[] geomtext= { "Geometry", "Geometry" };

            
                for (int i = 0; i < layers.Length; i++)
                {
                    // For each table, the data table is dropped, its spatial index is disabled and
                    // the R-tree table (for example idx_GCD_Geometry) is dropped, so the rebuild
                    // below starts with no leftovers.
                    command.CommandText = string.Format("drop table if exists {0}", layers[i]);
                    command.ExecuteNonQuery();

                    //关闭几何空间索引
                    command.CommandText = string.Format("Select DisableSpatialIndex('{0}','{1}')", layers[i], geomtext[i]);
                    command.ExecuteNonQuery();

                    //删除空间索引
                    command.CommandText = string.Format("drop table if exists {0}", "idx_" + layers[i] + "_" + geomtext[i]);
                    command.ExecuteNonQuery();


                }


                //创建几何数据表
                command.CommandText =
                    string.Format(
                        "CREATE TABLE IF NOT EXISTS {0} (ObjectHandle Int NOT NULL PRIMARY KEY,Layer text,Entity text,Symbol text,X Double,Y Double,Elevation Double,X2 Double,Y2 Double,Elevation2 Double,GLHandle Int,dis double,IsRight bool,Step Int,Remarks text)",
                        "GCD");
                // GCD has a second coordinate set (X2, Y2, Elevation2) and a dis column that GCD1
                // lacks.
                command.ExecuteNonQuery();


                //创建几何列
                command.CommandText = string.Format("select addgeometrycolumn ('{0}','Geometry',4326,'{1}',2)", "GCD", "POINT");
                // This registers an XY (dimension 2) POINT column with SRID 4326 in the metadata
                // that InitSpatialMetaData set up.
                command.ExecuteNonQuery();

                //创建几何空间索引
                command.CommandText = string.Format("Select CreateSpatialIndex('{0}','{1}')", "GCD", "Geometry");
                command.ExecuteNonQuery();

                // A plain index on X,Y, named idx_GCD, sits beside the R-tree spatial index.
                command.CommandText = string.Format("Create Index IF Not Exists idx_{0} on {0} (X,Y)", "GCD");
                command.ExecuteNonQuery();


                //创建几何数据表
                command.CommandText =
                    string.Format(
                        "CREATE TABLE IF NOT EXISTS {0} (ObjectHandle Int NOT NULL PRIMARY KEY,Layer text,Entity text,Symbol text,X Double,Y Double,Elevation Double,GLHandle Int,IsRight bool,Step Int,Remarks text)",
                        "GCD1");
                command.ExecuteNonQuery();


                //创建几何列
                command.CommandText = string.Format("select addgeometrycolumn ('{0}','Geometry',4326,'{1}',2)", "GCD1", "POINT");
                command.ExecuteNonQuery();

                //创建几何空间索引
                command.CommandText = string.Format("Select CreateSpatialIndex('{0}','{1}')", "GCD1", "Geometry");
                command.ExecuteNonQuery();

                command.CommandText = string.Format("Create Index IF Not Exists idx_{0} on {0} (X,Y)", "GCD1");
                command.ExecuteNonQuery();







                // Only on success does the transaction get committed and the file vacuumed.
                command.Dispose();
                CloseDatabase(dwg_database, true, true);
                return true;

            }
            catch (Exception e)
            {
                // On failure the method returns false after showing the message.
                MessageBox.Show(string.Format("建数据库出现错误！错误原因：{0}", e.Message));
                return false;
            }

        }


      


        /// <summary>
        /// The target table is the Layer value in double quotes, with inner quotes doubled (a"b
        /// becomes "a""b"). The same value is stored in the Layer column. X2, Y2, Elevation2,
        /// GLHandle and dis are left unset.
        /// </summary>
        public static void Add_point_db(SQLiteConnection Dwg_database,string Layer, long ObjectHandle, string EntityType, string Symbol,
           double X, double Y, double elevation, string geometry)
        {
            SQLiteCommand command = new SQLiteCommand(Dwg_database);
            command.CommandText =
                "INSERT INTO \"" + (Layer ?? "").Replace("\"", "\"\"") +
                "\"(ObjectHandle,Layer,Entity,Symbol,X,Y,elevation,IsRight,Step,Remarks,Geometry) VALUES (" +
                "@ObjectHandle,@Layer,@Entity,@Symbol,@X,@Y,@elevation,1,1000000000,'', geomfromtext(@geometry, 4326))";
            command.Parameters.AddWithValue("@ObjectHandle", ObjectHandle);
            command.Parameters.AddWithValue("@Layer", Layer);
            command.Parameters.AddWithValue("@Entity", EntityType);
            command.Parameters.AddWithValue("@Symbol", Symbol);
            command.Parameters.AddWithValue("@X", X);
            command.Parameters.AddWithValue("@Y", Y);
            command.Parameters.AddWithValue("@elevation", elevation);
            command.Parameters.AddWithValue("@geometry", geometry);
            // This method has no catch, so insert errors reach the caller; a duplicate
            // ObjectHandle violates the primary key.
            command.ExecuteNonQuery();
            command.Dispose();
        }




        /// <summary>
        /// 打开数据库
        /// </summary>
        public static SQLiteConnection OpenDatabase(string dbpath, string mima, bool load_ext, bool start_trans)
        {
            try
            {
                // The password mima goes into the connection string.
                SQLiteConnectionStringBuilder sb = new SQLiteConnectionStringBuilder { DataSource = dbpath, Password = mima };
                SQLiteConnection dwg_database = new SQLiteConnection { ConnectionString = sb.ToString() };
                dwg_database.Open();

                SQLiteCommand command = new SQLiteCommand(dwg_database);
                if (load_ext)
                {
                    // Extensions must be enabled before mod_spatialite can be loaded.
                    // InitSpatialMetaData creates the metadata that addgeometrycolumn and
                    // CreateSpatialIndex use.
                    dwg_database.EnableExtensions(true);
                    dwg_database.LoadExtension("mod_spatialite");
                    command.CommandText = "select InitSpatialMetaData()";
                    command.ExecuteNonQuery();
                }




                if (start_trans)
                {
                    // BEGIN TRANSACTION holds all later writes on this connection until
                    // CloseDatabase commits them.
                    command = new SQLiteCommand("BEGIN TRANSACTION", dwg_database);
                    command.ExecuteNonQuery();
                }
                command.Dispose();

                return dwg_database;
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format("打开数据库'{0}'失败，错误原因：{1}", dbpath, e.Message));
                // Null is returned on any failure, so callers need to check it.
                return null;
            }
        }

        /// <summary>
        /// 关闭数据库
        /// </summary>
        public static void CloseDatabase(SQLiteConnection dwg_database, bool commit_trans, bool clean_db)
        {
            try
            {
                SQLiteCommand command = new SQLiteCommand(dwg_database);
                if (commit_trans)
                {
                    // A commit is valid only if a transaction was started, as OpenDatabase does
                    // with start_trans.
                    command.CommandText = "COMMIT TRANSACTION";
                    command.ExecuteNonQuery();
                }
                if (clean_db)
                {
                    // VACUUM comes after the commit because SQLite cannot vacuum inside an open
                    // transaction.
                    command.CommandText = "VACUUM";
                    command.ExecuteNonQuery();
                }
                command.Dispose();
                dwg_database.Close();
            }
            catch (Exception e)
            {
                // Failures are only displayed; the connection is closed only if every earlier step
                // succeeded.
                MessageBox.Show(string.Format("关闭数据库'{0}'失败，错误原因：{1}", dwg_database.DataSource, e.Message));
            }
        }


    }
}
