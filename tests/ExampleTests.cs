/*
 * Calls Program.Main in-process with the console redirected to string writers, checking its exit
 * code and what it prints, both for a full argument list and for one without columns.
 */
namespace Tests {
    using System;
    using System.IO;
    using Example;
    using Xunit;

    public class ExampleTests {
        [Fact]
        public void PrintsTheProceduresForTheTableGiven() {
            StringWriter output = new StringWriter();
            // SetOut swaps the writer for the whole process, so Main's Console.Out writes land in
            // this StringWriter.
            Console.SetOut(output);
            int code = Program.Main(new[] { "--return", "Orders", "Id", "Id:Int32", "Title:AnsiString:50", "bcd:DateTime" });
            string text = output.ToString();
            Assert.Equal(0, code);
            Assert.Contains("CREATE PROCEDURE [dbo].[Orders_Insert]", text);
            Assert.Contains("@Id int OUTPUT", text);
            Assert.Contains("@Title varchar(50)", text);
            Assert.Contains("CREATE PROCEDURE [dbo].[Orders_Update]", text);
            Assert.Contains("CREATE PROCEDURE [dbo].[Orders_Delete]", text);
        }

        [Fact]
        public void WithoutATableShowsTheUsage() {
            StringWriter error = new StringWriter();
            Console.SetError(error);
            // After the flag only the table and key remain, two arguments where Main needs three,
            // so it returns 1 and prints the template's file name.
            Assert.Equal(1, Program.Main(new[] { "--return", "Orders", "Id" }));
            Assert.Contains("OCP_sql_SP.cst", error.ToString());
            Assert.Contains("usage: [--return] <Table> <KeyColumn>", error.ToString());
        }
    }
}
