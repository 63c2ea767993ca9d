namespace PELNOVAN.Data.Dbo.DbContextScope
{
    /// <summary>
    ///   Gives the DbContexts of the library's caller; the caller sets it as <see cref="DbContext.Scope" />.
    /// </summary>
    public interface IScope
    {
        DbContext GetDbContext();

        DbContext GetNamedDbContext(string name);
    }
}
