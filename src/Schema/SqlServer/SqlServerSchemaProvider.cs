using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using PELNOVAN.Data.Factory.Dapper;
using PELNOVAN.Data.Dbo;

namespace PELNOVAN.Data.Dbo.Schema.SqlServer
{
    /// <summary>
    /// Reads table metadata from INFORMATION_SCHEMA.COLUMNS and builds the SQL Server insert,
    /// update and delete commands, cached per mapping.
    /// </summary>
    public class SqlServerSchemaProvider : ISchemaProvider
    {
        // Unlimited in MS SQL Server is varchar(max) / nvarchar(max) or varbinary(max)
        // see https://msdn.microsoft.com/en-us/library/ms176089.aspx
        private const int MaxCharacter = -1;

        // text, ntext and image have a CHARACTER_MAXIMUM_LENGTH beyond the 8000 of varchar(n) and varbinary(n)
        private const int MaxComparableCharacter = 8000;

        /// <summary>
        /// One entry per mapping. Entries are never removed, so a changed table is only reread by a
        /// new provider instance.
        /// </summary>
        private readonly ConcurrentDictionary<DbMapping, ITable> _schema;

#region CheckIfViewDefinitionPermissionIsGranted Property
        public bool CheckIfViewDefinitionPermissionIsGranted { get; }
#endregion

        /// <summary>
        /// Pass false to skip the VIEW DEFINITION check that runs before each schema load.
        /// </summary>
        public SqlServerSchemaProvider(bool checkIfViewDefinitionPermissionIsGranted = true)
        {
            _schema = new ConcurrentDictionary<DbMapping, ITable>();

            CheckIfViewDefinitionPermissionIsGranted = checkIfViewDefinitionPermissionIsGranted;
        }

        public ITable GetSchema(DbMapping dbMapping)
        {
            // Not locked: two threads that miss the cache at the same time both load the schema,
            // and the later assignment wins.
            if (_schema.TryGetValue(dbMapping, out ITable cachedSchema))
            {
                return cachedSchema;
            }

            var schema = GetSchemaInternal(dbMapping);

            _schema[dbMapping] = schema;

            return schema;
        }

        private ITable GetSchemaInternal(DbMapping dbMapping)
        {
            var dataFactory = DbContext.GetDbContext(dbMapping).DataFactory;

            // INFORMATION_SCHEMA shows only objects the login may see. Without this check, a
            // missing permission would surface as an unknown table.
            if (CheckIfViewDefinitionPermissionIsGranted)
            {
                if (!IsViewDefinitionPermissionGranted(dataFactory))
                {
                    throw new MissingViewDefinitionPermissionException();
                }
            }

            var informationSchemaColumns = GetInformationSchemaColumns(dbMapping.TableName, dataFactory).ToList();

            var columns = informationSchemaColumns.Select(GetColumn).ToList();

            // No rows means the table does not exist under that name and schema, or is not
            // visible.
            if (columns.Count == 0)
            {
                throw new UnknownTableException(dbMapping);
            }

            // Comparison is ordinal and case-sensitive, so the mapping must spell the column as
            // the database does. A name occurring twice makes SingleOrDefault throw.
            var pkColumn = columns.SingleOrDefault(col => col.ColumnName == dbMapping.PrimaryKeyColumnName);

            if (pkColumn == null)
            {
                throw new UnknownColumnException(dbMapping, dbMapping.PrimaryKeyColumnName);
            }

            // Stays null under the Query strategy. The command builders only read it for
            // RowVersion.
            Column rowVersionColumn = null;
            if (dbMapping.ConcurrencyStrategy == ConcurrencyStrategy.RowVersion)
            {
                rowVersionColumn = columns.SingleOrDefault(col => col.ColumnName == dbMapping.RowVersionColumnName);

                if (rowVersionColumn == null)
                {
                    throw new UnknownColumnException(dbMapping, dbMapping.RowVersionColumnName);
                }
            }

            // Keeps only real length limits: non-character columns (null) and max types (-1) are
            // dropped.
            var charColumns = columns.Where(col => col.CharacterMaxLength.HasValue && col.CharacterMaxLength.Value != MaxCharacter).ToList();

            // The commands are built once here and cached together with the table.
            return new Table(
                dbMapping.TableName,
                columns,
                charColumns,
                GetInsertCommand(dbMapping.TableName, columns, pkColumn, dbMapping.IdentityPrimaryKey, dbMapping.ConcurrencyStrategy, rowVersionColumn),
                GetUpdateCommand(dbMapping.TableName, columns, pkColumn, dbMapping.ConcurrencyStrategy, rowVersionColumn),
                GetDeleteCommand(dbMapping.TableName, columns, pkColumn, dbMapping.ConcurrencyStrategy, rowVersionColumn)
            );
        }

        private List<InformationSchemaColumn> GetInformationSchemaColumns(TableName tableName, PELNOVAN.Data.Factory.IDataFactory dataFactory)
        {
            // The table name is passed as a parameter and never spliced into the SQL text.
            var sql = "SELECT COLUMN_NAME, DATA_TYPE, IS_NULLABLE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE, COLUMN_DEFAULT FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @TableName";
            var args = new Dictionary<string, object>
            {
                { "TableName", tableName.Name }
            };

            // Without Schema, tables of the same name in every schema match, and all their columns
            // are returned.
            if (tableName.Schema != null)
            {
                sql += " AND TABLE_SCHEMA = @TableSchema";
                args.Add("TableSchema", tableName.Schema);
            }

            return dataFactory.Query<InformationSchemaColumn>(sql, args).ToList();
        }

        private Column GetColumn(InformationSchemaColumn informationSchemaColumn)
        {
            // Throws NotSupportedException for unlisted types, so one unknown column type fails
            // the whole table.
            var sqlType = GetSqlType(informationSchemaColumn.DATA_TYPE);

            byte? precision, scale;
            if (sqlType.ClrType == typeof(decimal))
            {
                // only decimals have precision and scale in .NET and MS SQL
                precision = informationSchemaColumn.NUMERIC_PRECISION;
                scale = informationSchemaColumn.NUMERIC_SCALE;
            }
            else
            {
                // Integer types also report NUMERIC_PRECISION. It is dropped so their parameters
                // carry no precision.
                precision = null;
                scale = null;
            }

            return new Column(
                informationSchemaColumn.COLUMN_NAME,
                sqlType.ClrType,
                sqlType.DbType,
                IsNullable(informationSchemaColumn.IS_NULLABLE),
                informationSchemaColumn.CHARACTER_MAXIMUM_LENGTH,
                precision,
                scale,
                GetDefaultValue(informationSchemaColumn.COLUMN_DEFAULT, sqlType.ClrType)
            );
        }

        /// <summary>
        /// Property names equal the INFORMATION_SCHEMA column names selected below, which the query
        /// mapping relies on.
        /// </summary>
        private class InformationSchemaColumn
        {
            public string COLUMN_NAME { get; set; }
            public string DATA_TYPE { get; set; }
            public string IS_NULLABLE { get; set; }
            public byte? NUMERIC_PRECISION { get; set; }
            public byte? NUMERIC_SCALE { get; set; }
            public int? CHARACTER_MAXIMUM_LENGTH { get; set; }
            public string COLUMN_DEFAULT { get; set; }
        }

        private class SqlType
        {
            public SqlType(Type clrType, DbType dbType)
            {
                ClrType = clrType;
                DbType = dbType;
            }

            public Type ClrType { get; }
            public DbType DbType { get; }
        }

        // see https://msdn.microsoft.com/en-us/library/ms188021.aspx
        // DbType see https://msdn.microsoft.com/en-us/library/System.Data.SqlDbType(v=vs.110).aspx
        //           and https://msdn.microsoft.com/en-us/library/System.Data.DbType(v=vs.110).aspx (for types not explicitly mentioned)
        private SqlType GetSqlType(string dataType)
        {
            // Case-sensitive match on the reported type name. Types such as geography or
            // hierarchyid are not listed and make the whole table fail.
            switch (dataType)
            {
                // Exact numerics
                case "bigint":
                    return new SqlType(typeof(long), DbType.Int64);
                case "bit":
                    return new SqlType(typeof(bool), DbType.Boolean);
                case "decimal":
                    return new SqlType(typeof(decimal), DbType.Decimal);
                case "int":
                    return new SqlType(typeof(int), DbType.Int32);
                case "money":
                    return new SqlType(typeof(decimal), DbType.Decimal);
                case "numeric":
                    return new SqlType(typeof(decimal), DbType.Decimal);
                case "smallint":
                    return new SqlType(typeof(short), DbType.Int16);
                case "smallmoney":
                    return new SqlType(typeof(decimal), DbType.Decimal);
                case "tinyint":
                    return new SqlType(typeof(byte), DbType.Byte);

                // Approximate numerics
                case "float":
                    return new SqlType(typeof(double), DbType.Double);
                case "real":
                    return new SqlType(typeof(float), DbType.Single);

                // Date and time
                case "date":
                    return new SqlType(typeof(DateTime), DbType.Date);
                case "datetime":
                    return new SqlType(typeof(DateTime), DbType.DateTime);
                case "datetime2":
                    return new SqlType(typeof(DateTime), DbType.DateTime2);
                case "datetimeoffset": // with offset from UTC
                    return new SqlType(typeof(DateTimeOffset), DbType.DateTimeOffset);
                // Mapped like datetime, although the server rounds smalldatetime to whole minutes.
                case "smalldatetime":
                    return new SqlType(typeof(DateTime), DbType.DateTime);
                case "time":
                    return new SqlType(typeof(TimeSpan), DbType.Time);

                // Character strings
                case "char":
                    return new SqlType(typeof(string), DbType.AnsiStringFixedLength);
                case "text":
                    return new SqlType(typeof(string), DbType.AnsiString);
                case "varchar":
                    return new SqlType(typeof(string), DbType.AnsiString);

                // Unicode character strings
                case "nchar":
                    return new SqlType(typeof(string), DbType.StringFixedLength);
                case "ntext":
                    return new SqlType(typeof(string), DbType.String);
                case "nvarchar":
                    return new SqlType(typeof(string), DbType.String);

                // Binary strings
                case "binary":
                    return new SqlType(typeof(byte[]), DbType.Binary);
                case "FILESTREAM":
                    return new SqlType(typeof(byte[]), DbType.Binary);
                case "image":
                    return new SqlType(typeof(byte[]), DbType.Binary);
                // rowversion and timestamp are the same server-generated 8-byte value.
                case "rowversion":
                    return new SqlType(typeof(byte[]), DbType.Binary);
                case "timestamp":
                    return new SqlType(typeof(byte[]), DbType.Binary);
                case "varbinary":
                    return new SqlType(typeof(byte[]), DbType.Binary);

                // Other data types
                case "sql_variant":
                    return new SqlType(typeof(object), DbType.Object);
                case "uniqueidentifier":
                    return new SqlType(typeof(Guid), DbType.Guid);
                case "xml":
                    // SqlXml, not string. xml columns are also left out of the concurrency WHERE
                    // clause.
                    return new SqlType(typeof(SqlXml), DbType.Xml);
                
                default:
                    throw new NotSupportedException($"Unknown Sql-Server data type \"{dataType}\".");
            }
        }

        /// <summary>
        /// INFORMATION_SCHEMA reports exactly YES or NO. Anything else is rejected.
        /// </summary>
        private bool IsNullable(string isNullable)
        {
            switch (isNullable)
            {
                case "YES":
                    return true;
                case "NO":
                    return false;
                default:
                    throw new ArgumentException($"Unknown IS_NULLABLE schema definition \"{isNullable}\".");
            }
        }

        /// <summary>
        /// SQL Server reports defaults wrapped in parentheses. Only the shapes below are
        /// recognised, and anything else throws.
        /// </summary>
        private IDefaultValue GetDefaultValue(string defaultValue, Type dataType)
        {
            if (string.IsNullOrEmpty(defaultValue))
            {
                return null;
            }

            // Exact, case-sensitive text match.
            if (defaultValue == "(newid())")
            {
                return new NewGuidDefaultValue(defaultValue);
            }

            if (defaultValue == "(getdate())")
            {
                return new DateTimeNowDefaultValue(defaultValue);
            }

            // String literal: strip (' and ') and undouble quotes, e.g. ('it''s') gives it's.
            if (defaultValue.StartsWith("('") && defaultValue.EndsWith("')"))
            {
                var value = defaultValue.Substring(2, defaultValue.Length - 4).Replace("''", "'");
                return new StaticDefaultValue(defaultValue, value);
            }

            // Unicode literal: strip (N' and '), e.g. (N'abc') gives abc.
            if (defaultValue.StartsWith("(N'") && defaultValue.EndsWith("')"))
            {
                var value = defaultValue.Substring(3, defaultValue.Length - 5).Replace("''", "'");
                return new StaticDefaultValue(defaultValue, value);
            }

            // Numeric constants come in double parentheses, e.g. ((0)) gives 0 and ((1.5)) gives
            // 1.5.
            if (defaultValue.StartsWith("((") && defaultValue.EndsWith("))"))
            {
                var stringValue = defaultValue.Substring(2, defaultValue.Length - 4);

                object value;
                // bit defaults arrive as 0 or 1, which the Boolean type converter would not
                // accept.
                if (dataType == typeof(bool))
                {
                    value = GetBoolDefaultValue(stringValue);
                }
                else if (dataType == typeof(DateTime))
                {
                    // https://msdn.microsoft.com/en-us/library/ms191501.aspx
                    throw new NotSupportedException($"Static datetime default values are not supported yet. Because the format has not been finally clarified. \"{defaultValue}\".");
                }
                else
                {
                    // https://msdn.microsoft.com/en-us/library/ms180218.aspx
                    // https://msdn.microsoft.com/en-us/library/ms191501.aspx
                    value = System.ComponentModel.TypeDescriptor.GetConverter(dataType).ConvertFromInvariantString(stringValue);
                }

                return new StaticDefaultValue(defaultValue, value);
            }

            throw new NotSupportedException($"Unknown default value \"{defaultValue}\".");
        }

        private bool GetBoolDefaultValue(string stringValue)
        {
            switch (stringValue)
            {
                case "0":
                    return false;
                case "1":
                    return true;
                default:
                    throw new NotSupportedException($"Unknown bool default value \"{stringValue}\".");
            }
        }

        /// <summary>
        /// Identity key and rowversion are generated by the server, so they are left out of the
        /// column list.
        /// </summary>
        private InsertCommand GetInsertCommand(TableName tableName, List<Column> columns, Column pkColumn, bool identityPk, ConcurrencyStrategy concurrencyStrategy, Column rowVersionColumn)
        {
            // Reference comparison works because pkColumn is taken from this same list.
            var insertColumns = identityPk ? columns.Where(col => col != pkColumn).ToList() : columns;
            if (concurrencyStrategy == ConcurrencyStrategy.RowVersion)
            {
                insertColumns = insertColumns.Where(col => col != rowVersionColumn).ToList();
            }

            var columnNames = insertColumns.Select(col => GetSqlColumnName(col.ColumnName));

            // The double braces leave the literal text {ParameterNames} in the SQL. The VALUES
            // list is not written here.
            var commandText = $@"INSERT INTO {tableName.ToString()} ({string.Join(", ", columnNames)})
VALUES({{ParameterNames}})";

            var parameters = insertColumns.Select(GetParameter).ToList();

            Parameter pkParameter = null;
            if (identityPk)
            {
                // SCOPE_IDENTITY returns the identity from this scope only, so inserts done by
                // triggers do not change it. The value comes back through an output parameter
                // named after the key column, e.g. @Id.
                commandText += $@";
SELECT {GetSqlParameterName(pkColumn.ColumnName)} = SCOPE_IDENTITY()";
                pkParameter = new Parameter(
                    GetSqlParameterName(pkColumn.ColumnName),
                    pkColumn.DbType,
                    pkColumn.CharacterMaxLength,
                    pkColumn.Precision,
                    pkColumn.Scale,
                    ParameterDirection.Output,
                    pkColumn
                );
                parameters.Add(pkParameter);
            }

            return new InsertCommand(commandText, parameters, pkParameter);
        }

        private UpdateCommand GetUpdateCommand(TableName tableName, List<Column> columns, Column pkColumn, ConcurrencyStrategy concurrencyStrategy, Column rowVersionColumn)
        {
            switch (concurrencyStrategy)
            {
                case ConcurrencyStrategy.Query:
                    return GetUpdateCommandQuery(tableName, columns, pkColumn);
                case ConcurrencyStrategy.RowVersion:
                    return GetUpdateCommandRowVersion(tableName, columns, pkColumn, rowVersionColumn);
                default:
                    throw new Tools.UnhandledEnumValueException(concurrencyStrategy);
            }
        }

        /// <summary>
        /// Optimistic check without a version column: the WHERE clause requires every comparable
        /// column to still hold its loaded value.
        /// </summary>
        private UpdateCommand GetUpdateCommandQuery(TableName tableName, List<Column> columns, Column pkColumn)
        {
            // All non-key columns are written, whether changed or not.
            var setColumns = columns.Where(col => col != pkColumn).ToList();

            var setColumnNames = setColumns.Select(col => $"{GetSqlColumnName(col.ColumnName)} = {GetSqlParameterName(col.ColumnName)}");

            var whereParameters = GetDbConcurrencyAwareWhere(columns, pkColumn);

            var commandText = $@"UPDATE {tableName.ToString()}
SET {string.Join(",\r\n", setColumnNames)}
{whereParameters.Item1}";

            var parameters = new List<Parameter>();
            var setParameters = setColumns.Select(GetParameter).ToList();
            parameters.AddRange(setParameters);
            // Parameter order: SET values, key, IsNull flags, original values.
            parameters.Add(whereParameters.Item2);
            parameters.AddRange(whereParameters.Item3);
            parameters.AddRange(whereParameters.Item4);

            return new UpdateCommand(commandText, parameters, setParameters, whereParameters.Item3, whereParameters.Item4, whereParameters.Item2, null);
        }

        private UpdateCommand GetUpdateCommandRowVersion(TableName tableName, List<Column> columns, Column pkColumn, Column rowVersionColumn)
        {
            // The server maintains the rowversion, so it is never written.
            var setColumns = columns.Where(col => col != pkColumn && col != rowVersionColumn).ToList();

            var setColumnNames = setColumns.Select(col => $"{GetSqlColumnName(col.ColumnName)} = {GetSqlParameterName(col.ColumnName)}");

            // No row is updated when another writer has changed the row since it was loaded.
            var commandText = $@"UPDATE {tableName.ToString()}
SET {string.Join(",\r\n", setColumnNames)}
WHERE {GetSqlColumnName(pkColumn.ColumnName)} = {GetSqlParameterName(pkColumn.ColumnName)}
AND {GetSqlColumnName(rowVersionColumn.ColumnName)} = {GetSqlParameterName(rowVersionColumn.ColumnName)}";

            var parameters = new List<Parameter>();
            var setParameters = setColumns.Select(GetParameter).ToList();
            var pkParameter = GetParameter(pkColumn);
            var rowVersionParameter = GetParameter(rowVersionColumn);
            parameters.AddRange(setParameters);
            parameters.Add(pkParameter);
            parameters.Add(rowVersionParameter);

            return new UpdateCommand(commandText, parameters, setParameters, null, null, pkParameter, rowVersionParameter);
        }

        private DeleteCommand GetDeleteCommand(TableName tableName, List<Column> columns, Column pkColumn, ConcurrencyStrategy concurrencyStrategy, Column rowVersionColumn)
        {
            switch (concurrencyStrategy)
            {
                case ConcurrencyStrategy.Query:
                    return GetDeleteCommandQuery(tableName, columns, pkColumn);
                case ConcurrencyStrategy.RowVersion:
                    return GetDeleteCommandRowVersion(tableName, pkColumn, rowVersionColumn);
                default:
                    throw new Tools.UnhandledEnumValueException(concurrencyStrategy);
            }
        }

        private DeleteCommand GetDeleteCommandQuery(TableName tableName, List<Column> columns, Column pkColumn)
        {
            var whereParameters = GetDbConcurrencyAwareWhere(columns, pkColumn);

            // DELETE without FROM is valid T-SQL.
            var commandText = $@"DELETE {tableName.ToString()}
{whereParameters.Item1}";

            var parameters = new List<Parameter>();
            parameters.Add(whereParameters.Item2);
            parameters.AddRange(whereParameters.Item3);
            parameters.AddRange(whereParameters.Item4);

            return new DeleteCommand(commandText, parameters, whereParameters.Item3, whereParameters.Item4, whereParameters.Item2, null);
        }

        private DeleteCommand GetDeleteCommandRowVersion(TableName tableName, Column pkColumn, Column rowVersionColumn)
        {
            var commandText = $@"DELETE {tableName.ToString()}
WHERE {GetSqlColumnName(pkColumn.ColumnName)} = {GetSqlParameterName(pkColumn.ColumnName)}
AND {GetSqlColumnName(rowVersionColumn.ColumnName)} = {GetSqlParameterName(rowVersionColumn.ColumnName)}";

            var parameters = new List<Parameter>();
            var pkParameter = GetParameter(pkColumn);
            var rowVersionParameter = GetParameter(rowVersionColumn);
            parameters.Add(pkParameter);
            parameters.Add(rowVersionParameter);
            
            return new DeleteCommand(commandText, parameters, null, null, pkParameter, rowVersionParameter);
        }

        /// <summary>
        /// Returns the WHERE text, the key parameter, the IsNull flags and the original-value
        /// parameters.
        /// </summary>
        private (string, Parameter, List<Parameter>, List<Parameter>) GetDbConcurrencyAwareWhere(List<Column> columns, Column pkColumn)
        {
            // text, ntext, image and xml can't be compared with =, they are left out of the check
            var setColumns = columns.Where(col => col != pkColumn && col.DbType != DbType.Xml && !(col.CharacterMaxLength > MaxComparableCharacter)).ToList();

            var whereColumnNames = setColumns.Select(col =>
            {
                // = never matches NULL, so nullable columns need the IsNull flag. E.g. flag 1 with
                // a NULL column passes; otherwise the original value must be equal.
                if (!col.IsNullable)
                {
                    return $"{GetSqlColumnName(col.ColumnName)} = {GetSqlParameterName(col.ColumnName)}__Org";
                }
                else
                {
                    return $"(({GetSqlParameterName(col.ColumnName)}__IsNull = 1 AND {GetSqlColumnName(col.ColumnName)} IS NULL) OR {GetSqlColumnName(col.ColumnName)} = {GetSqlParameterName(col.ColumnName)}__Org)";
                }
            });

            // Each extra column is appended as a new AND line after the key comparison.
            var whereCommandText = $@"WHERE {GetSqlColumnName(pkColumn.ColumnName)} = {GetSqlParameterName(pkColumn.ColumnName)}{string.Concat(whereColumnNames.Select(name => $"\r\nAND {name}"))}";

            var pkParameter = GetParameter(pkColumn);

            var isNullParameters = new List<Parameter>();
            var orgParameters = new List<Parameter>();
            foreach (var setColumn in setColumns)
            {
                if (setColumn.IsNullable)
                {
                    // Int32 flag. A value of 1 lets the row match while the column is NULL.
                    var isNullParameter = new Parameter(
                        $"{GetSqlParameterName(setColumn.ColumnName)}__IsNull",
                        DbType.Int32,
                        null,
                        null,
                        null,
                        ParameterDirection.Input,
                        setColumn
                    );
                    isNullParameters.Add(isNullParameter);
                }

                var orgParameter = new Parameter(
                    $"{GetSqlParameterName(setColumn.ColumnName)}__Org",
                    setColumn.DbType,
                    setColumn.CharacterMaxLength,
                    setColumn.Precision,
                    setColumn.Scale,
                    ParameterDirection.Input,
                    setColumn
                );
                orgParameters.Add(orgParameter);
            }

            return (whereCommandText, pkParameter, isNullParameters, orgParameters);
        }
        
        /// <summary>
        /// Brackets allow spaces and reserved words in column names.
        /// </summary>
        private string GetSqlColumnName(string columnName)
        {
            return $@"[{columnName}]";
        }

        private string GetSqlParameterName(string columnName)
        {
            return $"@{columnName}";
        }

        private Parameter GetParameter(Column column)
        {
            return new Parameter(
                GetSqlParameterName(column.ColumnName),
                column.DbType,
                column.CharacterMaxLength,
                column.Precision,
                column.Scale,
                ParameterDirection.Input,
                column
            );
        }

        private bool IsViewDefinitionPermissionGranted(PELNOVAN.Data.Factory.IDataFactory dataFactory)
        {
            // Either permission counts. The result is a row count, so any match passes.
            var query = "SELECT COUNT(*) FROM fn_my_permissions (NULL, 'DATABASE') WHERE permission_name = 'VIEW DEFINITION'    OR permission_name = 'ALTER ANY SCHEMA'";

            return dataFactory.ExecuteScalar<int>(query) > 0;
        }
    }
}
