/*
 * Reflection helpers that test whether a class matches an open generic type through its interfaces
 * or base classes, used to find entity classes. The file also holds conversions from the domain
 * paging and order types to SqlSugar's PageModel and OrderByType.
 */
using System;
using System.Linq;
using SqlSugar;
using SysaLix.Authority.Domain;

namespace SysaLix.Authority.DBContext
{
    /// <summary>
    /// 扩展类
    /// </summary>
    public static class SystemExtension
    {
        /// <summary>
        /// 判断是否为特定泛型类型子类
        /// </summary>
        /// <param name="type">类</param>
        /// <param name="generic">泛型</param>
        /// <returns>是否为特定泛型类型子类</returns>
        public static bool IsImplementedGeneric(this Type type, Type generic)
        {
            if (type == null || generic == null)
            {
                return false;
            }

            // Interfaces are checked first; a class implementing IEntityBase<int> matches
            // IEntityBase<> because the interface's generic definition equals it.
            if (type.GetInterfaces().Any(x => x.IsTheRawGenericType(generic)))
            {
                return true;
            }

            // Next, the class and its base classes are walked up to, but not including, object.
            while (type != null && type != typeof(object))
            {
                if (type.IsTheRawGenericType(generic))
                {
                    return true;
                }

                type = type.BaseType;
            }

            return false;
        }

        /// <summary>
        /// 判断是否为特定泛型类型子类
        /// </summary>
        /// <param name="type">类</param>
        /// <param name="generic">泛型</param>
        /// <returns>是否为特定泛型类型子类</returns>
        public static bool IsTheRawGenericType(this Type type, Type generic)
        {
            if (type == null || generic == null)
            {
                return false;
            }

            // A generic type is compared by its definition and a non-generic type by itself, so
            // passing a closed type such as IEntityBase<int> as generic never matches a generic
            // type.
            return generic == (type.IsGenericType ? type.GetGenericTypeDefinition() : type);
        }

        /// <summary>
        /// 转换分页信息
        /// </summary>
        public static PageModel ToPageModel(this PageInfo pageInfo)
        {
            // Copies only the page index and page size into SqlSugar's PageModel.
            return new PageModel { PageIndex = pageInfo.PageIndex, PageSize = pageInfo.PageSize };
        }

        /// <summary>
        /// 转换排序方式
        /// </summary>
        public static OrderByType ToPageOrder(this PageOrderBy orderBy)
        {
            return orderBy == PageOrderBy.Desc ? OrderByType.Desc : OrderByType.Asc;
        }
    }
}
