/*
 * Schema-qualified table name that stores both a bracketed form and a plain form. Being a record,
 * it compares equal by value.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace PELNOVAN.Data.Dbo
{
    [SuppressMessage("Globalization", "CA1303:Don't pass literals as localized parameters", Justification = "Es handelt sich um Programmtext, welcher nicht übersetzt werden muss.")]
    public record TableName
    {
        private readonly string _tableName;
        private readonly string _tableNameWithoutBrackets;

        public TableName(string name, string? schema)
        {
            Name = name;
            Schema = schema;
            // A null schema gives a name without a schema part, for example "[Customer]" and
            // "Customer".
            if (schema is null)
            {
                _tableName = "[" + name + "]";
                _tableNameWithoutBrackets = name;
            }
            else
            {
                // A null schema is allowed but an empty string is rejected, so the two cases are
                // never confused.
                if (schema.Length == 0)
                {
                    throw new ArgumentException("An empty string is not allowed for the schema.", nameof(schema));
                }
                // For example, schema "dbo" and name "Customer" give "[dbo].[Customer]" and
                // "dbo.Customer".
                _tableName = "[" + Schema + "].[" + Name + "]";
                _tableNameWithoutBrackets = Schema + "." + Name;
            }
        }

        public string Name { get; }
        public string? Schema { get; }

        /// <summary>
        /// Returns the bracketed form.
        /// </summary>
        public override string ToString() => _tableName;

        public string ToString(bool withBrackets) => withBrackets ? _tableName : _tableNameWithoutBrackets;
    }
}
