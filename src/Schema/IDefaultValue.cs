namespace PELNOVAN.Data.Dbo.Schema
{
    public interface IDefaultValue
    {
        /// <summary>
        /// Raw default expression as the database reports it, e.g. (getdate()).
        /// </summary>
        string Definition { get; }

        /// <summary>The value can be set on a new row; otherwise the database sets it.</summary>
        bool IsAtomic { get; }

        object GetDefaulValue();
    }
}
