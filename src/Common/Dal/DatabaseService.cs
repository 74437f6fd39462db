/*
 * Creates Database objects from the connection string named Kingshop and provides two helpers for
 * DataSet work. ExecuteDataSetWithKey fills a DataSet on a connection of its own, with each
 * table's primary key. DataTableToSqlTmpTable copies a DataTable into a # temporary table on a
 * connection that the caller has already opened. On SQL Server such a table is visible only on the
 * connection that created it. The caller must therefore run every later command that reads the
 * table on that same connection, and do so before closing it.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;

namespace Torvoza.Common.Dal
{
    public class DatabaseService
    {
        /// <summary>
        /// 按程序配置中名为 Kingshop 的连接字符串新建数据库
        /// </summary>
        public static Database NewDatabase()
        {
            // If the configuration has no Kingshop entry, the indexer returns null and reading
            // ConnectionString throws.
            return new SqlDatabase(ConfigurationManager.ConnectionStrings["Kingshop"].ConnectionString);
        }

        /// <summary>
        /// 在新连接上执行命令, 把每个结果集连同主键填入 DataSet
        /// </summary>
        public static DataSet ExecuteDataSetWithKey(DbCommand dbCommand)
        {
            Database database = NewDatabase();
            // The connection is left closed here. DbDataAdapter.Fill opens a closed connection and
            // closes it again afterwards, and the using block disposes it once the filled DataSet
            // is returned.
            using (DbConnection dbConnection = database.CreateConnection())
            {
                dbCommand.Connection = dbConnection;
                DbDataAdapter adapter = database.GetDataAdapter();
                adapter.SelectCommand = dbCommand;
                // AddWithKey makes Fill read the key columns from the source, so each table gets a
                // PrimaryKey and its rows can be found by key.
                adapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                return ds;
            }
        }

        /// <summary>
        /// 在已打开的连接上建唯一命名的 # 临时表, 列同 DataTable, 填入未删除的行; 返回不带方括号的表名
        /// </summary>
        public static string DataTableToSqlTmpTable(Database database, DbConnection dbConnection, DataTable dataTable)
        {
            // Format "N" gives 32 hex digits without hyphens. Each call therefore gets a name of
            // its own, and two copies on the same connection do not collide.
            string tableName = "#tmp" + Guid.NewGuid().ToString("N");
            StringBuilder definitions = new StringBuilder();
            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            foreach (DataColumn column in dataTable.Columns)
            {
                // The first column gets no separator. For example, a string column A and an int
                // column B give "[A] NVARCHAR(4000) NULL, [B] INT NULL", "[A], [B]" and "@P0,
                // @P1".
                string separator = column.Ordinal == 0 ? "" : ", ";
                definitions.Append(separator + "[" + column.ColumnName + "] " + SqlTypeName(column.DataType) + " NULL");
                columns.Append(separator + "[" + column.ColumnName + "]");
                values.Append(separator + "@P" + column.Ordinal);
            }

            using (DbCommand dbCommand = database.GetSqlStringCommand("CREATE TABLE [" + tableName + "] (" + definitions + ")"))
            {
                dbCommand.Connection = dbConnection;
                dbCommand.ExecuteNonQuery();
            }

            using (DbCommand dbCommand = database.GetSqlStringCommand("INSERT INTO [" + tableName + "] (" + columns + ") VALUES (" + values + ")"))
            {
                dbCommand.Connection = dbConnection;
                // One parameter is made per column, named like its placeholder. The parameters are
                // kept in column order so they can be indexed by Ordinal, and each row only
                // changes their values.
                foreach (DataColumn column in dataTable.Columns)
                {
                    DbParameter parameter = dbCommand.CreateParameter();
                    parameter.ParameterName = "@P" + column.Ordinal;
                    dbCommand.Parameters.Add(parameter);
                }
                foreach (DataRow row in dataTable.Rows)
                {
                    // Deleted rows are skipped because reading their current values throws. Added,
                    // modified and unchanged rows are all inserted with their current values.
                    if (row.RowState == DataRowState.Deleted) continue;
                    foreach (DataColumn column in dataTable.Columns)
                    {
                        // DBNull values go in as NULL. No DbType is set, so the provider infers
                        // the type from each value.
                        dbCommand.Parameters[column.Ordinal].Value = row[column];
                    }
                    dbCommand.ExecuteNonQuery();
                }
            }
            return tableName;
        }

        /// <summary>
        /// Types are mapped by TypeCode. Every type not listed, including String, Char and Guid,
        /// becomes NVARCHAR(4000). Decimals keep four places, so 1.23456 is stored with only four
        /// decimals.
        /// </summary>
        private static string SqlTypeName(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return "BIT";
                case TypeCode.Byte: return "TINYINT";
                case TypeCode.Int16: return "SMALLINT";
                case TypeCode.Int32: return "INT";
                case TypeCode.Int64: return "BIGINT";
                case TypeCode.Decimal: return "DECIMAL(18, 4)";
                case TypeCode.Single: return "REAL";
                case TypeCode.Double: return "FLOAT";
                case TypeCode.DateTime: return "DATETIME";
                default: return "NVARCHAR(4000)";
            }
        }
    }
}
