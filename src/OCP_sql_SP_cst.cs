/*
 * Generates T-SQL for three stored procedures, Insert, Update and Delete, from the table held in
 * SourceTable, so that the CodeSmith engine can render them. CreateChildControls registers
 * __RenderMethod1 as the render delegate, and that single method writes all three procedures in
 * order, writing to both the passed writer and Response. Only the first primary key column is used
 * as the key. Columns named bcd, bmd, bcperson and bmperson, compared lower-cased, are either left
 * out or given server values at fixed places. Before each comma-separated list, LastWrittenColumn
 * finds the index that ends it, so no comma follows the final item.
 */
namespace _CodeSmith {
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.IO;
    using CodeSmith.BaseTemplates;
    using CodeSmith.Engine;
    using SchemaExplorer;

    public class OCP_sql_SP_cst : SqlCodeTemplate {
        private TableSchema _sourceTable;
        /// <summary>
        /// Backs ISReturn. When true, the Insert procedure takes the key as its first parameter and
        /// assigns the new key value to it after the insert.
        /// </summary>
        private bool _iSReturn;
        
        public string SampleMethod() {
            return "Method output.";
        }

        /// <summary>
        /// Must be set before rendering, because the render method reads Columns and PrimaryKey
        /// from it throughout. The setter raises OnPropertyChanged so the host sees each new table.
        /// </summary>
        [Category("Context")]
        [Description("Table to get the data from.")]
        public TableSchema SourceTable {
            get {
                return this._sourceTable;
            }
            set {
                this._sourceTable = value;
                base.OnPropertyChanged("SourceTable");
            }
        }

        /// <summary>
        /// Despite its description text, this is a flag and not a table. It only decides whether
        /// the Insert procedure exposes and fills the key. SetPropertyDefaults starts it as false.
        /// </summary>
        [Description("Table to get the Sequence from.")]
        [Category("Context")]
        [Optional()]
        public bool ISReturn {
            get {
                return this._iSReturn;
            }
            set {
                this._iSReturn = value;
                base.OnPropertyChanged("ISReturn");
            }
        }

        /// <summary>
        /// A new RuntimeCodeTemplateInfo is built on every read. Its values are fixed, so each
        /// instance reports the same thing.
        /// </summary>
        [Browsable(false)]
        public override ICodeTemplateInfo CodeTemplateInfo {
            get {
                return new RuntimeCodeTemplateInfo();
            }
        }

        /// <summary>
        /// Fixed descriptive metadata for the template. GetContent returns an empty string and
        /// Refresh does nothing, so nothing here is reloaded at run time.
        /// </summary>
        public class RuntimeCodeTemplateInfo : ICodeTemplateInfo {
            internal RuntimeCodeTemplateInfo() {
            }
            public DateTime DateCreated {
                get {
                    return new DateTime(634230936778593750L);
                }
            }
            public DateTime DateModified {
                get {
                    return new DateTime(634230936788593750L);
                }
            }
            public string Description {
                get {
                    return "Generates standard CRUD procedures based on a database table schema.";
                }
            }
            public string DirectoryName {
                get {
                    return "C:\\Documents and Settings\\Administrator\\桌面\\";
                }
            }
            public string FileName {
                get {
                    return "OCP_sql_SP.cst";
                }
            }
            public string FullPath {
                get {
                    return "C:\\Documents and Settings\\Administrator\\桌面\\OCP_sql_SP.cst";
                }
            }
            public string CodeBehind {
                get {
                    return "";
                }
            }
            public string Language {
                get {
                    return "C#";
                }
            }
            public string TargetLanguage {
                get {
                    return "T-SQL";
                }
            }
            public string TemplateEncoding {
                get {
                    return "UTF-8";
                }
            }
            public CodeTemplateOutputType OutputType {
                get {
                    return CodeTemplateOutputType.Normal;
                }
            }
            public string CodeSmithVersion {
                get {
                    return "5.2.2.11561";
                }
            }
            public string[] FileDependencies {
                get {
                    string[] file_dependencies = new string[1];
                    file_dependencies[0] = "C:\\Documents and Settings\\Administrator\\桌面\\OCP_sql_SP.cst";
                    return file_dependencies;
                }
            }
            public string[] AssemblyDependencies {
                get {
                    string[] assembly_dependencies = new string[3];
                    assembly_dependencies[0] = "C:\\WINDOWS\\assembly\\GAC_32\\CodeSmith.BaseTemplates\\5.0.0.0__9fd61cdb91609a7a\\CodeSmith.BaseTemplates.dll";
                    assembly_dependencies[1] = "C:\\WINDOWS\\assembly\\GAC_32\\CodeSmith.CustomProperties\\5.0.0.0__9fd61cdb91609a7a\\CodeSmith.CustomProperties.dll";
                    assembly_dependencies[2] = "C:\\WINDOWS\\assembly\\GAC_32\\SchemaExplorer\\5.0.0.0__9fd61cdb91609a7a\\SchemaExplorer.dll";
                    return assembly_dependencies;
                }
            }
            public string GetContent() {
                return String.Empty;
            }
            public void Refresh() {
            }
            public override int GetHashCode() {
                return -1757814448;
            }
        }
        /// <summary>
        /// Returns the same constant as RuntimeCodeTemplateInfo, so every instance of the template
        /// hashes equal.
        /// </summary>
        public override int GetHashCode() {
            return -1757814448;
        }

        /// <summary>
        /// The DelegateControl added here is how the engine reaches __RenderMethod1, so without
        /// this step nothing is rendered.
        /// </summary>
        protected override void CreateChildControls() {
            DelegateControl delegateControl0 = new DelegateControl();
            delegateControl0.RenderMethod = new RenderMethod(this.__RenderMethod1);
            this.Controls.Add(delegateControl0);
        }

        protected override void SetPropertyDefaults() {
            // The property is found by name through reflection, so renaming ISReturn without
            // updating this string breaks the default.
            this.ParseDefaultValue(this.GetType().GetProperty("ISReturn"), "False");
        }
        
        protected override void SetUnknownDirectiveAttributes() {
        }
        
        /// <summary>
        /// Assumes SourceTable is set and has a primary key with at least one member column,
        /// because PrimaryKey.MemberColumns[0] is read from start to end. Other members of a
        /// composite key are treated as ordinary columns.
        /// </summary>
        private void __RenderMethod1(TextWriter writer, Control control) {
            
writer.WriteLine();
writer.WriteLine();
writer.WriteLine();
writer.WriteLine();
// A SQL comment header naming the table, written before each procedure.
this.Response.WriteLine("--" + this.SourceTable.Name + "--??????");
writer.WriteLine();
writer.Write("CREATE PROCEDURE [dbo].[");
writer.Write(this.SourceTable.Name);
writer.WriteLine("_Insert]");
writer.WriteLine("(");
// With ISReturn set, the key is written first with the second argument of GetSqlParameterStatement
// set to true, so that the end of the procedure can assign to it.
if ((this.ISReturn == true))
{
this.Response.Write("   " + this.GetSqlParameterStatement(this.SourceTable.PrimaryKey.MemberColumns[0], true) + ",\r\n");
}

// For columns [id (key), name, bcd, bmd, bmperson], the key and the three listed names are
// skipped, so this is 1. That means name is written without a trailing comma.
int lastInsertParameter = this.LastWrittenColumn(true, "bcd", "bmd", "bmperson");
int columnIndex0 = 0;
for (; (columnIndex0 < this.SourceTable.Columns.Count); columnIndex0 = (columnIndex0 + 1))
{
// The key is left out here because the ISReturn branch handles it. bcd, bmd and bmperson are left
// out because the VALUES list fills them itself. bcperson stays a parameter, since the bmperson
// column takes its value.
if (((((this.SourceTable.Columns[columnIndex0].Name != this.SourceTable.PrimaryKey.MemberColumns[0].Name) 
& (this.SourceTable.Columns[columnIndex0].Name.ToLower() != "bcd")) 
& (this.SourceTable.Columns[columnIndex0].Name.ToLower() != "bmd")) 
& (this.SourceTable.Columns[columnIndex0].Name.ToLower() != "bmperson")))
{
// A comma follows every parameter but the last one written.
this.Response.Write("   " + this.GetSqlParameterStatement(this.SourceTable.Columns[columnIndex0], false));
if ((columnIndex0 < lastInsertParameter))
{
this.Response.Write(",");
}
this.Response.Write("\r\n");
}
}

writer.WriteLine(")");
writer.WriteLine("As");
writer.WriteLine();
writer.WriteLine("begin");
// An AnsiString key of size 36 is generated in the procedure: @p_ plus the key name is declared
// and set from NEWID(), then inserted with the row. Any other key type is left out of the insert.
if (((this.SourceTable.PrimaryKey.MemberColumns[0].DataType == DbType.AnsiString) 
& (this.SourceTable.PrimaryKey.MemberColumns[0].Size == 36)))
{
this.Response.Write(" declare @p_" + this.SourceTable.PrimaryKey.MemberColumns[0].Name + " varchar(36);\r\n");
this.Response.Write("  set @p_" + this.SourceTable.PrimaryKey.MemberColumns[0].Name + "=NEWID();\r\n");
}
writer.Write("INSERT INTO ");
writer.Write(this.SourceTable.Name);
writer.WriteLine(" (");

// The INSERT column and VALUES lists write the same columns, so both end at this one.
int lastInsertColumn = this.LastWrittenColumn(!((this.SourceTable.PrimaryKey.MemberColumns[0].DataType == DbType.AnsiString) 
& (this.SourceTable.PrimaryKey.MemberColumns[0].Size == 36)));
// The key counts toward lastInsertColumn only for the size-36 AnsiString case, because only then
// does it appear in the column list. For an int key [id, name], this is 1.
int columnIndex1 = 0;
for (; (columnIndex1 < this.SourceTable.Columns.Count); columnIndex1 = (columnIndex1 + 1))
{
// Every non-key column is listed, including bcd, bmd and bmperson, since the VALUES loop supplies
// a value for each of them.
if ((this.SourceTable.Columns[columnIndex1].Name != this.SourceTable.PrimaryKey.MemberColumns[0].Name))
{
writer.Write("    ");
writer.Write(this.SourceTable.Columns[columnIndex1].Name);
if ((columnIndex1 < lastInsertColumn))
{
writer.Write(",");
}
writer.WriteLine();
}
else
{
if (((this.SourceTable.PrimaryKey.MemberColumns[0].DataType == DbType.AnsiString) 
& (this.SourceTable.PrimaryKey.MemberColumns[0].Size == 36)))
{
writer.Write("    ");
writer.Write(this.SourceTable.Columns[columnIndex1].Name);
if ((columnIndex1 < lastInsertColumn))
{
writer.Write(",");
}
writer.WriteLine();
}
}
}

writer.WriteLine(") VALUES (");

// Each branch below writes exactly one item for every column the column list wrote, in the same
// order, so the same lastInsertColumn index ends both lists.
int columnIndex2 = 0;
for (; (columnIndex2 < this.SourceTable.Columns.Count); columnIndex2 = (columnIndex2 + 1))
{
if ((this.SourceTable.Columns[columnIndex2].Name != this.SourceTable.PrimaryKey.MemberColumns[0].Name))
{
if ((((this.SourceTable.Columns[columnIndex2].Name.ToLower() != "bcd") 
& (this.SourceTable.Columns[columnIndex2].Name.ToLower() != "bmd")) 
& (this.SourceTable.Columns[columnIndex2].Name.ToLower() != "bmperson")))
{
// The parameter name is the column name trimmed and lower-cased.
this.Response.Write("    @" + this.SourceTable.Columns[columnIndex2].Name.Trim().ToLower());
if ((columnIndex2 < lastInsertColumn))
{
this.Response.Write(",");
}
this.Response.Write("\r\n");
}
// bcd and bmd are stamped with the server time instead of a parameter.
if (((this.SourceTable.Columns[columnIndex2].Name.ToLower() == "bcd") 
| (this.SourceTable.Columns[columnIndex2].Name.ToLower() == "bmd")))
{
this.Response.Write("    getdate()");
if ((columnIndex2 < lastInsertColumn))
{
this.Response.Write(",");
}
this.Response.Write("\r\n");
}
// The bmperson column is filled from the @bcperson parameter, so creator and modifier get the same
// value on insert.
if ((this.SourceTable.Columns[columnIndex2].Name.ToLower() == "bmperson"))
{
this.Response.Write("    @bcperson");
if ((columnIndex2 < lastInsertColumn))
{
this.Response.Write(",");
}
this.Response.Write("\r\n");
}
}
else
{
// A size-36 AnsiString key takes the NEWID() value declared above. For other key types this branch
// writes nothing, matching the column list.
if (((this.SourceTable.PrimaryKey.MemberColumns[0].DataType == DbType.AnsiString) 
& (this.SourceTable.PrimaryKey.MemberColumns[0].Size == 36)))
{
this.Response.Write("    @p_" + this.SourceTable.PrimaryKey.MemberColumns[0].Name);
if ((columnIndex2 < lastInsertColumn))
{
this.Response.Write(",");
}
this.Response.Write("\r\n");
}
}
}

writer.WriteLine(")");
if ((this.ISReturn == true))
{
// For the generated key, the procedure copies @p_ into the key parameter. Otherwise it reads the
// key with scope_identity() after the insert.
if (((this.SourceTable.PrimaryKey.MemberColumns[0].DataType == DbType.AnsiString) 
& (this.SourceTable.PrimaryKey.MemberColumns[0].Size == 36)))
{
writer.Write("\tset @");
writer.Write(this.SourceTable.PrimaryKey.MemberColumns[0].Name);
writer.Write("=@p_");
writer.Write(this.SourceTable.PrimaryKey.MemberColumns[0].Name);
writer.WriteLine();
}
else
{
writer.WriteLine();
writer.Write("set @");
writer.Write(this.SourceTable.PrimaryKey.MemberColumns[0].Name);
writer.WriteLine("=scope_identity()  ");
}
}
writer.WriteLine("end");
writer.WriteLine("go");
writer.WriteLine();
this.Response.WriteLine("--------------------------------------");
writer.WriteLine();
writer.WriteLine();
writer.WriteLine();
this.Response.WriteLine("--" + this.SourceTable.Name + "--??????");
writer.WriteLine();
writer.Write("CREATE PROCEDURE [dbo].[");
writer.Write(this.SourceTable.Name);
writer.WriteLine("_Update]");
writer.WriteLine("(");

// Update parameters include the key, which the WHERE clause needs, and bmperson. They leave out
// bcd, bmd and bcperson, which the update never takes from the caller.
int lastUpdateParameter = this.LastWrittenColumn(false, "bcd", "bmd", "bcperson");
int columnIndex3 = 0;
for (; (columnIndex3 < this.SourceTable.Columns.Count); columnIndex3 = (columnIndex3 + 1))
{
if ((((this.SourceTable.Columns[columnIndex3].Name.ToLower() != "bcd") 
& (this.SourceTable.Columns[columnIndex3].Name.ToLower() != "bmd")) 
& (this.SourceTable.Columns[columnIndex3].Name.ToLower() != "bcperson")))
{
this.Response.Write("   " + this.GetSqlParameterStatement(this.SourceTable.Columns[columnIndex3], false));
if ((columnIndex3 < lastUpdateParameter))
{
this.Response.Write(",");
}
this.Response.Write("\r\n");
}
}

writer.WriteLine(")");
writer.WriteLine("As");
writer.WriteLine();
writer.WriteLine("begin");
writer.WriteLine();
writer.Write("UPDATE ");
writer.Write(this.SourceTable.Name);
writer.WriteLine(" SET");

// Every column but the key is set; the key is left out by name and only matched in the WHERE clause.
int lastSetColumn = this.LastWrittenColumn(true, "bcd", "bcperson");
// Only bcd and bcperson are skipped, besides the key, because bmd is still written below as
// getdate(). For [id, name, bmd] this is 2, so name gets a comma and bmd does not.
int columnIndex4 = 0;
for (; (columnIndex4 < this.SourceTable.Columns.Count); columnIndex4 = (columnIndex4 + 1))
{
if (((((this.SourceTable.Columns[columnIndex4].Name != this.SourceTable.PrimaryKey.MemberColumns[0].Name) 
& (this.SourceTable.Columns[columnIndex4].Name.ToLower() != "bcd")) 
& (this.SourceTable.Columns[columnIndex4].Name.ToLower() != "bmd")) 
& (this.SourceTable.Columns[columnIndex4].Name.ToLower() != "bcperson")))
{
this.Response.Write("    " + this.SourceTable.Columns[columnIndex4].Name + "=@" + this.SourceTable.Columns[columnIndex4].Name);
if ((columnIndex4 < lastSetColumn))
{
this.Response.Write(",");
}
this.Response.Write("\r\n");
}
// bmd is written here rather than in the branch above, so its comma also depends on lastSetColumn.
if ((this.SourceTable.Columns[columnIndex4].Name.ToLower() == "bmd"))
{
this.Response.Write("    " + this.SourceTable.Columns[columnIndex4].Name + "=getdate()");
if ((columnIndex4 < lastSetColumn))
{
this.Response.Write(",");
}
this.Response.Write("\r\n");
}
}

// Only the first key column is matched, so exactly the row whose key equals the @key parameter is
// updated.
writer.WriteLine("WHERE");
writer.Write("\t");
writer.Write(this.SourceTable.PrimaryKey.MemberColumns[0].Name);
writer.Write("=@");
writer.Write(this.SourceTable.PrimaryKey.MemberColumns[0].Name);
writer.WriteLine(";");
writer.WriteLine("end");
writer.WriteLine("GO");
writer.WriteLine();
writer.WriteLine();
this.Response.WriteLine("--------------------------------------");
writer.WriteLine();
this.Response.WriteLine("--" + this.SourceTable.Name + "--??????");
writer.WriteLine();
writer.Write("CREATE PROCEDURE [dbo].[");
writer.Write(this.SourceTable.Name);
writer.WriteLine("_Delete]");
// The Delete procedure takes a comma-separated list of keys in a varchar(2000) parameter named
// after the key plus str, and reports problems through @ErrorMessageStr.
writer.Write("    @");
writer.Write(this.SourceTable.PrimaryKey.MemberColumns[0].Name);
writer.WriteLine("str varchar(2000) ,");
writer.WriteLine("    @ErrorMessageStr nvarchar(200) OUTPUT ");
writer.WriteLine("as ");
writer.WriteLine("begin");
writer.WriteLine("    DECLARE @PointerPrev int ");
writer.WriteLine("    DECLARE @PointerCurr int ");
// @TId holds one key from the list. It is varchar(50) for AnsiString or String keys and int for
// every other type.
if (((this.SourceTable.PrimaryKey.MemberColumns[0].DataType == DbType.AnsiString) 
| (this.SourceTable.PrimaryKey.MemberColumns[0].DataType == DbType.String)))
{
writer.WriteLine("\tDECLARE @TId varchar(50) ");
}
else
{
writer.WriteLine("    DECLARE @TId int ");
}
writer.WriteLine("    declare @recordcount int ");
writer.WriteLine("    declare @sql nvarchar(2000)");
writer.WriteLine("    declare @error int ");
writer.WriteLine("    Set @error=0 ");
writer.WriteLine("    Set @PointerPrev=1 ");
writer.WriteLine("    begin transaction ");
// Splits the list on commas. For "3,7,9": the comma at 2 yields "3" and PointerPrev becomes 3, the
// comma at 4 yields "7" and PointerPrev becomes 5, then no comma is found and the loop breaks. The
// text after the final comma is handled after the loop.
writer.Write("    while (@PointerPrev < LEN(@");
writer.Write(this.SourceTable.PrimaryKey.MemberColumns[0].Name);
writer.WriteLine("str)) ");
writer.WriteLine("    Begin ");
writer.Write("        Set @PointerCurr=CharIndex(',',@");
writer.Write(this.SourceTable.PrimaryKey.MemberColumns[0].Name);
writer.WriteLine("str,@PointerPrev) ");
writer.WriteLine("        if(@PointerCurr>0) ");
writer.WriteLine("        Begin ");
writer.Write("            set @TId=SUBSTRING(@");
writer.Write(this.SourceTable.PrimaryKey.MemberColumns[0].Name);
writer.WriteLine("str,@PointerPrev,@PointerCurr-@PointerPrev)");
writer.WriteLine("            set @recordcount=0");
writer.WriteLine("\t\t\t--??????????????????????????????");
if (((this.SourceTable.PrimaryKey.MemberColumns[0].DataType == DbType.AnsiString) 
| (this.SourceTable.PrimaryKey.MemberColumns[0].DataType == DbType.String)))
{
// The count query is emitted inside a SQL comment, so @recordcount stays 0 and the delete branch
// is the one that runs.
writer.Write("        --select @recordcount=count(*)   from SYS_MODULE where ");
writer.Write(this.SourceTable.PrimaryKey.MemberColumns[0].Name);
writer.WriteLine("= @TId");
}
else
{
writer.Write("\t\t --select @recordcount=count(*)   from SYS_MODULE where ");
writer.Write(this.SourceTable.PrimaryKey.MemberColumns[0].Name);
writer.WriteLine("= cast(@TId as varchar(10))");
}
writer.WriteLine("\t    if(@recordcount=0)");
writer.WriteLine("            begin");
if (((this.SourceTable.PrimaryKey.MemberColumns[0].DataType == DbType.AnsiString) 
| (this.SourceTable.PrimaryKey.MemberColumns[0].DataType == DbType.String)))
{
// The string-key and non-string-key branches differ only in leading whitespace. Both compare the
// key to @TId.
writer.Write("\t        set @sql='delete from ");
writer.Write(this.SourceTable.Name);
writer.Write(" where ");
writer.Write(this.SourceTable.PrimaryKey.MemberColumns[0].Name);
writer.WriteLine("=@TId'");
}
else
{
writer.Write("\t\tset @sql='delete from ");
writer.Write(this.SourceTable.Name);
writer.Write(" where ");
writer.Write(this.SourceTable.PrimaryKey.MemberColumns[0].Name);
writer.WriteLine("=@TId'");
}
// @TId is always passed as varchar(50). For an int key, the int value is converted when it is
// bound.
writer.WriteLine("\t\t\texec sp_executesql @sql, N'@TId varchar(50)', @TId");
writer.WriteLine("\t\t\tif (@@error <> 0) set @error=1");
writer.WriteLine("            end");
writer.WriteLine("\t    else");
writer.WriteLine("                set @ErrorMessageStr='?????????????????????????????????????????????' ");
// Moves past the comma so the next CharIndex search starts at the following key.
writer.WriteLine("            SET @PointerPrev = @PointerCurr+1 ");
writer.WriteLine("        End ");
writer.WriteLine("        else ");
writer.WriteLine("            Break ");
writer.WriteLine("    End ");
writer.WriteLine("     --????????????????????????");
// Takes the text after the last comma. For "3,7,9" with PointerPrev 5 and LEN 5, this yields "9".
// For a single key "3" the loop never runs, and SUBSTRING from 1 for 1 character yields "3".
writer.Write("     set @TId=SUBSTRING(@");
writer.Write(this.SourceTable.PrimaryKey.MemberColumns[0].Name);
writer.Write("str,@PointerPrev,LEN(@");
writer.Write(this.SourceTable.PrimaryKey.MemberColumns[0].Name);
writer.WriteLine("str)-@PointerPrev+1) ");
writer.WriteLine("     set @recordcount=0");
if (((this.SourceTable.PrimaryKey.MemberColumns[0].DataType == DbType.AnsiString) 
| (this.SourceTable.PrimaryKey.MemberColumns[0].DataType == DbType.String)))
{
writer.Write("        --select @recordcount=count(*)   from SYS_MODULE where ");
writer.Write(this.SourceTable.PrimaryKey.MemberColumns[0].Name);
writer.WriteLine("= @TId");
}
else
{
writer.Write("\t\t --select @recordcount=count(*)   from SYS_MODULE where ");
writer.Write(this.SourceTable.PrimaryKey.MemberColumns[0].Name);
writer.WriteLine("= cast(@TId as varchar(10))");
}
writer.WriteLine("\t    if(@recordcount=0)");
writer.WriteLine("            begin");
if (((this.SourceTable.PrimaryKey.MemberColumns[0].DataType == DbType.AnsiString) 
| (this.SourceTable.PrimaryKey.MemberColumns[0].DataType == DbType.String)))
{
writer.Write("\t        set @sql='delete from ");
writer.Write(this.SourceTable.Name);
writer.Write(" where ");
writer.Write(this.SourceTable.PrimaryKey.MemberColumns[0].Name);
writer.WriteLine("=@TId'");
}
else
{
writer.Write("\t\tset @sql='delete from ");
writer.Write(this.SourceTable.Name);
writer.Write(" where ");
writer.Write(this.SourceTable.PrimaryKey.MemberColumns[0].Name);
writer.WriteLine("=@TId'");
}
writer.WriteLine("\t        exec sp_executesql @sql, N'@TId varchar(50)', @TId");
writer.WriteLine("\t        if (@@error <> 0) set @error=1");
writer.WriteLine("            end");
writer.WriteLine("\t    else");
writer.WriteLine("                set @ErrorMessageStr='?????????????????????????????????????????????' ");
writer.WriteLine("   ");
// @error records a failure of any delete, so one failed key rolls back the whole list.
writer.WriteLine("IF (@error <> 0)");
writer.WriteLine("   begin   ");
writer.WriteLine("    set @ErrorMessageStr='????????????!' ");
writer.WriteLine("    ROLLBACK TRANSACTION ");
writer.WriteLine("    Return ");
writer.WriteLine("   end");
writer.WriteLine();
// Reached only when @error stayed 0, so every delete in the list is committed together.
writer.WriteLine("COMMIT TRANSACTION");
writer.WriteLine("Return ");
writer.WriteLine("end      ");
writer.WriteLine("GO");
writer.WriteLine();
        }

        /// <summary>
        /// The index of the last column that a list writes, so that no comma follows it. The key is
        /// left out when skipKey is set, and so is any column whose lower-cased name is skipped.
        /// </summary>
        private int LastWrittenColumn(bool skipKey, params string[] skippedNames) {
            // Returns -1 when no column is written, so the index < last test never adds a comma.
            // skippedNames must be given in lower case, since only the column name is lower-cased
            // before the compare.
            int lastIndex = -1;
            for (int columnIndex = 0; columnIndex < this.SourceTable.Columns.Count; columnIndex++) {
                string name = this.SourceTable.Columns[columnIndex].Name;
                // A column counts when it is not the skipped key and its lower-cased name is not
                // in skippedNames. Because the highest such index is kept, it is the one written
                // last.
                if (!(skipKey && name == this.SourceTable.PrimaryKey.MemberColumns[0].Name) && Array.IndexOf(skippedNames, name.ToLower()) < 0) {
                    lastIndex = columnIndex;
                }
            }
            return lastIndex;
        }
    }
}
