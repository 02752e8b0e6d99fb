// Stand-in for SqlSugar's SimpleClient (the registry does not serve SqlSugar): the repository
// calls that SysaLix.Authority makes, run through linq2db.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using LinqToDB;

namespace SqlSugar
{
    public class SimpleClient<T> where T : class, new()
    {
        private readonly SqlSugarClient _client;

        public SimpleClient(SqlSugarClient client)
        {
            _client = client;
        }

        private ITable<T> Table => _client.Context.GetTable<T>();

        public List<T> GetList() => Table.ToList();

        public List<T> GetList(Expression<Func<T, bool>> whereExpression) => Table.Where(whereExpression).ToList();

        public List<T> GetPageList(Expression<Func<T, bool>> whereExpression, PageModel page) => GetPageList(whereExpression, page, null);

        /// <summary>
        /// PageIndex counts from 1; TotalCount is set to the number of matching rows.
        /// </summary>
        public List<T> GetPageList(Expression<Func<T, bool>> whereExpression, PageModel page, Expression<Func<T, object>> orderByExpression, OrderByType orderByType = OrderByType.Asc)
        {
            var query = Table.Where(whereExpression);
            page.TotalCount = query.Count();
            return query.OrderByIF(orderByExpression != null, orderByExpression, orderByType)
                .Skip((page.PageIndex - 1) * page.PageSize).Take(page.PageSize).ToList();
        }

        public T GetById(object id) => Table.FirstOrDefault(KeyIn(new[] { id }));

        public bool IsAny(Expression<Func<T, bool>> whereExpression) => Table.Any(whereExpression);

        public bool DeleteById(object id) => Table.Where(KeyIn(new[] { id })).Delete() > 0;

        public bool Delete(T item) => _client.Context.Delete(item) > 0;

        public bool Delete(Expression<Func<T, bool>> whereExpression) => Table.Where(whereExpression).Delete() > 0;

        public DeleteableProvider AsDeleteable() => new DeleteableProvider(this);

        public bool Update(T item) => _client.Context.Update(item) > 0;

        /// <summary>
        /// UpdateRange and InsertRange send one command per item and return true if any row
        /// changed. SqlSugar's own versions send the whole list as one batched statement.
        /// </summary>
        public bool UpdateRange(List<T> items) => items.Sum(x => _client.Context.Update(x)) > 0;

        public bool Insert(T item) => _client.Context.Insert(item) > 0;

        public bool InsertRange(List<T> items) => items.Sum(x => _client.Context.Insert(x)) > 0;

        /// <summary>
        /// x => ids.Contains(x.Key), the ids converted to the type of the primary key.
        /// </summary>
        private Expression<Func<T, bool>> KeyIn(object[] ids)
        {
            var key = _client.Mapping.Columns(typeof(T)).First(x => x.IsPrimarykey).PropertyInfo;
            var values = Array.CreateInstance(key.PropertyType, ids.Length);
            for (int i = 0; i < ids.Length; i++)
            {
                values.SetValue(Convert.ChangeType(ids[i], key.PropertyType), i);
            }
            var x = Expression.Parameter(typeof(T), "x");
            var body = Expression.Call(typeof(Enumerable), nameof(Enumerable.Contains), new[] { key.PropertyType }, Expression.Constant(values), Expression.Property(x, key));
            return Expression.Lambda<Func<T, bool>>(body, x);
        }

        public class DeleteableProvider
        {
            private readonly SimpleClient<T> _owner;
            private object[] _ids = Array.Empty<object>();

            internal DeleteableProvider(SimpleClient<T> owner)
            {
                _owner = owner;
            }

            public DeleteableProvider In(object[] ids)
            {
                _ids = ids;
                return this;
            }

            public int ExecuteCommand() => _owner.Table.Where(_owner.KeyIn(_ids)).Delete();
        }
    }
}
