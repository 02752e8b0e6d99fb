/*
 * A contract for entities that carry a settable IsDeleted flag.
 */
namespace SysaLix.Authority.Domain
{
    public interface IDelete
    {
        bool IsDeleted { get; set; }
    }
}
