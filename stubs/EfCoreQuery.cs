// Stand-in for Entity Framework 6's query objects (DbQuery<T>): EF6's Include(...) and AsNoTracking() extension
// methods look for public Include(string) and AsNoTracking() methods on a query they do not know, so this wrapper
// over an EF Core query carries them and hands them on to EF Core.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Core = Microsoft.EntityFrameworkCore;

namespace IS.DaldeNia.Stubs
{
    public class EfCoreQuery<T> : IQueryable<T> where T : class
    {
        protected readonly IQueryable<T> Inner;

        public EfCoreQuery(IQueryable<T> inner)
        {
            Inner = inner;
        }

        public Type ElementType => Inner.ElementType;

        public Expression Expression => Inner.Expression;

        public IQueryProvider Provider => Inner.Provider;

        public IQueryable<T> Include(string path) => new EfCoreQuery<T>(Core.EntityFrameworkQueryableExtensions.Include(Inner, path));

        public IQueryable<T> AsNoTracking() => new EfCoreQuery<T>(Core.EntityFrameworkQueryableExtensions.AsNoTracking(Inner));

        public IEnumerator<T> GetEnumerator() => Inner.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
