using System;

namespace Torvoza.Core
{
    public class ConvertService
    {
        /// <summary>
        /// 转为字符串, null 和 DBNull 为空字符串
        /// </summary>
        public static string ConvertToString(object value)
        {
            // DBNull.Value is the only DBNull instance, so == finds it.
            if (value == null || value == DBNull.Value) return "";
            return value.ToString();
        }
    }
}
