/*
 * xUnit tests check that CloseDatabase keeps a table only when committed, that a password hides
 * the plain SQLite header, and that the spatial layer tables are built, rebuilt empty and filled
 * with geometry. Each test works on its own temporary file. The spatial tests copy one template
 * database that a shared fixture builds once per test class.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Text;
using Xunit;

namespace GCDB.Tests
{
    public class GCTests
    {
        public static string NewPath()
        {
            // The "N" format gives 32 hex digits without hyphens, so every call names a new temp
            // file.
            return Path.Combine(Path.GetTempPath(), string.Format("gcdb_{0}.db", Guid.NewGuid().ToString("N")));
        }

        public static object Scalar(SQLiteConnection dwg_database, string sql)
        {
            using (SQLiteCommand command = new SQLiteCommand(sql, dwg_database))
            {
                // SQLite returns integer results as long, so the count asserts compare against 1L
                // or 0L.
                return command.ExecuteScalar();
            }
        }

        [Fact]
        public void CloseDatabase_KeepsTableOnlyWhenCommitted()
        {
            string path = NewPath();
            // The order matters because both passes reuse one file: the uncommitted pass comes
            // first and leaves no T, so the second create does not fail.
            foreach (bool commit_trans in new[] { false, true })
            {
                SQLiteConnection dwg_database = GC.OpenDatabase(path, "", false, true);
                Scalar(dwg_database, "create table T (A int)");
                GC.CloseDatabase(dwg_database, commit_trans, false);

                dwg_database = GC.OpenDatabase(path, "", false, false);
                Assert.Equal(commit_trans ? 1L : 0L, Scalar(dwg_database, "select count(*) from sqlite_master where name = 'T'"));
                GC.CloseDatabase(dwg_database, false, false);
            }
            File.Delete(path);
        }

        [Fact]
        public void OpenDatabase_WithPassword_EncryptsFile()
        {
            string path = NewPath();
            SQLiteConnection dwg_database = GC.OpenDatabase(path, "mima", false, true);
            Scalar(dwg_database, "create table T (A int)");
            GC.CloseDatabase(dwg_database, true, true);
            // An unencrypted file starts with the well-known "SQLite format 3" header, so its
            // absence from the first 16 bytes shows the file is encrypted.
            Assert.DoesNotContain("SQLite format 3", Encoding.ASCII.GetString(File.ReadAllBytes(path), 0, 16));

            // Reopening with the same password must still find T.
            dwg_database = GC.OpenDatabase(path, "mima", false, false);
            Assert.Equal(1L, Scalar(dwg_database, "select count(*) from sqlite_master where name = 'T'"));
            GC.CloseDatabase(dwg_database, false, false);
            File.Delete(path);
        }
    }

    /// <summary>
    /// 建一次空间数据库，各测试复制后使用
    /// </summary>
    public class DatabaseFixture : IDisposable
    {
        public readonly string Template = GCTests.NewPath();

        public DatabaseFixture()
        {
            Assert.True(GC.Creat_Dwg_Database(Template));
        }

        /// <summary>
        /// Each test gets a private copy, so writes in one test never reach the template or the
        /// other tests.
        /// </summary>
        public string Copy()
        {
            string path = GCTests.NewPath();
            File.Copy(Template, path);
            return path;
        }

        public void Dispose()
        {
            File.Delete(Template);
        }
    }

    public class SpatialTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture fixture;

        public SpatialTests(DatabaseFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void Creat_Dwg_Database_BuildsSpatialLayerTables()
        {
            SQLiteConnection dwg_database = GC.OpenDatabase(fixture.Template, "", true, false);
            foreach (string layer in new[] { "GCD", "GCD1" })
            {
                // The geometry_columns row is matched against the lower-cased layer name, with
                // SRID 4326 and the spatial index enabled.
                Assert.Equal(1L, GCTests.Scalar(dwg_database, string.Format(
                    "select count(*) from geometry_columns where f_table_name = '{0}' and f_geometry_column = 'geometry' and srid = 4326 and spatial_index_enabled = 1",
                    layer.ToLowerInvariant())));
                Assert.Equal(1L, GCTests.Scalar(dwg_database, string.Format("select count(*) from sqlite_master where type = 'index' and name = 'idx_{0}'", layer)));
            }
            GC.CloseDatabase(dwg_database, false, false);
        }

        [Fact]
        public void Creat_Dwg_Database_OnExistingFile_RebuildsEmptyLayerTables()
        {
            string path = fixture.Copy();
            SQLiteConnection dwg_database = GC.OpenDatabase(path, "", true, true);
            GC.Add_point_db(dwg_database, "GCD", 1, "Point", "", 100.5, 200.25, 12.3, "POINT(100.5 200.25)");
            GC.CloseDatabase(dwg_database, true, false);

            // Building again over a file that already holds a point must succeed and start from
            // scratch.
            Assert.True(GC.Creat_Dwg_Database(path));
            dwg_database = GC.OpenDatabase(path, "", true, false);
            // Both the layer table and its R-tree idx_GCD_Geometry must be empty, and the 2 in the
            // next check shows that no duplicate geometry_columns entries are left.
            Assert.Equal(0L, GCTests.Scalar(dwg_database, "select (select count(*) from GCD) + (select count(*) from idx_GCD_Geometry)"));
            Assert.Equal(2L, GCTests.Scalar(dwg_database, "select count(*) from geometry_columns where spatial_index_enabled = 1"));
            GC.CloseDatabase(dwg_database, false, false);
            File.Delete(path);
        }

        [Fact]
        public void Add_point_db_StoresPointWithGeometry()
        {
            string path = fixture.Copy();
            SQLiteConnection dwg_database = GC.OpenDatabase(path, "", true, true);
            GC.Add_point_db(dwg_database, "GCD", 1, "Point", "", 100.5, 200.25, 12.3, "POINT(100.5 200.25)");
            GC.Add_point_db(dwg_database, "GCD1", 2, "Point", "", 101, 201, 13.5, "POINT(101 201)");
            GC.CloseDatabase(dwg_database, true, true);

            dwg_database = GC.OpenDatabase(path, "", true, false);
            // SQLite writes the REAL value 101 as 101.0 when concatenating, while AsText writes
            // POINT(101 201), which explains the two expected strings.
            string row = "select Layer||' '||X||' '||Y||' '||Elevation||' '||AsText(Geometry) from {0} where ObjectHandle = {1}";
            Assert.Equal("GCD 100.5 200.25 12.3 POINT(100.5 200.25)", GCTests.Scalar(dwg_database, string.Format(row, "GCD", 1)));
            Assert.Equal("GCD1 101.0 201.0 13.5 POINT(101 201)", GCTests.Scalar(dwg_database, string.Format(row, "GCD1", 2)));
            // A point's bounding box has xmin = xmax = 100.5 and ymin = ymax = 200.25, so this
            // containment query finds exactly the one stored point and shows that the index was
            // filled.
            Assert.Equal(1L, GCTests.Scalar(dwg_database, "select count(*) from idx_GCD_Geometry where xmin <= 100.5 and xmax >= 100.5 and ymin <= 200.25 and ymax >= 200.25"));
            GC.CloseDatabase(dwg_database, false, false);
            File.Delete(path);
        }
    }
}
