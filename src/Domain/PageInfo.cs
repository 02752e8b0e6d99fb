namespace SysaLix.Authority.Domain
{
    /// <summary>
    /// 分页信息; PageIndex counts from 1.
    /// </summary>
    public class PageInfo
    {
        public int PageIndex { get; set; } = 1;

        public int PageSize { get; set; } = 20;
    }
}
