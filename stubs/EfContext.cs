// Stand-in for Entity Framework 6's DbContext with its SQL Server provider and code-first mapping: an EF Core
// context on PostgreSQL (Npgsql) with lazy-loading proxies, mapped by convention (schema dbo, table = class + "Set",
// column = property, foreign key column = navigation + "_Id", all lower case), and EF6's Database.SqlQuery for
// T-SQL text with {n} placeholders, run through Dapper on the same connection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Dapper;
using Microsoft.EntityFrameworkCore;

namespace IS.DaldeNia.Stubs
{
    public class EfContext : DbContext
    {
        private readonly string _connectionString;
        private readonly HashSet<Type> _entityTypes;

        static EfContext()
        {
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        }

        public EfContext(string connectionString, IEnumerable<Type> entityTypes)
        {
            _connectionString = connectionString;
            _entityTypes = new HashSet<Type>(entityTypes);
        }

        /// <summary>Switches automatic change detection off and on.</summary>
        public bool AutoDetectChanges
        {
            get => ChangeTracker.AutoDetectChangesEnabled;
            set => ChangeTracker.AutoDetectChangesEnabled = value;
        }

        public System.Data.Entity.IDbSet<T> DbSet<T>() where T : class => new EfCoreDbSet<T>(this);

        /// <summary>Runs T-SQL text: {n} become parameters, [names] lose their brackets, bool goes as bit (0/1).</summary>
        public List<T> SqlQuery<T>(string sql, params object[] args)
        {
            var parameters = new DynamicParameters();
            for (var i = 0; i < (args?.Length ?? 0); i++)
            {
                // Bool arguments go as integers 1 or 0 in this stub, whereas EF6 with SQL Server
                // sends them as bit parameters.
                parameters.Add("p" + i, args[i] is bool b ? (b ? 1 : 0) : args[i]);
            }

            sql = Regex.Replace(sql, @"\{(\d+)\}", "@p$1");
            // This stub strips brackets from [word] names, since PostgreSQL has no bracket
            // quoting; SQL Server itself reads [name] as a quoted identifier.
            sql = Regex.Replace(sql, @"\[(\w+)\]", "$1");
            return Database.GetDbConnection().Query<T>(sql, parameters).ToList();
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseLazyLoadingProxies().UseNpgsql(_connectionString);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            foreach (var type in _entityTypes)
            {
                var entity = modelBuilder.Entity(type);
                entity.ToTable(type.Name.ToLowerInvariant() + "set", "dbo");
                entity.HasKey("Id");
                foreach (var computed in type.GetProperties().Where(p => !p.CanWrite))
                {
                    entity.Ignore(computed.Name);
                }

                var references = type.GetProperties().Where(p => p.CanWrite && _entityTypes.Contains(p.PropertyType)).ToList();
                foreach (var reference in references)
                {
                    var inverse = references.Count(r => r.PropertyType == reference.PropertyType) == 1
                        ? CollectionsOf(reference.PropertyType, type).SingleOrDefault()
                        : null;
                    entity.HasOne(reference.PropertyType, reference.Name)
                        .WithMany(inverse)
                        .HasForeignKey(reference.Name + "_Id")
                        .OnDelete(DeleteBehavior.ClientNoAction);
                }

                foreach (var collection in type.GetProperties().Where(p => p.CanWrite && ElementOf(p) != null))
                {
                    var element = ElementOf(collection);
                    if (!element.GetProperties().Any(p => p.PropertyType == type))
                    {
                        entity.HasMany(element, collection.Name).WithOne().HasForeignKey(type.Name + "_Id")
                            .OnDelete(DeleteBehavior.ClientNoAction);
                    }
                }
            }

            foreach (var property in modelBuilder.Model.GetEntityTypes().SelectMany(e => e.GetProperties()))
            {
                // Column names are lower-cased here; EF6 code-first names each column exactly as
                // its property.
                property.SetColumnName(property.Name.ToLowerInvariant());
            }
        }

        private IEnumerable<string> CollectionsOf(Type principal, Type element) =>
            principal.GetProperties().Where(p => p.CanWrite && ElementOf(p) == element).Select(p => p.Name);

        private Type ElementOf(System.Reflection.PropertyInfo property)
        {
            var type = property.PropertyType;
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ICollection<>)
                && _entityTypes.Contains(type.GetGenericArguments()[0])
                ? type.GetGenericArguments()[0]
                : null;
        }
    }
}
