/*
 * Base for DAOs that read a register from a database view; each subclass supplies the register
 * name, view name and ordering, and implements Get.
 */
using System;
using System.Collections.Generic;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>DAO реестра, читаемого из представления базы</summary>
    public abstract class AbstractRegisterDAO<T> : AbstractDAO<T> where T : class
    {
        protected AbstractRegisterDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        /// <summary>Имя реестра в журнале выборок</summary>
        protected abstract string registerName { get; }

        protected abstract string viewName { get; }

        protected abstract string orderBy { get; }

        /// <summary>
        /// Both dates are nullable; what a null bound means is decided by each subclass.
        /// </summary>
        public abstract List<T> Get(Inspectorate inspectorate, DateTime? startDate, DateTime? endDate);
    }
}
