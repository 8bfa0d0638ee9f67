/*
 * Owns one EfContext per instance, built from an environment-variable connection string and from
 * entity classes found by reflection. DAOs built with the same instance read, query and save
 * through that one context, so a single SaveChanges writes all their pending changes.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using IS.DaldeNia.Stubs;

namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>Контекст работы с базой данных (строка подключения - настройка DALDENIA_CONNECTION)</summary>
    public abstract class UnitOfWorkBase : IDisposable
    {
        /// <summary>
        /// Computed once per process: concrete classes of this assembly that have an Id property
        /// and sit in either of two data namespaces. Any other class is left out of the model.
        /// </summary>
        private static readonly Type[] EntityTypes = typeof(UnitOfWorkBase).Assembly.GetTypes()
            .Where(t => t.IsClass && !t.IsAbstract && t.GetProperty("Id") != null
                && (t.Namespace == "IS.DaldeNia.Platform.Core.Data" || t.Namespace == "IS.DaldeNia.Core.Data"))
            .ToArray();

        private readonly EfContext _context;

        protected UnitOfWorkBase(bool trackerEnabled)
        {
            _context = new EfContext(Environment.GetEnvironmentVariable("DALDENIA_CONNECTION"), EntityTypes);
            TrackerEnabled(trackerEnabled);
        }

        public IDbSet<T> DbSet<T>() where T : class
        {
            return _context.DbSet<T>();
        }

        public List<T> ExecuteQuery<T>(string query, params object[] parameters)
        {
            return _context.SqlQuery<T>(query, parameters);
        }

        public int SaveChanges()
        {
            return _context.SaveChanges();
        }

        /// <summary>Включает и отключает отслеживание изменений</summary>
        public void TrackerEnabled(bool enabled)
        {
            _context.AutoDetectChanges = enabled;
        }

        /// <summary>
        /// Releases the context; create instances in a using block, as LogSelectDAO does.
        /// </summary>
        public void Dispose()
        {
            _context.Dispose();
        }
    }
}
