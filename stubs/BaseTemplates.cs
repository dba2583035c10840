// Stand-in for the template host's base templates assembly, which no registry serves. It holds only
// what the template calls: the SQL Server parameter declaration of a column.
namespace CodeSmith.BaseTemplates {
    using System;
    using System.Data;
    using CodeSmith.Engine;
    using SchemaExplorer;

    public abstract class SqlCodeTemplate : CodeTemplate {
        public string GetSqlParameterStatement(ColumnSchema column, bool isOutput) {
            string statement = "@" + column.Name + " " + this.GetSqlType(column);
            return isOutput ? statement + " OUTPUT" : statement;
        }

        private string GetSqlType(ColumnSchema column) {
            switch (column.DataType) {
                case DbType.AnsiString: return "varchar(" + column.Size + ")";
                case DbType.AnsiStringFixedLength: return "char(" + column.Size + ")";
                case DbType.String: return "nvarchar(" + column.Size + ")";
                case DbType.StringFixedLength: return "nchar(" + column.Size + ")";
                case DbType.Binary: return "varbinary(" + column.Size + ")";
                case DbType.Boolean: return "bit";
                case DbType.Byte: return "tinyint";
                case DbType.Int16: return "smallint";
                case DbType.Int32: return "int";
                case DbType.Int64: return "bigint";
                case DbType.Decimal: return "decimal";
                case DbType.Currency: return "money";
                case DbType.Single: return "real";
                case DbType.Double: return "float";
                case DbType.Date: return "date";
                case DbType.DateTime: return "datetime";
                case DbType.Guid: return "uniqueidentifier";
                default: throw new NotSupportedException("No SQL Server type for DbType " + column.DataType + " of column " + column.Name + ".");
            }
        }
    }
}
