/*
 * Builds an insert DbCommand by filling the {ParameterNames} slot in the command text with one
 * entry per non-identity column. An entry is either a bound parameter name or the keyword DEFAULT,
 * where DEFAULT lets the database compute a non-atomic default. The identity parameter is added
 * without a value, and GetIdentityValue reads it back after the command has run.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using PELNOVAN.Data.Dbo;
using PELNOVAN.Data.Dbo.Schema;
using PELNOVAN.Data.Factory;

namespace PELNOVAN.Data.Dbo.Schema.SqlServer
{
    [SuppressMessage("Performance", "CA1822:Methoden als statisch kennzeichnen", Justification = ".")]
    internal class InsertCommand : IInsertCommand
    {
        /// <summary>
        /// The command text must contain this exact token; String.Replace swaps in every
        /// occurrence.
        /// </summary>
        public const string ParameterNamesPlaceholder = "{ParameterNames}";
        /// <summary>
        /// Null when the table has no identity column, and then GetIdentityValue must not be
        /// called.
        /// </summary>
        private readonly IParameter? _identityParameter;

        public InsertCommand(string commandText, IReadOnlyList<IParameter> parameters, IParameter? identityParameter)
        {
            CommandText = commandText;
            Parameters = parameters;
            _identityParameter = identityParameter;
        }

        public string CommandText { get; }

        public IReadOnlyList<IParameter> Parameters { get; }

        /// <summary>
        /// Walks Parameters in order, so the names written into the slot follow the same order as
        /// the parameter list.
        /// </summary>
        public DbCommand GetCommand(IDictionary<string, object?> row, IDataFactory dataFactory)
        {
            var cmd = dataFactory.Connection.CreateCommand();
            var parnames = new List<string>();
            foreach (var par in Parameters)
            {
                // The identity parameter gets no value and is left out of the name list; its
                // direction comes from CopyValues so that it can carry the generated value back.
                if (par == _identityParameter)
                {
                    var cmdpar = cmd.CreateParameter();
                    par.CopyValues(cmdpar);
                    cmd.Parameters.Add(cmdpar);
                }
                else
                {
                    var value = row[par.Column.ColumnName];
                    // DEFAULT is used only when the value is null and the column's default is
                    // non-atomic. With no default or an atomic default, a null is bound as
                    // DBNull.Value.
                    if (value == null && par.Column.DefaultValue is not null && !par.Column.DefaultValue.IsAtomic)
                    {
                        // For example, with columns p1 = 1 and p2 = null with a DateTimeNow
                        // default, the slot becomes "p1, DEFAULT" and only p1 is bound.
                        parnames.Add("DEFAULT");
                    }
                    else
                    {
                        var cmdpar = cmd.CreateParameter();
                        par.CopyValues(cmdpar);
                        cmdpar.Value = CommandHelper.ToDbValue(value);
                        cmd.Parameters.Add(cmdpar);
                        parnames.Add(par.ParameterName);
                    }
                }
            }
            // Replacement happens after the loop, because the list of names is complete only at
            // that point.
            cmd.CommandText = CommandText.Replace(ParameterNamesPlaceholder, string.Join(", ", parnames));
            cmd.Transaction = dataFactory.Transaction;

            return cmd;
        }


        public object? GetIdentityValue(DbCommand cmd)
        {
            // Reads the identity parameter from the executed command by name; the ! means the
            // method assumes an identity parameter exists.
            return cmd.Parameters[_identityParameter!.ParameterName].Value;
        }
    }
}
