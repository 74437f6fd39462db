/*
 * Reports whether a table with the given name exists by counting matching rows in sys.tables. On
 * any failure it logs the query text under "Tool(ExistsTable)" and throws the exception again.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Torvoza.Common.Dal;

namespace Torvoza.Core
{
    public class Tool
    {
        /// <summary>
        /// 数据库中是否存在该表
        /// </summary>
        public static Boolean ExistsTable(string tableName)
        {
            Database database = DatabaseService.NewDatabase();
            StringBuilder queryCmd = new StringBuilder();

            try
            {
                queryCmd.AppendLine("SELECT COUNT(1) FROM sys.tables WHERE name = @TableName");

                using (DbCommand dbCommand = database.GetSqlStringCommand(queryCmd.ToString()))
                {
                    database.AddInParameter(dbCommand, "TableName", DbType.String, tableName);
                    // Convert.ToInt32 accepts the count whether the provider returns it as an int
                    // or a long.
                    return Convert.ToInt32(database.ExecuteScalar(dbCommand)) > 0;
                }
            }
            catch (Exception ex)
            {
                Log.Instance.SaveLog("Tool(ExistsTable)", ex, queryCmd.ToString());
                throw ex;
            }
        }
    }
}
