/*
 * Generic data-access base that turns a unit of work's entity set into read, add and delete
 * operations. List reads go through DbSetView and GetAllQueryMain, which subclasses override to
 * shape or filter the query, while GetById goes straight to Find on the set. Add and Delete only
 * stage changes on the set, and the DeleteAndCommit pair stages and then calls the unit of work's
 * SaveChanges. The static _list is separate for each closed T.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>Базовый DAO сущности</summary>
    public abstract class AbstractDAO<T> : AbstractDAO where T : class
    {
        /// <summary>Справочник, загруженный на старте приложения</summary>
        protected static List<T> _list;

        protected AbstractDAO(UnitOfWorkBase unitOfWork)
            : base(unitOfWork)
        {
        }

        /// <summary>
        /// The set is requested from the unit of work on every access rather than cached.
        /// </summary>
        protected IDbSet<T> DbSet => _unitOfWork.DbSet<T>();

        /// <summary>Шаблон выборки для получения списка</summary>
        protected virtual IQueryable<T> DbSetView => DbSet;

        public virtual T GetById(long id)
        {
            return DbSet.Find(id);
        }

        public virtual List<T> GetAll()
        {
            return DbSetView.ToList();
        }

        public virtual List<T> GetAll(BaseQueryParam param)
        {
            // The base version ignores param, so GetAll(param) returns the same as GetAll() until
            // GetAllQueryMain is overridden.
            return GetAllQueryMain(param).ToList();
        }

        protected virtual IQueryable<T> GetAllQueryMain(BaseQueryParam param)
        {
            return DbSetView;
        }

        public virtual T Add(T entity)
        {
            return DbSet.Add(entity);
        }

        public virtual void Delete(long id)
        {
            // For an unknown id, Find returns null, and that null is what reaches Delete(T).
            Delete(GetById(id));
        }

        public virtual void Delete(T entity)
        {
            DbSet.Remove(entity);
        }

        public virtual void DeleteAndCommit(long id)
        {
            Delete(id);
            _unitOfWork.SaveChanges();
        }

        public virtual void DeleteAndCommit(T entity)
        {
            Delete(entity);
            _unitOfWork.SaveChanges();
        }
    }
}
