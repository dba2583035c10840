// Stand-in for the template host's schema assembly, which no registry serves. Its classes hold the
// table schema that their creator gives them, with only the members the template reads.
namespace SchemaExplorer {
    using System.Collections.Generic;
    using System.Data;

    public class ColumnSchema {
        public ColumnSchema(string name, DbType dataType, int size) {
            this.Name = name;
            this.DataType = dataType;
            this.Size = size;
        }

        public string Name { get; }

        public DbType DataType { get; }

        public int Size { get; }
    }

    public class PrimaryKeySchema {
        public PrimaryKeySchema(IReadOnlyList<ColumnSchema> memberColumns) {
            this.MemberColumns = memberColumns;
        }

        public IReadOnlyList<ColumnSchema> MemberColumns { get; }
    }

    public class TableSchema {
        public TableSchema(string name, IReadOnlyList<ColumnSchema> columns, PrimaryKeySchema primaryKey) {
            this.Name = name;
            this.Columns = columns;
            this.PrimaryKey = primaryKey;
        }

        public string Name { get; }

        public IReadOnlyList<ColumnSchema> Columns { get; }

        public PrimaryKeySchema PrimaryKey { get; }
    }
}
