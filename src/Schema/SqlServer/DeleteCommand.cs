/*
 * Builds a DbCommand for deleting one row from a fixed command text and precomputed parameter
 * lists. GetCommand binds every value from rowOriginal, the row as it was read, and not from the
 * current row. Parameters are always added in a fixed order: the key, then one null flag per
 * column, then the original values, then the row version. The command is created on the data
 * factory's connection and enlisted in its current transaction.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using PELNOVAN.Data.Dbo;
using PELNOVAN.Data.Dbo.Schema;
using PELNOVAN.Data.Factory;

namespace PELNOVAN.Data.Dbo.Schema.SqlServer
{
    [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = ".")]
    [SuppressMessage("ErrorProne", "CA1303:Do not pass literals as localized parameters", Justification = ".")]
    [SuppressMessage("Performance", "CA1822:Methoden als statisch kennzeichnen", Justification = "Wird in Zukunft noch angepasst.")]
    internal class DeleteCommand : IDeleteCommand
    {
        /// <summary>
        /// When present, holds one parameter per column whose value is the flag 1 if the original
        /// value was null and 0 otherwise.
        /// </summary>
        private readonly IReadOnlyList<IParameter>? _isNullParameters;
        /// <summary>
        /// When present, holds one parameter per column that receives the column's original value.
        /// </summary>
        private readonly IReadOnlyList<IParameter>? _orgParameters;
        /// <summary>
        /// Always required; GetCommand binds it to the original key value.
        /// </summary>
        private readonly IParameter _pkColumnParameter;
        /// <summary>
        /// Null when the table has no row version column; in that case no row version parameter is
        /// added.
        /// </summary>
        private readonly IParameter? _rowVersionParameter;

        public DeleteCommand(
            string commandText,
            IReadOnlyList<IParameter> parameters,
            IReadOnlyList<IParameter>? isNullParameters,
            IReadOnlyList<IParameter>? orgParameters,
            IParameter pkColumnParameter,
            IParameter? rowVersionParameter)
        {
            CommandText = commandText;
            Parameters = parameters;
            _isNullParameters = isNullParameters;
            _orgParameters = orgParameters;
            _pkColumnParameter = pkColumnParameter;
            _rowVersionParameter = rowVersionParameter;
        }

        public string CommandText { get; }

        public IReadOnlyList<IParameter> Parameters { get; }

        /// <summary>
        /// Each value is looked up by column name in rowOriginal, so that dictionary must contain
        /// the key column and every column named by the lists above.
        /// </summary>
        public DbCommand GetCommand(IDictionary<string, object?> row, IDictionary<string, object?> rowOriginal, IDataFactory dataFactory)
        {
            var cmd = dataFactory.Connection.CreateCommand();
            cmd.CommandText = CommandText;

            // The key value is taken from rowOriginal as stored, with no conversion to DBNull.
            cmd.Parameters.Add(GetDbParameter(cmd, _pkColumnParameter, rowOriginal[_pkColumnParameter.Column.ColumnName]));
            if (_isNullParameters is not null)
            {
                foreach (var par in _isNullParameters)
                {
                    var value = rowOriginal[par.Column.ColumnName];
                    // For example, an original null becomes 1 and an original value of 42 becomes
                    // 0.
                    cmd.Parameters.Add(GetDbParameter(cmd, par, value == null ? 1 : 0));
                }
            }
            if (_orgParameters is not null)
            {
                foreach (var par in _orgParameters)
                {
                    // Original nulls go through ToDbValue and are sent as DBNull.Value.
                    cmd.Parameters.Add(GetDbParameter(cmd, par, CommandHelper.ToDbValue(rowOriginal[par.Column.ColumnName])));
                }
            }
            if (_rowVersionParameter is not null)
            {
                cmd.Parameters.Add(GetDbParameter(cmd, _rowVersionParameter, rowOriginal[_rowVersionParameter.Column.ColumnName]));
            }

            // Uses the data factory's current transaction, so the delete runs in the same unit of
            // work as other commands made from that factory.
            cmd.Transaction = dataFactory.Transaction;

            return cmd;
        }

        /// <summary>
        /// Creates the parameter on the same command, copies name, type, direction and size from
        /// the description, and then sets the value.
        /// </summary>
        private DbParameter GetDbParameter(DbCommand cmd, IParameter parameter, object? value)
        {
            var result = cmd.CreateParameter();
            parameter.CopyValues(result);
            result.Value = value;
            return result;
        }
    }
}
