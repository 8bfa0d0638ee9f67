/*
 * Base of the database tests. Before each test it truncates every table of the dbo schema,
 * restarting identities, and reruns the reference-row section of DaldeNia.sql. It then signs in as
 * the region's main central office through the static Current.
 */
using System;
using System.IO;
using System.Linq;
using IS.DaldeNia.Platform.DAL.Common;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IS.DaldeNia.DAL.SpecialDocument.Tests
{
    /// <summary>Each test starts from the reference rows alone, signed in at the region's central office.</summary>
    public abstract class DbTest : IDisposable
    {
        protected readonly UnitOfWork Uow;
        protected readonly Build Build;

        protected DbTest()
        {
            // Only the text from the start marker up to the end marker is run; Substring's length
            // is the end position minus the start position.
            var script = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "DaldeNia.sql"));
            var start = script.IndexOf("-- reference rows", StringComparison.Ordinal);
            var reference = script.Substring(start, script.IndexOf("-- end of reference rows", StringComparison.Ordinal) - start);
            using (var connection = new NpgsqlConnection(Environment.GetEnvironmentVariable("DALDENIA_CONNECTION")))
            {
                connection.Open();
                // Lists every dbo table as one comma-separated string so a single TRUNCATE clears
                // them all; RESTART IDENTITY makes ids start again from the beginning.
                var tables = new NpgsqlCommand("SELECT string_agg('dbo.' || tablename, ',') FROM pg_tables WHERE schemaname = 'dbo'", connection)
                    .ExecuteScalar();
                new NpgsqlCommand("TRUNCATE " + tables + " RESTART IDENTITY CASCADE; " + reference, connection).ExecuteNonQuery();
            }

            Uow = new UnitOfWork();
            Build = new Build(Uow);
            // Current is static, so tests running in parallel would overwrite each other's
            // sign-in; the assembly attribute above turns parallel runs off.
            Current.Inspectorate_Id = Build.Region.Id;
            Current.InspectorateCode = 0;
            Current.IsMain = true;
        }

        /// <summary>A fresh unit of work, as the next request of the application would have.</summary>
        protected static UnitOfWork Fresh() => new UnitOfWork();

        public void Dispose() => Uow.Dispose();
    }
}
