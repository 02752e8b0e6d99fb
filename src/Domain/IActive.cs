/*
 * A contract for entities that carry a settable IsActive flag.
 */
namespace SysaLix.Authority.Domain
{
    public interface IActive
    {
        bool IsActive { get; set; }
    }
}
