// Stand-in for PELNOVAN.Data.Management (NDM, another PELNOVAN library, not available here):
// keeps the tables, objects, generations and children info that it is given.
using PELNOVAN.Data.Management.ChildrenInfo;

namespace PELNOVAN.Data.Management
{
    public enum ChangeManagement
    {
        None,
        Changes,
        ChangeLog,
        ChangeLogWithChildren,
        ChangeLogWithFieldDefinition
    }

    public enum ActionType
    {
        INSERT,
        UPDATE,
        DELETE
    }

    public record NdmTable(string Name, ChangeManagement ChangeManagement);

    public interface IObject
    {
        Guid Guid { get; }

        NdmTable Table { get; }

        Info? ChildrenInfo { get; }
    }

    public interface IGeneration
    {
        Guid ObjectGuid { get; }

        ActionType ActionType { get; }

        DateTime Time { get; }

        ChangeLog.ChangeLog? ChangeLog { get; }
    }

    public class Repository
    {
        private readonly Dictionary<string, NdmTable> _tables = new();
        private readonly Dictionary<Guid, NdmObject> _objects = new();
        private readonly List<IGeneration> _generations = new();

        public IReadOnlyList<IGeneration> Generations => _generations;

        public void AddTable(string name, ChangeManagement changeManagement) => _tables.Add(name, new NdmTable(name, changeManagement));

        public IObject? GetObject(Guid guid) => _objects.GetValueOrDefault(guid);

        public IObject CreateObject(string tableName, Guid objectGuid)
        {
            var ndmObject = new NdmObject(objectGuid, _tables[tableName]);
            _objects.Add(objectGuid, ndmObject);
            return ndmObject;
        }

        public IGeneration LogGeneration(Guid objectGuid, ActionType actionType, DateTime time, ChangeLog.ChangeLog? changeLog = null)
        {
            var generation = new Generation(objectGuid, actionType, time, changeLog);
            _generations.Add(generation);
            return generation;
        }

        public void UpdateChildrenInfo(Guid guid, Info childrenInfo) => _objects[guid].ChildrenInfo = childrenInfo;

        private class NdmObject(Guid guid, NdmTable table) : IObject
        {
            public Guid Guid { get; } = guid;

            public NdmTable Table { get; } = table;

            public Info? ChildrenInfo { get; set; }
        }

        private record Generation(Guid ObjectGuid, ActionType ActionType, DateTime Time, ChangeLog.ChangeLog? ChangeLog) : IGeneration;
    }
}
