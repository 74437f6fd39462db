/*
 * Holds the name, database type and value of one parameter collected by FindHelper.
 */
using System.Data;

namespace Torvoza.Common.Dal
{
    /// <summary>
    /// 查询参数
    /// </summary>
    public class FindParameter
    {
        public string Name { get; set; }

        public DbType DbType { get; set; }

        public object Value { get; set; }
    }
}
