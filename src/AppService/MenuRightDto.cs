/*
 * An empty data type returned by IRoleAppService.GetMenuRights, with no members.
 */
namespace SysaLix.Authority.AppService
{
    public class MenuRightDto
    {
    }
}
