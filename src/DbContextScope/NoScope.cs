using System;

namespace PELNOVAN.Data.Dbo.DbContextScope
{
    /// <summary>
    ///   The scope while the caller has set none: it has no DbContext to give.
    /// </summary>
    public class NoScope : IScope
    {
        public static readonly NoScope Instance = new NoScope();

        private NoScope()
        {
        }

        public DbContext GetDbContext() => throw new InvalidOperationException("No DbContext scope is set (DbContext.Scope).");

        public DbContext GetNamedDbContext(string name) => throw new InvalidOperationException($"No DbContext scope is set (DbContext.Scope) for the DbContext \"{name}\".");
    }
}
