// 替身(stand-in): SQL Server 的 SqlDatabase。在 SQLite 文件上(Microsoft.Data.Sqlite)执行项目的 T-SQL,
// 只改写项目 SQL 里 SQLite 没有的几种写法; 字符串常量不动。
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Microsoft.Practices.EnterpriseLibrary.Data.Sql
{
    public class SqlDatabase : Database
    {
        private static readonly Regex Token = new Regex(@"'(?:[^']|'')*'|\bISNULL\s*\(|\bGETDATE\s*\(\s*\)|\+|\bsys\.tables\b", RegexOptions.IgnoreCase);
        private static readonly Regex StatementStart = new Regex(@"^\s*(SELECT|INSERT|UPDATE|DELETE|CREATE)\b", RegexOptions.IgnoreCase);
        private static readonly Regex UpdateFrom = new Regex(@"^\s*UPDATE\s+(\S+)\s+SET\s+(.*?)\s+FROM\s+(\S+)\s+(\w+)\s+INNER\s+JOIN\s+(\S+)\s+(\w+)\s+ON\s+(.*?)(?:\s+WHERE\s+(.*?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        public SqlDatabase(string connectionString) : base(connectionString, SqliteFactory.Instance)
        {
        }

        /// <summary>
        /// Unlike Enterprise Library's SqlDatabase, which passes the text to SQL Server unchanged,
        /// this stub rewrites it for SQLite. Every + outside quotes becomes ||, so a numeric
        /// addition also turns into string joining. ISNULL, GETDATE() and sys.tables are replaced
        /// as well.
        /// </summary>
        public override DbCommand GetSqlStringCommand(string query)
        {
            return base.GetSqlStringCommand(ToSqlite(query));
        }

        public override DbDataAdapter GetDataAdapter()
        {
            return new SqliteDataAdapter();
        }

        private static string ToSqlite(string query)
        {
            string sql = Token.Replace(query, m => m.Value.StartsWith("'") ? m.Value
                : m.Value == "+" ? "||"
                : m.Value.StartsWith("sys", StringComparison.OrdinalIgnoreCase) ? "(SELECT name FROM sqlite_master WHERE type = 'table')"
                : m.Value.StartsWith("GETDATE", StringComparison.OrdinalIgnoreCase) ? "datetime('now', 'localtime')"
                : "IFNULL(");

            // 没有 ';' 分隔的多条语句: 以 SELECT/INSERT/UPDATE/DELETE/CREATE 开头的行另起一条, INSERT ... SELECT 的 SELECT 除外
            List<StringBuilder> statements = new List<StringBuilder>();
            bool insertWaitsSelect = false;
            // Statements are split only where a line starts with a keyword. Two statements on one
            // line stay one, whereas SQL Server would run both.
            foreach (string line in sql.Split('\n'))
            {
                Match start = StatementStart.Match(line);
                string keyword = start.Success ? start.Groups[1].Value.ToUpperInvariant() : "";
                if (statements.Count == 0 || keyword.Length > 0 && !(keyword == "SELECT" && insertWaitsSelect))
                {
                    statements.Add(new StringBuilder());
                    insertWaitsSelect = keyword == "INSERT";
                }
                else if (keyword == "SELECT")
                {
                    insertWaitsSelect = false;
                }
                statements[statements.Count - 1].AppendLine(line);
            }

            StringBuilder result = new StringBuilder();
            foreach (StringBuilder statement in statements)
            {
                string text = Rewrite(statement.ToString().TrimEnd());
                result.AppendLine(text.Length == 0 || text.EndsWith(";") ? text : text + ";");
            }
            return result.ToString();
        }

        private static string Rewrite(string statement)
        {
            Match update = UpdateFrom.Match(statement);
            if (update.Success)
            {
                // UPDATE <目标> SET ... FROM <表> <别名> INNER JOIN <表> <别名> ON ... : 目标以表名或别名指定
                string target = update.Groups[1].Value;
                bool first = target.Equals(update.Groups[3].Value, StringComparison.OrdinalIgnoreCase) || target.Equals(update.Groups[4].Value, StringComparison.OrdinalIgnoreCase);
                int targetGroup = first ? 3 : 5;
                int sourceGroup = first ? 5 : 3;
                string set = Regex.Replace(update.Groups[2].Value, @"(^|,)\s*\w+\.(?=\[?\w+\]?\s*=)", "$1 ");
                string where = update.Groups[8].Success ? " AND (" + update.Groups[8].Value + ")" : "";
                return "UPDATE " + update.Groups[targetGroup].Value + " AS " + update.Groups[targetGroup + 1].Value + " SET " + set
                    + " FROM " + update.Groups[sourceGroup].Value + " " + update.Groups[sourceGroup + 1].Value + " WHERE (" + update.Groups[7].Value + ")" + where;
            }
            statement = Regex.Replace(statement, @"^(\s*)DELETE\s+(\w+)\s+FROM\s+(\S+)\s+\2\b", "$1DELETE FROM $3 AS $2", RegexOptions.IgnoreCase);
            statement = Regex.Replace(statement, @"^(\s*)DELETE\s+(?!FROM\b)", "$1DELETE FROM ", RegexOptions.IgnoreCase);
            statement = Regex.Replace(statement, @"^(\s*)INSERT\s+(?!INTO\b)", "$1INSERT INTO ", RegexOptions.IgnoreCase);
            return Regex.Replace(statement, @"^(\s*)CREATE\s+TABLE\s+\[#", "$1CREATE TEMP TABLE [#", RegexOptions.IgnoreCase);
        }
    }
}
