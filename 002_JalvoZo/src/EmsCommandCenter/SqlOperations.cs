/*
 * Runs SQL Server queries either directly or through a command server over HTTP, and also handles
 * the server side of those requests. Each client method checks IsLocal. When it is true, the
 * method opens a SqlConnection with the app connection string. Otherwise it posts the SQL text, or
 * a serialized DataSet for updates, to a path under the server address, with the parameters in the
 * query string. The HttpListenerContext overloads receive those posts, rebuild the parameters,
 * call the matching client overload and write back DataSet XML or a number as text. Fill and
 * GetSchema add an "SQL" table that Update later reads.
 */
using JalvoZo;
using JalvoZo.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Policy;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Serialization;


namespace EmsCommandCenter
{
    public class SqlOperations
    {
        /// <summary>
        /// Checked again on every call, so changing GlobalSettings.CommandServerAddress switches
        /// later calls between direct database access and HTTP forwarding.
        /// </summary>
        public static bool IsLocal
        {
            get { return string.IsNullOrEmpty(GlobalSettings.CommandServerAddress); }
        }

        /// <summary>
        /// Shared by every remote call; Login swaps in a new instance, so only requests made after
        /// Login carry the supplied credentials.
        /// </summary>
        private static HttpClient client = new HttpClient();
        public static void Login(string userName, string password)
        {
            // Builds a handler whose NetworkCredential answers authentication challenges from the
            // command server.
            client = new HttpClient(new HttpClientHandler() { Credentials = new NetworkCredential(userName, password) });
        }

        public class UpdateRequest
        {
            public string SQL { get; set; }
            public DataSet Schema { get; set; }
            public DataSet Diff { get; set; }
        }

        /// <summary>
        /// Uses XmlSerializer rather than DataSet.WriteXml; remote Update sends with this and the
        /// receiving Update reads with ReadDataSet, so both sides must keep the same format.
        /// </summary>
        public static void WriteDataSet(Stream stream, DataSet ds)
        {
            var serializer = new XmlSerializer(typeof(DataSet));
            serializer.Serialize(stream, ds);
        }
        public static DataSet ReadDataSet(Stream stream)
        {
            var serializer = new XmlSerializer(typeof(DataSet));
            // The "as" cast yields null when the XML holds something other than a DataSet.
            return serializer.Deserialize(stream) as DataSet;
        }

        private static string BuildQueryString(params SqlParameter[] sqlParameters)
        {
            // Builds "name=value" pairs joined by "&", with names and values passed through
            // QueryStringEscape. A null Value gives "name=". Date, DateTime and DateTime2 values
            // are cast to DateTime and written in the "u" pattern, which the receiving Fill parses
            // back; other date-typed values throw InvalidCastException. For example, parameters
            // @Id=5 and @Name=null give escaped(@Id)=escaped(5)&escaped(@Name)=.
            return sqlParameters
                .Select(p => QueryStringEscape.Escape(p.ParameterName) + "=" + (p.Value == null ? "" : QueryStringEscape.Escape(p.DbType == DbType.Date || p.DbType == DbType.DateTime || p.DbType == DbType.DateTime2 ? ((DateTime)p.Value).ToString("u") : p.Value.ToString())))
                .DefaultIfEmpty("")
                .Aggregate((x, y) => x + "&" + y);
        }

        /// <summary>
        /// Turns the rows of SqlDataReader.GetSchemaTable into an empty DataTable with one column
        /// per result column. Missing flags default to false, and columns marked IsKey become the
        /// primary key.
        /// </summary>
        private static DataTable ReaderTable(DataTable schemaTable)
        {
            List<DataColumn> keyCols = new List<DataColumn>();
            DataTable dt = new DataTable();
            foreach (DataRow row in schemaTable.Rows)
            {
                DataColumn col = new DataColumn();
                col.ColumnName = row["ColumnName"].ToString();
                col.DataType = (Type)row["DataType"];
                if (row["DataType"].ToString() == "System.String")
                {
                    // ColumnSize is applied only to string columns; DBNull there gives -1, meaning
                    // no length limit.
                    col.MaxLength = row["ColumnSize"] as int? ?? -1;
                }
                col.Unique = row["IsUnique"] as bool? ?? false;
                col.AllowDBNull = row["AllowDBNull"] as bool? ?? false;
                col.AutoIncrement = row["IsAutoIncrement"] as bool? ?? false;
                if (row["IsKey"] as bool? ?? false)
                    keyCols.Add(col);
                dt.Columns.Add(col);
            }
            // Set after the loop because primary key columns must already belong to dt; with no
            // key columns this is an empty array.
            dt.PrimaryKey = keyCols.ToArray();
            return dt;
        }

        /// <summary>
        /// Loads a result set row by row rather than through a DataAdapter and does not call
        /// EmbedSQL, so the result cannot be passed to Update. The remote branch posts to
        /// /sqlreaderfill instead.
        /// </summary>
        public static async Task ReaderFill(DataSet ds, string sql, params SqlParameter[] sqlParameters)
        {
            if (IsLocal)
            {
                // Local - call database directly.
                string connectionString = EmsAppData.GetDbConnString();
                using (var conn = new SqlConnection(connectionString))
                {
                    await conn.OpenAsync();
                    try
                    {
                        var query = new SqlCommand(sql, conn);
                        query.Parameters.AddRange(sqlParameters);
                        SqlDataReader reader = await query.ExecuteReaderAsync();
                        // The column layout, types and key come from the reader's own schema
                        // before any row is read.
                        DataTable dt = ReaderTable(reader.GetSchemaTable());
                        while (await reader.ReadAsync())
                        {
                            DataRow row = dt.NewRow();
                            foreach (DataColumn col in dt.Columns)
                            {
                                // Copies values by column name, so a result with two columns of
                                // the same name would fail when the second is added in
                                // ReaderTable.
                                row[col.ColumnName] = reader[col.ColumnName];
                            }
                            dt.Rows.Add(row);
                        }
                        // dt has no TableName, so the DataSet gives it a generated name.
                        ds.Tables.Add(dt);
                    }
                    finally 
                    { 
                        conn.Close(); 
                    };
                }
            }
            else
            {
                // Remote
                using (StringContent content = new StringContent(sql, Encoding.ASCII, "text/plain"))
                {
                    UriBuilder requestUri = new UriBuilder($"{GlobalSettings.CommandServerAddress}/sqlreaderfill");
                    requestUri.Query = BuildQueryString(sqlParameters);
                    using (var response = await client.PostAsync(requestUri.Uri, content))
                    {
                        using (var responseStream = await response.Content.ReadAsStreamAsync())
                        {
                            // ReadXml adds the server's tables and rows, including its schema,
                            // into the caller's DataSet.
                            ds.ReadXml(responseStream);
                            // Marks the loaded rows as Unchanged, so a later Update sends only the
                            // edits made after loading.
                            ds.AcceptChanges();
                        }
                        // Writes the encoded parameter string to the console as a trace of the
                        // request.
                        Console.WriteLine($"{requestUri.Query}");
                    }
                }
            }
        }

        /// <summary>
        /// Locally, the adapter opens and closes the connection itself and fills the result tables,
        /// then EmbedSQL appends the query. Remotely, the server runs the same code and returns it
        /// with its schema, so the "SQL" table arrives too.
        /// </summary>
        public static async Task Fill(DataSet ds, string sql, params SqlParameter[] sqlParameters)
        {
            if (IsLocal)
            {
                // Local - call database directly.
                string connectionString = EmsAppData.GetDbConnString();
                using (var conn = new SqlConnection(connectionString))
                {
                    SqlDataAdapter da = new SqlDataAdapter(sql, conn);
                    da.SelectCommand.Parameters.AddRange(sqlParameters);
                    // Result sets go into the DataSet before the "SQL" table, so the first data
                    // table stays at index 0, where Update looks for it.
                    da.Fill(ds);
                    EmbedSQL(ds, sql);
                }
            }
            else
            {
                // Remote
                using (StringContent content = new StringContent(sql, Encoding.ASCII, "text/plain"))
                {
                    UriBuilder requestUri = new UriBuilder($"{GlobalSettings.CommandServerAddress}/sqlfill");
                    requestUri.Query = BuildQueryString(sqlParameters);
                    using (var response = await client.PostAsync(requestUri.Uri, content))
                    {
                        using (var responseStream = await response.Content.ReadAsStreamAsync())
                        {
                            ds.ReadXml(responseStream);
                            ds.AcceptChanges();
                        }
                        Console.WriteLine($"{requestUri.Query}");
                    }
                }
            }
        }

        /// <summary>
        /// Handles /sqlfill: every query-string value that parses with the "u" pattern becomes a
        /// DateTime parameter, and the rest stay strings. A date written by BuildQueryString
        /// arrives as a date again, while "42" stays the string "42".
        /// </summary>
        public static async Task Fill(HttpListenerContext ctx)
        {
            // Remote data set filling
            List<SqlParameter> parameters = new List<SqlParameter>();
            foreach (var key in ctx.Request.QueryString.AllKeys)
            {
                if (DateTime.TryParseExact(ctx.Request.QueryString[key], "u", null, DateTimeStyles.None, out var dtParam))
                    parameters.Add(new SqlParameter(key, dtParam));
                else
                    parameters.Add(new SqlParameter(key, ctx.Request.QueryString[key]));
            }
            DataSet ds = new DataSet();
            using (var reqStream = new MemoryStream())
            {
                await ctx.Request.InputStream.CopyToAsync(reqStream);
                // The body is decoded as UTF-8; clients send it as ASCII, which decodes the same
                // way.
                await Fill(ds, Encoding.UTF8.GetString(reqStream.ToArray()), parameters.ToArray());
                // WriteSchema makes the client's ReadXml rebuild column types and keys along with
                // the rows.
                ds.WriteXml(ctx.Response.OutputStream, XmlWriteMode.WriteSchema);
            }
        }

        /// <summary>
        /// Adds a one-row "SQL" table holding the query, plus an empty GETID column that a caller
        /// can fill in before Update. A DataSet that already has an "SQL" table makes Tables.Add
        /// throw DuplicateNameException.
        /// </summary>
        private static void EmbedSQL(DataSet ds, string sql)
        {
            DataTable SqlTable = ds.Tables.Add("SQL");
            SqlTable.Columns.Add("SQL", typeof(string));
            SqlTable.Columns.Add("GETID", typeof(string));
            DataRow row = SqlTable.NewRow();
            row["SQL"] = sql;
            SqlTable.Rows.Add(row);
        }

        /// <summary>
        /// Creates the tables with columns and keys but no rows, then embeds the query, so new rows
        /// can be added and saved through Update without loading existing data.
        /// </summary>
        public static async Task GetSchema(DataSet ds, string sql, params SqlParameter[] sqlParameters)
        {
            if (IsLocal)
            {
                // Local - call database directly
                string connectionString = EmsAppData.GetDbConnString();
                using (var conn = new SqlConnection(connectionString))
                {
                    SqlDataAdapter da = new SqlDataAdapter(sql, conn);
                    da.SelectCommand.Parameters.AddRange(sqlParameters);
                    // SchemaType.Mapped applies the adapter's table mappings when naming the
                    // created tables.
                    da.FillSchema(ds, SchemaType.Mapped);
                    EmbedSQL(ds, sql);
                }
            }
            else
            {
                // Remote
                using (StringContent content = new StringContent(sql))
                {
                    UriBuilder requestUri = new UriBuilder($"{GlobalSettings.CommandServerAddress}/sqlschema");
                    requestUri.Query = BuildQueryString(sqlParameters);
                    using (var response = await client.PostAsync(requestUri.Uri, content))
                    {
                        using (var responseStream = await response.Content.ReadAsStreamAsync())
                        {
                            ds.ReadXml(responseStream);
                        }
                        Console.WriteLine($"{requestUri.Query}");
                    }
                }
            }
        }

        /// <summary>
        /// Handles /sqlschema; unlike the Fill handler, every parameter value is passed as a
        /// string.
        /// </summary>
        public static async Task GetSchema(HttpListenerContext ctx)
        {
            // Remote schema retrieval
            List<SqlParameter> parameters = new List<SqlParameter>();
            foreach (var key in ctx.Request.QueryString.AllKeys)
            {
                parameters.Add(new SqlParameter(key, ctx.Request.QueryString[key]));
            }
            DataSet ds = new DataSet();
            using (MemoryStream ms = new MemoryStream())
            {
                await ctx.Request.InputStream.CopyToAsync(ms);
                await GetSchema(ds, Encoding.UTF8.GetString(ms.ToArray()), parameters.ToArray());
                ds.WriteXml(ctx.Response.OutputStream, XmlWriteMode.WriteSchema);
            }
        }

        /// <summary>
        /// Runs the SQL and converts its first column of the first row with GetInt32. Remotely, the
        /// server's text reply is converted the same way.
        /// </summary>
        public static async Task<int> GetID(string sql, params SqlParameter[] sqlParameters)
        {
            if (IsLocal)
            {
                // Local - call database directly.
                string connectionString = EmsAppData.GetDbConnString();
                using (var conn = new SqlConnection(connectionString))
                {
                    var query = new SqlCommand(sql, conn);
                    query.Parameters.AddRange(sqlParameters);
                    conn.Open();
                    try
                    {
                        // ExecuteScalarAsync gives null when there are no rows, and the conversion
                        // receives that value as it is.
                        return (await query.ExecuteScalarAsync()).GetInt32();
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            else
            {
                // Remote
                using (StringContent content = new StringContent(sql))
                {
                    UriBuilder requestUri = new UriBuilder($"{GlobalSettings.CommandServerAddress}/sqlid");
                    requestUri.Query = BuildQueryString(sqlParameters);
                    using (var response = await client.PostAsync(requestUri.Uri, content))
                    {
                        return (await response.Content.ReadAsStringAsync()).GetInt32();
                    }
                }
            }
        }

        /// <summary>
        /// Handles /sqlid and replies with the integer as ASCII decimal text, which the remote
        /// branch of GetID converts back.
        /// </summary>
        public static async Task GetID(HttpListenerContext ctx)
        {
            // Remote ID retrieval
            List<SqlParameter> parameters = new List<SqlParameter>();
            foreach (var key in ctx.Request.QueryString.AllKeys)
            {
                parameters.Add(new SqlParameter(key, ctx.Request.QueryString[key]));
            }
            using (MemoryStream ms = new MemoryStream())
            {
                await ctx.Request.InputStream.CopyToAsync(ms);
                int insertedId = await GetID(Encoding.UTF8.GetString(ms.ToArray()), parameters.ToArray());

                // Send object as response.
                byte[] sendBuffer = Encoding.ASCII.GetBytes(insertedId.ToString());
                await ctx.Response.OutputStream.WriteAsync(sendBuffer, 0, sendBuffer.Length);
            }
        }

        /// <summary>
        /// Returns the count from ExecuteNonQueryAsync, which is -1 for statements that report no
        /// affected rows. Remotely, the server's text reply is converted instead.
        /// </summary>
        public static async Task<int> Execute(string sql, params SqlParameter[] sqlParameters)
        {
            if (IsLocal)
            {
                // Local - call database directly.
                string connectionString = EmsAppData.GetDbConnString();
                using (var conn = new SqlConnection(connectionString))
                {
                    var query = new SqlCommand(sql, conn);
                    query.Parameters.AddRange(sqlParameters);
                    conn.Open();
                    try
                    {
                        return await query.ExecuteNonQueryAsync();
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            else
            {
                // Remote
                using (StringContent content = new StringContent(sql))
                {
                    UriBuilder requestUri = new UriBuilder($"{GlobalSettings.CommandServerAddress}/sqlexec");
                    requestUri.Query = BuildQueryString(sqlParameters);
                    using (var response = await client.PostAsync(requestUri.Uri, content))
                    {
                        return (await response.Content.ReadAsStringAsync()).GetInt32();
                    }
                }
            }
        }

        /// <summary>
        /// Handles /sqlexec; parameters are strings, and the affected-row count is written back as
        /// ASCII text.
        /// </summary>
        public static async Task Execute(HttpListenerContext ctx)
        {
            // Remote command execution
            List<SqlParameter> parameters = new List<SqlParameter>();
            foreach (var key in ctx.Request.QueryString.AllKeys)
            {
                parameters.Add(new SqlParameter(key, ctx.Request.QueryString[key]));
            }
            DataSet ds = new DataSet();
            using (MemoryStream ms = new MemoryStream())
            {
                await ctx.Request.InputStream.CopyToAsync(ms);
                int rowsAffected = await Execute(Encoding.UTF8.GetString(ms.ToArray()), parameters.ToArray());

                // Send object as response.
                byte[] sendBuffer = Encoding.ASCII.GetBytes(rowsAffected.ToString());
                await ctx.Response.OutputStream.WriteAsync(sendBuffer, 0, sendBuffer.Length);
            }
        }

        /// <summary>
        /// Saves the changes in ds.Tables[0] using the query stored by EmbedSQL. SqlCommandBuilder
        /// generates the INSERT, UPDATE and DELETE commands from that SELECT, which needs a key or
        /// unique column. Returns 0 unless getID is true and GETID holds a query, in which case it
        /// returns the first cell of that query's result.
        /// </summary>
        public static async Task<int> Update(DataSet ds, bool getID, params SqlParameter[] sqlParameters)
        {
            if (IsLocal)
            {
                // Local - call database directly.
                string sql = ds.Tables["SQL"].Rows[0]["SQL"] as string;
                if (string.IsNullOrEmpty(sql))
                {
                    Logger.WriteLog("SQL",$"Null statement");
                    return 0;
                }
                string connectionString = EmsAppData.GetDbConnString();
                using (var conn = new SqlConnection(connectionString))
                {
                    conn.Open();    // one session for the update and the GETID query after it
                    // Because the connection is already open, the adapter leaves it open across
                    // Update and the later Fill instead of closing it after each.
                    SqlDataAdapter sa = new SqlDataAdapter(sql, conn);
                    sa.SelectCommand.Parameters.AddRange(sqlParameters);
                    using (var cb = new SqlCommandBuilder(sa))
                    {
                        // Only the first table is saved; the "SQL" table and any other result
                        // tables are ignored.
                        sa.Update(ds.Tables[0]);
                    }
                    string idSql = ds.Tables["SQL"].Rows[0]["GETID"] as string;
                    if (getID && !string.IsNullOrEmpty(idSql))
                    {
                        // Reuses the same adapter and open connection, so the GETID query runs in
                        // the session that just made the changes.
                        sa.SelectCommand.CommandText = idSql;
                        DataTable dt = new DataTable();
                        sa.Fill(dt);
                        // A GETID query that returns no rows throws here.
                        return Convert.ToInt32(dt.Rows[0][0]);
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            else
            {
                // Remote
                using (MemoryStream ms = new MemoryStream())
                {
                    // Serializes the whole DataSet, including the "SQL" table, so the server can
                    // rebuild the commands; DataSet's XML serialization keeps row states, so
                    // inserted, changed and deleted rows stay distinct.
                    WriteDataSet(ms, ds);
                    // Rewinds the stream so StreamContent sends it from the start rather than from
                    // the end left by serialization.
                    ms.Seek(0, SeekOrigin.Begin);
                    using (StreamContent content = new StreamContent(ms))
                    {
                        UriBuilder requestUri = new UriBuilder($"{GlobalSettings.CommandServerAddress}/sqlupdate");
                        // getID goes first in the query string, before the SQL parameters, and the
                        // receiving handler reads it back.
                        requestUri.Query = "getID="+getID.ToString()+"&"+BuildQueryString(sqlParameters);
                        using (var response = await client.PostAsync(requestUri.Uri, content))
                        {
                            return (await response.Content.ReadAsStringAsync()).GetInt32();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles /sqlupdate: getID is true only when its value is "true" in any letter case.
        /// Every query key, getID included, becomes a string parameter. The body is read back with
        /// ReadDataSet, and the Update result is written back as ASCII text.
        /// </summary>
        public static async Task Update(HttpListenerContext ctx)
        {
            // Remote data set update
            bool getID = ctx.Request.QueryString.AllKeys.Contains("getID") ? ctx.Request.QueryString["getID"].ToLower() == "true" : false;
            List<SqlParameter> parameters = new List<SqlParameter>();
            foreach (var key in ctx.Request.QueryString.AllKeys)
            {
                parameters.Add(new SqlParameter(key, ctx.Request.QueryString[key]));
            }
            using (MemoryStream ms = new MemoryStream())
            {
                DataSet ds = ReadDataSet(ctx.Request.InputStream);
                int recordsAffected = await Update(ds, getID, parameters.ToArray());

                // Send object as response.
                byte[] sendBuffer = Encoding.ASCII.GetBytes(recordsAffected.ToString());
                await ctx.Response.OutputStream.WriteAsync(sendBuffer, 0, sendBuffer.Length);
            }
        }
    }
}
