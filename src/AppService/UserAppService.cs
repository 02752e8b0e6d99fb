/*
 * Loads, saves and deletes users through a UserRepository that the service creates itself,
 * reporting outcomes as ActionResult codes (0 for success, -1 for failure) or as booleans. Save
 * sends an entity to Create or Update depending on whether its Id already exists. Both paths
 * enforce unique usernames before writing and stamp creation or modification time with user 0.
 * Delete runs inside a transaction on the repository's own client, and failures are logged and
 * returned rather than thrown.
 */
using System;
using SysaLix.Authority.Entity;
using SysaLix.Common;
using SysaLix.Log;

namespace SysaLix.Authority.AppService
{
    public class UserAppService : IUserAppService
    {
        /// <summary>
        /// Being a DataBase, the repository opens its own SqlSugarClient, so the transaction in
        /// Delete covers only statements sent through this repository.
        /// </summary>
        private IUserRepository _userRepository = new UserRepository();

        public ActionResult<User> Load(int id)
        {
            ActionResult<User> result = new ActionResult<User>();
            try
            {
                User user = null;
                // Id 0 returns a new, unsaved User instead of querying the database.
                if (id != 0)
                {
                    // Whatever GetById returns, including no match, is placed in Data with Code 0.
                    user = _userRepository.GetById(id);
                }
                else
                {
                    user = new User();
                }
                result.Code = 0;
                result.Data = user;
            }
            catch (Exception ex)
            {
                result.Code = -1;
                result.Message = ex.Message;
            }

            return result;
        }

        public ActionResult Save(User entity)
        {
            // Any entity whose Id matches no row, including Id 0, goes to Create; otherwise it
            // goes to Update.
            if (!_userRepository.Exist(x => x.Id == entity.Id))
            {
                return Create(entity);
            }

            return Update(entity);
        }

        public bool Delete(int id)
        {
            try
            {
                _userRepository.BeginTran();
                // A false result, meaning no row was removed, is turned into an exception so the
                // catch block rolls back and logs it; the caller only sees false.
                if (!_userRepository.Delete(id))
                {
                    throw new Exception("删除用户失败!");
                }                
                _userRepository.CommitTran();
                return true;
            }
            catch (Exception ex)
            {
                _userRepository.RollbackTran();
                LoggerHelper.Error("删除用户出错:" + ex.Message, ex);
                return false;
            }
        }

        public bool Delete(int[] ids)
        {
            throw new NotSupportedException();
        }

        #region -- 私有方法 --
        private ActionResult Create(User entity)
        {
            try
            {
                // A duplicate username on create returns Code -1 directly, without throwing or
                // logging.
                if (_userRepository.Exist(x => x.Username == entity.Username))
                {
                    return new ActionResult
                    {
                        Code = -1,
                        Message = "用户名称:" + entity.Username + "已存在!"
                    };
                }
                entity.CreateTime = DateTime.Now;
                entity.CreateUser = 0;
                // The new id comes from the entity that ExecuteReturnEntity returns; an id of 0 is
                // treated as a failed insert by the check below.
                entity.Id = _userRepository.Db.Insertable(entity).ExecuteReturnEntity().Id;

                if (entity.Id == 0)
                {
                    throw new Exception("新增失败！");
                }

                return new ActionResult
                {
                    Code = 0,
                    Message = "新增成功！"
                };
            }
            catch (Exception ex)
            {
                LoggerHelper.Error("新增用户出错:" + ex.Message, ex);
                return new ActionResult
                {
                    Code = -1,
                    Message = "新增失败：" +ex.Message
                };
            }
        }

        private ActionResult Update(User entity)
        {
            try
            {
                // The row being updated is excluded, so keeping its own username passes, while
                // taking another user's name returns -1.
                if (_userRepository.Exist(x => x.Id != entity.Id && x.Username == entity.Username))
                {
                    return new ActionResult
                    {
                        Code = -1,
                        Message = "用户名称:" + entity.Username + "已存在!"
                    };
                }
                entity.ModifyTime = DateTime.Now;
                entity.ModifyUser = 0;
                // A false result from Update is thrown into the catch block, which logs it and
                // returns Code -1 with the message.
                if (!_userRepository.Update(entity))
                {
                    throw new Exception("修改失败！");
                }

                return new ActionResult
                {
                    Code = 0,
                    Message = "修改成功！"
                };
            }
            catch (Exception ex)
            {
                LoggerHelper.Error("新增用户出错:" + ex.Message, ex);
                return new ActionResult
                {
                    Code = -1,
                    Message = "修改失败：" + ex.Message
                };
            }
        }
        #endregion
    }
}
