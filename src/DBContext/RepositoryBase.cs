/*
 * Provides generic CRUD for entity type T on top of SqlSugar's SimpleClient. The class derives
 * from DataBase, so each repository owns a client and its own transaction calls. Every member
 * wraps this instance's Db in a SimpleClient through CurrentDb and forwards the call. As a result,
 * statements made between BeginTran and CommitTran on the same repository share that transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SysaLix.Authority.Domain;
using SysaLix.Authority.Entity;
using SqlSugar;

namespace SysaLix.Authority.DBContext
{
    public class RepositoryBase<T> : DataBase, IRepository<T> where T : class, new()
    {
        /// <summary>
        /// Each read wraps the same Db in a new SimpleClient.
        /// </summary>
        public SimpleClient<T> CurrentDb
        {
            get { return new SimpleClient<T>(Db); }
        }

        #region 构造函数
        /// <summary>
        /// The base DataBase constructor builds the client, so configuration errors surface when a
        /// repository is constructed.
        /// </summary>
        public RepositoryBase() { }         
        #endregion

        #region 根据实体查询
        /// <summary>
        /// 通过模型获取数据集合
        /// </summary>
        public virtual List<T> GetList()
        {
            return CurrentDb.GetList();
        }

        /// <summary>
        /// 通过模型获取数据集合
        /// </summary>
        public virtual List<T> GetList(Expression<Func<T, bool>> whereExpression)
        {
            return CurrentDb.GetList(whereExpression);
        }

        /// <summary>
        /// 通过模型获取数据集合
        /// </summary>
        public virtual List<T> GetPageList(Expression<Func<T, bool>> whereExpression, PageInfo pageModel)
        {
            return CurrentDb.GetPageList(whereExpression, pageModel.ToPageModel());
        }

        /// <summary>
        /// 通过模型获取数据集合
        /// </summary>
        public virtual List<T> GetPageList(Expression<Func<T, bool>> whereExpression, PageInfo pageModel, Expression<Func<T, object>> orderByExpression, PageOrderBy orderByType = PageOrderBy.Asc)
        {
            // The order type is mapped by ToPageOrder, and any value other than Desc sorts
            // ascending.
            return CurrentDb.GetPageList(whereExpression, pageModel.ToPageModel(), orderByExpression, orderByType.ToPageOrder());
        }

        /// <summary>
        /// 根据主键查找
        /// </summary>
        public virtual T GetById(object id)
        {
            // The cast to dynamic picks the GetById overload at runtime from the id's actual type,
            // so an int boxed as object reaches the library as an int.
            return CurrentDb.GetById((dynamic)id);
        }

        /// <summary>
        /// 获取第一项
        /// </summary>
        public virtual T GetFirst(Expression<Func<T, bool>> whereExpression, Expression<Func<T, object>> orderByExpression = null)
        {
            // Ascending order is applied only when orderByExpression is given.
            return Db.Queryable<T>().OrderByIF(orderByExpression != null, orderByExpression, OrderByType.Asc)
                .Where(whereExpression).First();
        }
        #endregion

        #region 根据实体删除

        /// <summary>
        /// 根据条件判断是否存在
        /// </summary>
        public virtual bool Exist(Expression<Func<T, bool>> whereExpression)
        {
            return CurrentDb.IsAny(whereExpression);
        }

        /// <summary>
        /// 根据主键删除一条数据
        /// </summary>
        public virtual bool Delete(object id)
        {
            // Dynamic dispatch works the same way as in GetById and picks the DeleteById overload
            // from the id's runtime type.
            return CurrentDb.DeleteById((dynamic)id);
        }

        /// <summary>
        /// 根据实体删除一条数据
        /// </summary>
        /// <param name="data">实体</param>
        public virtual bool Delete(T data)
        {
            return CurrentDb.Delete(data);
        }

        /// <summary>
        /// 根据主键删除多条数据
        /// </summary>
        public virtual bool Delete(object[] ids)
        {
            // Returns true when at least one row is deleted; for ids {1, 2} where only row 1
            // exists, the result is still true.
            return CurrentDb.AsDeleteable().In(ids).ExecuteCommand() > 0;
        }

        /// <summary>
        /// 根据实体删除多条数据
        /// </summary>
        public virtual bool Delete(Expression<Func<T, bool>> whereExpression)
        {
            return CurrentDb.Delete(whereExpression);
        }
        #endregion

        #region 根据实体更新
        /// <summary>
        /// 通过实体更新一条数据
        /// </summary>
        public virtual bool Update(T item)
        {
            return CurrentDb.Update(item);
        }

        /// <summary>
        /// 批量更新
        /// </summary>
        public virtual bool Update(List<T> items)
        {
            return CurrentDb.UpdateRange(items);
        }
        #endregion

        #region 根据实体新增
        /// <summary>
        /// 新增一条数据
        /// </summary>
        /// <param name="item">实体</param>
        public virtual bool Insert(T item)
        {
            return CurrentDb.Insert(item);
        }

        /// <summary>
        /// 批量新增多条数据
        /// </summary>
        public virtual bool Insert(List<T> items)
        {
            return CurrentDb.InsertRange(items);
        }
        #endregion
    }
}
