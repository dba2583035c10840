/*
 * Renders the procedure template straight into a string for small sample tables and checks its
 * Insert, Update and Delete procedures. Procedure cuts one procedure out of the rendered text, and
 * Lines cuts out the list between two markers, so assertions can compare whole parameter, column
 * and value lists in order. The sample tables mix ordinary columns with the columns named
 * bcperson, bcd, bmperson and bmd, which the tests show each procedure treating differently from
 * ordinary columns.
 */
namespace Tests {
    using System.Data;
    using System.IO;
    using System.Linq;
    using _CodeSmith;
    using CodeSmith.Engine;
    using SchemaExplorer;
    using Xunit;

    public class TemplateTests {
        private static readonly ColumnSchema IntKey = new ColumnSchema("Id", DbType.Int32, 4);

        /// <summary>
        /// The key comes first, followed by two ordinary columns and then bcperson, bcd, bmperson
        /// and bmd.
        /// </summary>
        private static TableSchema Orders(ColumnSchema key) {
            ColumnSchema[] columns = {
                key,
                new ColumnSchema("Title", DbType.AnsiString, 50),
                new ColumnSchema("Qty", DbType.Int32, 4),
                new ColumnSchema("bcperson", DbType.AnsiString, 20),
                new ColumnSchema("bcd", DbType.DateTime, 8),
                new ColumnSchema("bmperson", DbType.AnsiString, 20),
                new ColumnSchema("bmd", DbType.DateTime, 8)
            };
            return new TableSchema("Orders", columns, new PrimaryKeySchema(new[] { key }));
        }

        private static string Render(TableSchema table, bool isReturn) {
            OCP_sql_SP_cst template = new OCP_sql_SP_cst();
            template.SourceTable = table;
            if (isReturn) {
                template.ISReturn = true;
            }
            StringWriter writer = new StringWriter();
            template.Render(writer);
            // Line endings are normalised so the assertions can use "\n" whatever ending the
            // writer emits.
            return writer.ToString().Replace("\r\n", "\n");
        }

        private static string Procedure(string output, string name) {
            // Searching from start + 1 finds the next procedure, and the last one runs to the end
            // of the output; a name that is not found makes start -1 and Substring throw.
            int start = output.IndexOf("CREATE PROCEDURE [dbo].[" + name + "]");
            int end = output.IndexOf("CREATE PROCEDURE", start + 1);
            return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
        }

        /// <summary>
        /// The lines after the first <paramref name="from"/> up to the next <paramref name="to"/>,
        /// trimmed and without their trailing commas.
        /// </summary>
        private static string[] Lines(string text, string from, string to) {
            // For the marker "(\n", start lands just past the first opening parenthesis, which
            // opens the parameter list, and the block stops before the next "\n)\n"; "   @Title
            // varchar(50)," then becomes "@Title varchar(50)".
            int start = text.IndexOf(from) + from.Length;
            string block = text.Substring(start, text.IndexOf(to, start) - start);
            return block.Split('\n').Select(line => line.Trim().TrimEnd(',')).ToArray();
        }

        [Fact]
        public void InsertTakesOnlyOrdinaryColumnsAndStampsTheRest() {
            string output = Render(Orders(IntKey), false);
            Assert.True(output.IndexOf("[Orders_Insert]") < output.IndexOf("[Orders_Update]"));
            Assert.True(output.IndexOf("[Orders_Update]") < output.IndexOf("[Orders_Delete]"));

            string insert = Procedure(output, "Orders_Insert");
            // Insert takes the ordinary columns and bcperson but not the key, bcd, bmperson or
            // bmd; in VALUES both date columns get getdate(), bmperson reuses @bcperson, and
            // parameter names appear lowercased.
            Assert.Equal(new[] { "@Title varchar(50)", "@Qty int", "@bcperson varchar(20)" }, Lines(insert, "(\n", "\n)\n"));
            Assert.Equal(new[] { "Title", "Qty", "bcperson", "bcd", "bmperson", "bmd" }, Lines(insert, "INSERT INTO Orders (\n", "\n) VALUES"));
            Assert.Equal(new[] { "@title", "@qty", "@bcperson", "getdate()", "@bcperson", "getdate()" }, Lines(insert, ") VALUES (\n", "\n)\n"));

            // Here the key is last and the bm columns are absent, so the check is that the last
            // listed item carries no trailing comma and that absent columns are not emitted.
            ColumnSchema[] columns = { new ColumnSchema("Title", DbType.AnsiString, 50), new ColumnSchema("bcd", DbType.DateTime, 8), IntKey };
            string notes = Procedure(Render(new TableSchema("Notes", columns, new PrimaryKeySchema(new[] { IntKey })), false), "Notes_Insert");
            Assert.Contains("(\n   @Title varchar(50)\n)\n", notes);
            Assert.Contains("INSERT INTO Notes (\n    Title,\n    bcd\n) VALUES (\n    @title,\n    getdate()\n)\n", notes);
        }

        [Fact]
        public void InsertWithReturnHandsBackTheKey() {
            // With ISReturn and a string key, the key becomes an OUTPUT parameter filled from a
            // NEWID() value that is also inserted as the first column.
            string guid = Procedure(Render(Orders(new ColumnSchema("Id", DbType.AnsiString, 36)), true), "Orders_Insert");
            Assert.Equal("@Id varchar(36) OUTPUT", Lines(guid, "(\n", "\n)\n")[0]);
            Assert.Contains("declare @p_Id varchar(36);", guid);
            Assert.Contains("set @p_Id=NEWID();", guid);
            Assert.Equal("Id", Lines(guid, "INSERT INTO Orders (\n", "\n) VALUES")[0]);
            Assert.Equal("@p_Id", Lines(guid, ") VALUES (\n", "\n)\n")[0]);
            Assert.Contains("set @Id=@p_Id", guid);

            // With an int key the OUTPUT parameter is set from scope_identity() instead.
            string identity = Procedure(Render(Orders(IntKey), true), "Orders_Insert");
            Assert.Equal("@Id int OUTPUT", Lines(identity, "(\n", "\n)\n")[0]);
            Assert.Contains("set @Id=scope_identity()", identity);
        }

        [Fact]
        public void UpdateSetsEveryColumnButTheKeyAndCreationValues() {
            string update = Procedure(Render(Orders(IntKey), false), "Orders_Update");
            // Update takes the key first and every column except bcperson, bcd and bmd as
            // parameters; bmd is set to getdate(), and the key appears only in WHERE.
            Assert.Equal(new[] { "@Id int", "@Title varchar(50)", "@Qty int", "@bmperson varchar(20)" }, Lines(update, "(\n", "\n)\n"));
            Assert.Equal(new[] { "Title=@Title", "Qty=@Qty", "bmperson=@bmperson", "bmd=getdate()" }, Lines(update, " SET\n", "\nWHERE"));
            Assert.Contains("WHERE\n\tId=@Id;", update);

            ColumnSchema code = new ColumnSchema("Code", DbType.Int32, 4);
            // The key sits in the middle here, showing that it is left out of SET wherever it
            // stands.
            ColumnSchema[] columns = { new ColumnSchema("Label", DbType.AnsiString, 20), code, new ColumnSchema("Price", DbType.Decimal, 9) };
            string items = Procedure(Render(new TableSchema("Items", columns, new PrimaryKeySchema(new[] { code })), false), "Items_Update");
            Assert.Equal(new[] { "Label=@Label", "Price=@Price" }, Lines(items, " SET\n", "\nWHERE"));

            // With only the bc columns present, Title is the sole SET item.
            ColumnSchema[] stamped = { IntKey, new ColumnSchema("Title", DbType.AnsiString, 50), new ColumnSchema("bcperson", DbType.AnsiString, 20), new ColumnSchema("bcd", DbType.DateTime, 8) };
            string orders = Procedure(Render(new TableSchema("Orders", stamped, new PrimaryKeySchema(new[] { IntKey })), false), "Orders_Update");
            Assert.Contains("(\n   @Id int,\n   @Title varchar(50)\n)\n", orders);
            Assert.Contains(" SET\n    Title=@Title\nWHERE", orders);
        }

        [Fact]
        public void DeleteSplitsKeysHeldByTheKeyType() {
            string delete = Procedure(Render(Orders(IntKey), false), "Orders_Delete");
            // Delete takes its keys as one varchar(2000) string and holds each key in @TId,
            // declared with the key's type.
            Assert.Contains("@Idstr varchar(2000)", delete);
            Assert.Contains("DECLARE @TId int", delete);
            Assert.Contains("set @sql='delete from Orders where Id=@TId'", delete);
            string[] lines = delete.Split('\n').Select(line => line.Trim()).ToArray();
            int[] deletes = Enumerable.Range(0, lines.Length).Where(index => lines[index].StartsWith("exec sp_executesql")).ToArray();
            // Exactly two sp_executesql calls, each followed at once by an @@error check that sets
            // @error.
            Assert.Equal(2, deletes.Length);
            Assert.All(deletes, index => Assert.Equal("if (@@error <> 0) set @error=1", lines[index + 1]));
            Assert.Contains("Set @error=0", delete);
            Assert.Contains("IF (@error <> 0)", delete);

            // Both String and AnsiString keys give varchar(50) here, whereas the base template's
            // parameter statement would give nvarchar for String.
            foreach (DbType type in new[] { DbType.String, DbType.AnsiString }) {
                string text = Procedure(Render(Orders(new ColumnSchema("Id", type, 50)), false), "Orders_Delete");
                Assert.Contains("DECLARE @TId varchar(50)", text);
            }
        }

        [Fact]
        public void CodeTemplateInfoDescribesTheTemplate() {
            // These are the values that Program prints with its usage line.
            ICodeTemplateInfo info = new OCP_sql_SP_cst().CodeTemplateInfo;
            Assert.Equal("Generates standard CRUD procedures based on a database table schema.", info.Description);
            Assert.Equal("OCP_sql_SP.cst", info.FileName);
            Assert.Equal("T-SQL", info.TargetLanguage);
        }
    }
}
