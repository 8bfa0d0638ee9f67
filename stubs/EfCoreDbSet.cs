// Stand-in for Entity Framework 6's DbSet<T> on a SQL Server provider: EF6's IDbSet<T> implemented over an
// EF Core DbSet<T> of the Npgsql provider (PostgreSQL), so the project's DAOs keep the EF6 API.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace IS.DaldeNia.Stubs
{
    public class EfCoreDbSet<T> : EfCoreQuery<T>, System.Data.Entity.IDbSet<T> where T : class
    {
        private readonly DbContext _context;
        private readonly DbSet<T> _set;

        public EfCoreDbSet(DbContext context)
            : base(context.Set<T>())
        {
            _context = context;
            _set = context.Set<T>();
        }

        public ObservableCollection<T> Local => _set.Local.ToObservableCollection();

        public T Find(params object[] keyValues) => _set.Find(keyValues);

        public T Add(T entity)
        {
            _set.Add(entity);
            return entity;
        }

        public T Attach(T entity)
        {
            _set.Attach(entity);
            return entity;
        }

        public T Create() => _set.CreateProxy();

        public TDerived Create<TDerived>() where TDerived : class, T => _context.CreateProxy<TDerived>();

        /// <summary>Deletes the entity and, as EF6 does, takes it out of its principals' loaded collections at once.</summary>
        public T Remove(T entity)
        {
            var entry = _context.Entry(entity);
            var principals = entry.References
                .Where(r => r.Metadata is INavigation n && n.Inverse != null && n.Inverse.IsCollection)
                .Select(r => new { Principal = r.CurrentValue, Inverse = ((INavigation)r.Metadata).Inverse })
                .Where(p => p.Principal != null)
                .ToList();
            _set.Remove(entity);
            foreach (var p in principals)
            {
                (p.Inverse.GetGetter().GetClrValue(p.Principal) as ICollection<T>)?.Remove(entity);
            }

            return entity;
        }
    }
}
