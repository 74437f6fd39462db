/*
 * Builds a WHERE fragment and its parameters from the first row of a condition DataSet. The caller
 * calls AddCondition once for each column it accepts, then appends GetConditionSQL to a query that
 * already has a WHERE clause, since every piece begins with " AND ". The parameters listed in
 * Parameters, in the order of those calls, are then bound under their names.
 */
using System.Collections.Generic;
using System.Data;
using System.Text;
using Torvoza.Core;

namespace Torvoza.Common.Dal
{
    /// <summary>
    /// 查询条件: 取自 DataSet 第一个表的第一行, 每列一个条件
    /// </summary>
    public class FindHelper
    {
        private readonly DataRow condition;
        private readonly StringBuilder conditionSQL = new StringBuilder();
        private readonly List<FindParameter> parameters = new List<FindParameter>();

        public FindHelper(DataSet dsFindCondition)
        {
            // If the DataSet has no table or no row, condition stays null. Every AddCondition then
            // adds nothing and the query is not narrowed.
            if (dsFindCondition.Tables.Count > 0 && dsFindCondition.Tables[0].Rows.Count > 0)
            {
                condition = dsFindCondition.Tables[0].Rows[0];
            }
        }

        public List<FindParameter> Parameters
        {
            get { return parameters; }
        }

        /// <summary>
        /// 加入条件: 字符串用 LIKE '%值%', 其他类型用 =; 没有该列或值为空时不加
        /// </summary>
        public void AddCondition(string name, string column, DbType dbType)
        {
            if (condition == null || !condition.Table.Columns.Contains(name)) return;
            // Null, DBNull and empty strings all add no condition. A row ("顺", 3, DBNull, "") adds
            // only the first two columns.
            if (ConvertService.ConvertToString(condition[name]).Length == 0) return;

            FindParameter parameter = new FindParameter();
            parameter.Name = name;
            parameter.DbType = dbType;
            if (dbType == DbType.AnsiString || dbType == DbType.String)
            {
                // The placeholder uses the condition name while the SQL uses the given column, for
                // example "A.PlatformID = @PlatformID".
                conditionSQL.Append(" AND " + column + " LIKE @" + name);
                // "顺" becomes "%顺%", which matches the value anywhere in the column. Any % or _
                // inside the value also acts as a LIKE wildcard.
                parameter.Value = "%" + condition[name] + "%";
            }
            else
            {
                conditionSQL.Append(" AND " + column + " = @" + name);
                parameter.Value = condition[name];
            }
            parameters.Add(parameter);
        }

        public string GetConditionSQL()
        {
            return conditionSQL.ToString();
        }
    }
}
