// 替身(stand-in): Microsoft.Data.Sqlite 没有数据适配器, 这是 SqlDatabase 替身所用的最小适配器。
using System.Data.Common;

namespace Microsoft.Practices.EnterpriseLibrary.Data.Sql
{
    internal class SqliteDataAdapter : DbDataAdapter
    {
    }
}
