// A user of PELNOVAN.Data.Dbo, against the SQL Server stand-in (stubs/SqlServerStandIn).
using System.Data;
using PELNOVAN.Data.Dbo;
using PELNOVAN.Data.Dbo.DbContextScope;
using PELNOVAN.Data.Factory;
using SqlKata;
using SqlServerStandIn;

// The connection string is passed unchanged to the connection, and DataFactory exposes that
// connection for the raw command below.
var dataFactory = new DataFactory(new SqlServerConnection("Data Source=example;Mode=Memory;Cache=Shared"));
using (var command = dataFactory.Connection.CreateCommand())
{
    // The table has to exist before any Person is saved. Id is an IDENTITY key, so inserts get
    // their key from the database. City is nullable, which lets Bob be stored without one.
    command.CommandText = "CREATE TABLE [Person] ([Id] int IDENTITY(1,1) PRIMARY KEY, [Name] nvarchar(50) NOT NULL, [City] nvarchar(50) NULL)";
    command.ExecuteNonQuery();
}
// This is set before any Person is used. The Scope below returns this single DbContext for every
// unnamed request.
DbContext.Scope = new Scope(new DbContext(dataFactory));

var ann = new Person();
ann.Row.Name = "Ann";
ann.Row.City = "Bern";
// Calling Update on a new Person is what the output then reports as an insert, with ann.Id filled
// in afterwards.
ann.Update();
var bob = new Person();
bob.Row.Name = "Bob";
bob.Update();
Console.WriteLine($"Inserted: {ann.Id} {ann.Row.Name}, {bob.Id} {bob.Row.Name}");

var loaded = Factory.Get<Person>(ann.Id.Value);
// These are two separate loads of the same row. stale keeps the values that were read before
// loaded's Update changes City.
var stale = Factory.Get<Person>(ann.Id.Value);
loaded.Row.City = "Zurich";
loaded.Update();
Console.WriteLine($"Loaded {loaded.Id} and updated: {Factory.Get<Person>(ann.Id.Value).Row.City}");

stale.Row.City = "Basel";
try
{
    // The catch expects a DBConcurrencyException here, because the row changed after stale was
    // loaded.
    stale.Update();
}
catch (DBConcurrencyException)
{
    Console.WriteLine("Stale copy: DBConcurrencyException");
}

// GetAll accepts either raw SQL or a SqlKata Query. Bob, with a NULL City, matches the first query
// and Ann, now in Zurich, matches the second.
var bySql = Factory.GetAll<Person, PersonRow>("SELECT * FROM [Person] WHERE [City] IS NULL");
var byQuery = Factory.GetAll<Person, PersonRow>(new Query("Person").Where("City", "Zurich"));
Console.WriteLine($"By SQL: {string.Join(", ", bySql.Select(p => p.Row.Name))}; by SqlKata: {string.Join(", ", byQuery.Select(p => p.Row.Name))}");

bob.Delete();
// After Delete, Exists is printed, and the listing shows only the rows still in the table.
Console.WriteLine($"Deleted {bob.Id}: exists {bob.Exists}; left: {string.Join(", ", Factory.GetAll<Person, PersonRow>("SELECT * FROM [Person]").Select(p => p.Row.Name))}");

public class Scope(DbContext dbContext) : IScope
{
    public DbContext GetDbContext() => dbContext;

    /// <summary>
    /// Only one DbContext exists, so every name is rejected.
    /// </summary>
    public DbContext GetNamedDbContext(string name) => throw new ArgumentException($"No DbContext \"{name}\".", nameof(name));
}

public class PersonRow
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string City { get; set; }
}

/// <summary>
/// The table name and key column given here must match the CREATE TABLE above.
/// </summary>
[DbMapping("Person", "Id")]
public class Person : DbObject<PersonRow>
{
    public Person()
    {
    }

    public Person(DbObjectArgs args) : base(args)
    {
    }
}
