// Stand-in for PELNOVAN.Data.Management (NDM, another PELNOVAN library, not available here):
// the NDM context, with its data factory and the repository of its objects and generations.
using PELNOVAN.Data.Factory;

namespace PELNOVAN.Data.Management
{
    public class DbContext
    {
        private readonly Repository _repository = new();

        public DbContext(IDataFactory dataFactory) => DataFactory = dataFactory;

        public IDataFactory DataFactory { get; }

        /// <summary>The NDM context in use, set by the program.</summary>
        public static DbContext? Current { get; set; }

        public static Repository Repository => GetDbContext()._repository;

        public static DbContext GetDbContext() => Current ?? throw new InvalidOperationException("No NDM DbContext is set.");
    }
}
