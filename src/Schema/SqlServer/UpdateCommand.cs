/*
 * Builds a ready-to-run SQL Server update DbCommand from prepared command text and parameter
 * descriptors. GetCommand creates the command on the factory's connection and fills parameter
 * values from the current row and the original row. It then assigns the factory's transaction.
 * Parameters are added in a fixed order: set values, primary key, null flags, original values,
 * then row version.
 */
using System.Collections.Generic;
using System.Data.Common;
using PELNOVAN.Data.Factory;
using PELNOVAN.Data.Transactions;

namespace PELNOVAN.Data.Dbo.Schema.SqlServer
{
    internal class UpdateCommand : IUpdateCommand
    {
        private readonly IReadOnlyList<IParameter> _setParameters;
        // used for optimistic offline concurrency, when the orgValue is NULL
        // ReSharper disable once ReturnTypeCanBeEnumerable.Local
        private readonly IReadOnlyList<IParameter> _isNullParameters;
        private readonly IReadOnlyList<IParameter> _orgParameters;

        private readonly IParameter _pkColumnParameter;
        private readonly IParameter _rowVersionParameter;

        public UpdateCommand(string commandText, IReadOnlyList<IParameter> parameters, IReadOnlyList<IParameter> setParameters, IReadOnlyList<IParameter> isNullParameters, IReadOnlyList<IParameter> orgParameters, IParameter pkColumnParameter, IParameter rowVersionParameter)
        {
            CommandText = commandText;
            Parameters = parameters;

            _setParameters = setParameters;
            _isNullParameters = isNullParameters;
            _orgParameters = orgParameters;
            _pkColumnParameter = pkColumnParameter;
            _rowVersionParameter = rowVersionParameter;
        }

        public string CommandText { get; }
        public IReadOnlyList<IParameter> Parameters { get; }

        /// <summary>
        /// Both dictionaries are read by column name; if a descriptor names a column that the
        /// dictionary lacks, the indexer throws.
        /// </summary>
        public DbCommand GetCommand(IDictionary<string, object> row, IDictionary<string, object> rowOriginal, IDataFactory dataFactory)
        {
            var cmd = dataFactory.Connection.CreateCommand();
            cmd.CommandText = CommandText;

            foreach (var setParameter in _setParameters)
            {
                cmd.Parameters.Add(GetDbParameter(cmd, setParameter, row[setParameter.Column.ColumnName].ToDbValue()));
            }

            // The key value comes from rowOriginal, so it identifies the row as loaded even if the
            // current row holds a different key.
            cmd.Parameters.Add(GetDbParameter(cmd, _pkColumnParameter, rowOriginal[_pkColumnParameter.Column.ColumnName]));

            if (_isNullParameters != null)
            {
                foreach (var isNullParameter in _isNullParameters)
                {
                    var orgValue = rowOriginal[isNullParameter.Column.ColumnName];
                    // A flag is 1 when the original value was null and 0 otherwise, e.g. an
                    // original null gives 1 and an original 5 gives 0.
                    cmd.Parameters.Add(GetDbParameter(cmd, isNullParameter, orgValue == null ? 1 : 0));
                }
            }

            if (_orgParameters != null)
            {
                foreach (var orgParameter in _orgParameters)
                {
                    cmd.Parameters.Add(GetDbParameter(cmd, orgParameter, rowOriginal[orgParameter.Column.ColumnName].ToDbValue()));
                }
            }

            if (_rowVersionParameter != null)
            {
                // Passed as stored in rowOriginal, without the ToDbValue conversion applied to set
                // and original values.
                cmd.Parameters.Add(GetDbParameter(cmd, _rowVersionParameter, rowOriginal[_rowVersionParameter.Column.ColumnName]));
            }

            cmd.Transaction = dataFactory.Transaction;

            return cmd;
        }

        /// <summary>
        /// Value is set after CopyValues, so the value passed in wins over anything the descriptor
        /// copies.
        /// </summary>
        private DbParameter GetDbParameter(DbCommand cmd, IParameter parameter, object value)
        {
            var cmdParam = cmd.CreateParameter();
            parameter.CopyValues(cmdParam);
            cmdParam.Value = value;
            return cmdParam;
        }
    }
}
