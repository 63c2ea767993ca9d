/*
 * Describes a database-backed object in three levels: an untyped id, row, store, mapping and state
 * flags, with update and delete that take their contexts; a nullable struct id with sync and async
 * loading; and a typed row that can be loaded together with its id.
 */
using System.Threading.Tasks;
using PELNOVAN.Data.Dbo.Context;

namespace PELNOVAN.Data.Dbo.Internal
{
    public interface IDbObject
    {
        object Id { get; }

        object Row { get; }

        object Store { get; }

        bool Exists { get; }

        bool IsNewRow { get; }

        DbMapping DbMapping { get; }

        void Update(IUpdateContext context);

        void Delete(IDeleteContext context);
    }

    public interface IDbObject<TId> : IDbObject where TId : struct
    {
        new TId? Id { get; }

        void Load(TId id);

        Task LoadAsync(TId id);
    }

    public interface IDbObject<TRow, TId> : IDbObject<TId> where TId : struct
    {
        new TRow Row { get; }

        void Load(TRow row, TId id);
    }
}
