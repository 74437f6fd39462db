using System.Data;

namespace Torvoza.Common.Dal
{
    /// <summary>
    /// 结果为 DataTable 的执行结果
    /// </summary>
    public class ResultDataTable : Result
    {
        /// <summary>
        /// Null until set.
        /// </summary>
        public DataTable Result { get; set; }
    }
}
