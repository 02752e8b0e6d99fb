using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using SqlSugar;

namespace SysaLix.Authority.Domain
{
    /// <summary>
    /// 数据库访问接口
    /// </summary>
    public interface IRepository<T> where T : class, new()
    {
        #region 属性
        /// <summary>
        /// The concrete repository returns a new wrapper on each read.
        /// </summary>
        SimpleClient<T> CurrentDb { get; }
        #endregion

        #region 根据实体查询
        /// <summary>
        /// 通过模型获取数据集合
        /// </summary>
        List<T> GetList();

        /// <summary>
        /// 通过模型获取数据集合
        /// </summary>
        List<T> GetList(Expression<Func<T, bool>> whereExpression);

        /// <summary>
        /// 通过模型获取数据集合
        /// </summary>
        List<T> GetPageList(Expression<Func<T, bool>> whereExpression, PageInfo pageModel);

        /// <summary>
        /// 通过模型获取数据集合
        /// </summary>
        List<T> GetPageList(Expression<Func<T, bool>> whereExpression, PageInfo pageModel, Expression<Func<T, object>> orderByExpression, PageOrderBy orderByType = PageOrderBy.Asc);
        /// <summary>
        /// 根据主键查找
        /// </summary>
        T GetById(object id);

        /// <summary>
        /// 获取第一项
        /// </summary>
        T GetFirst(Expression<Func<T, bool>> whereExpression, Expression<Func<T, object>> orderByExpression = null);

        /// <summary>
        /// 根据条件判断是否存在
        /// </summary>
        bool Exist(Expression<Func<T, bool>> whereExpression);
        #endregion
        #region 根据实体删除
        /// <summary>
        /// 根据主键删除一条数据
        /// </summary>
        bool Delete(object id);

        /// <summary>
        /// 根据实体删除一条数据
        /// </summary>
        /// <param name="data">实体</param>
        bool Delete(T data);

        /// <summary>
        /// 根据主键删除多条数据
        /// </summary>
        bool Delete(object[] ids);

        /// <summary>
        /// 根据实体删除多条数据
        /// </summary>
        bool Delete(Expression<Func<T, bool>> whereExpression);
        #endregion

        #region 根据实体更新
        /// <summary>
        /// 通过实体更新一条数据
        /// </summary>
        bool Update(T item);

        /// <summary>
        /// 批量更新
        /// </summary>
        bool Update(List<T> items);
        #endregion

        #region 根据实体新增
        /// <summary>
        /// 新增一条数据
        /// </summary>
        /// <param name="item">实体</param>
        bool Insert(T item);

        /// <summary>
        /// 批量新增多条数据
        /// </summary>
        bool Insert(List<T> items);
        #endregion
    }

    /// <summary>
    /// 排序方式
    /// </summary>
    public enum PageOrderBy
    {
        /// <summary>
        /// 升序
        /// </summary>
        Asc = 0,
        /// <summary>
        /// 降序
        /// </summary>
        Desc = 1
    }
}
