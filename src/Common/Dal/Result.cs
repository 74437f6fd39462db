namespace Torvoza.Common.Dal
{
    /// <summary>
    /// 执行结果
    /// </summary>
    public class Result
    {
    }
}
