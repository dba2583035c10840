/*
 * Turns the command-line arguments into a table schema, hands it to the procedure template and
 * writes the rendered SQL to standard output, returning 0. With too few arguments it instead
 * writes the template's file name, description and target language and a usage line to standard
 * error, and returns 1.
 */
namespace Example {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using _CodeSmith;
    using CodeSmith.Engine;
    using SchemaExplorer;

    /// <summary>
    /// Does the template host's part: builds the table given on the command line, hands it to the
    /// template and renders the procedures to standard output.
    /// </summary>
    public static class Program {
        public static int Main(string[] args) {
            OCP_sql_SP_cst template = new OCP_sql_SP_cst();
            // The flag counts only as the very first argument; anywhere else it would be read as a
            // column spec.
            bool isReturn = args.Length > 0 && args[0] == "--return";
            string[] rest = isReturn ? args.Skip(1).ToArray() : args;
            // Table, key and at least one column are required; "--return Orders Id" leaves two, so
            // only the usage is printed.
            if (rest.Length < 3) {
                ICodeTemplateInfo info = template.CodeTemplateInfo;
                Console.Error.WriteLine(info.FileName + ": " + info.Description + " (" + info.TargetLanguage + ")");
                Console.Error.WriteLine("usage: [--return] <Table> <KeyColumn> <Column>:<DbType>[:<Size>] ...");
                return 1;
            }

            List<ColumnSchema> columns = new List<ColumnSchema>();
            foreach (string column in rest.Skip(2)) {
                string[] parts = column.Split(':');
                // The size part is optional: "Title:AnsiString:50" gives 50 and "Id:Int32" gives
                // 0. A size that is not a number, or a type name that is not a DbType member,
                // throws out of Main.
                int size = parts.Length > 2 ? int.Parse(parts[2]) : 0;
                columns.Add(new ColumnSchema(parts[0], Enum.Parse<DbType>(parts[1]), size));
            }
            // The key must also be one of the column specs, matched by exact name; if none
            // matches, First throws InvalidOperationException.
            ColumnSchema key = columns.First(column => column.Name == rest[1]);
            template.SourceTable = new TableSchema(rest[0], columns, new PrimaryKeySchema(new[] { key }));
            if (isReturn) {
                template.ISReturn = true;
            }
            template.Render(Console.Out);
            return 0;
        }
    }
}
