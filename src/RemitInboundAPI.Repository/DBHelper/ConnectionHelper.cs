/*
 * Runs raw SQL text against SQL Server through one SqlConnection held per instance, and turns the
 * results into DataSets, tables, rows, single values or a CommonResponse. Every query path goes
 * through ExecuteDataset, which opens the shared connection, fills a DataSet and closes the
 * connection again, so callers never manage the connection themselves. FilterString and
 * FilterStringUnicode turn caller values into SQL literals by way of FilterQuote. ParseDbResult
 * reads the first result row by column position into a status code, a message and up to three
 * extra strings.
 */
using RemitInboundAPI.Common.Helper;
using RemitInboundAPI.Common.Model;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace RemitInboundAPI.Repository.DBHelper
{
    public class ConnectionHelper : IConnectionHelper
    {
        /// <summary>
        /// Created once by Init and reused by every query on this instance; it is opened and closed
        /// around each ExecuteDataset call rather than kept open.
        /// </summary>
        private SqlConnection _connection;

        public ConnectionHelper()
        {
            Init();
        }

        /// <summary>
        /// Initialize connection
        /// </summary>
        public void Init()
        {
            // The connection string comes from GetConnectionString, so the settings entry must be
            // readable when the helper is constructed.
            _connection = new SqlConnection(GetConnectionString());
        }
        
        /// <summary>
        /// Open database connection
        /// </summary>
        public void OpenConnection()
        {
            // An already open connection is closed first, so Open is only ever called on a closed
            // connection; calling Open on an open SqlConnection throws.
            if (_connection.State == ConnectionState.Open)
                _connection.Close();
            _connection.Open();
        }

        /// <summary>
        /// Close database connection
        /// </summary>
        public void CloseConnection()
        {
            // The state check lets this be called repeatedly, as ExecuteDataset and
            // GetSingleResult both do, without failing on an already closed connection.
            if (_connection.State == ConnectionState.Open)
                _connection.Close();
        }

        /// <summary>
        /// Get connection string from AppSettings JSON file
        /// </summary>
        /// <returns></returns>
        public string GetConnectionString()
        {
            // Reads the "ConnectionStrings:Dev" entry through Utilities.ReadAppSettings.
            return Utilities.ReadAppSettings("ConnectionStrings:Dev");
        }

        /// <summary>
        /// Filter string method
        /// </summary>
        /// <param name="strVal"></param>
        /// <returns></returns>
        public string FilterString(string strVal)
        {
            // FilterQuote returns the bare word null for null, empty or whitespace input, and that
            // word is left unquoted so the statement receives SQL NULL; anything else is wrapped
            // in single quotes, e.g. " O'Brien " becomes 'OBrien'.
            string value = FilterQuote(strVal);
            // The comparison ignores case, so an input that is literally "NULL" after filtering is
            // also passed as SQL NULL rather than as text.
            if (value.ToLower() != "null") value = "'" + value + "'";
            return value;
        }

        /// <summary>
        /// Filter string method return into Unicode
        /// </summary>
        /// <param name="strVal"></param>
        /// <returns></returns>
        public string FilterStringUnicode(string strVal)
        {
            string value = FilterQuote(strVal);
            // Works like FilterString but adds the N prefix, which makes the literal an nvarchar
            // so non-ASCII text keeps its characters.
            if (value.ToLower() != "null") value = "N'" + value + "'";
            return value;
        }

        /// <summary>
        /// Get single result
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public string GetSingleResult(String sql)
        {
            try
            {
                DataSet ds = ExecuteDataset(sql);
                // A missing DataSet, no result table or an empty first table all give an empty
                // string rather than null.
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                    return "";
                // Only the first column of the first row is read; further rows and columns are
                // ignored.
                return ds.Tables[0].Rows[0][0].ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// filter quote on get string
        /// </summary>
        /// <param name="strVal"></param>
        /// <returns></returns>
        public string FilterQuote(string strVal)
        {
            // Null is mapped to empty so that the Trim below does not throw.
            if (string.IsNullOrEmpty(strVal))
            {
                strVal = "";
            }
            string value = strVal.Trim();

            // The removals run in the listed order on the trimmed text; the keyword removals are
            // case-sensitive and match only lowercase words with a space on each side, so "a
            // select b" becomes "ab" while "SELECT" is left as it is.
            if (!string.IsNullOrEmpty(value))
            {
                // e.g. "abc;--def" loses the semicolon and then the double dash, becoming
                // "abcdef".
                value = value.Replace(";", "");
                value = value.Replace("--", "");
                value = value.Replace("'", "");
                value = value.Replace("/*", "");
                value = value.Replace("*/", "");

                value = value.Replace(" select ", "");
                value = value.Replace(" insert ", "");
                value = value.Replace(" update ", "");
                value = value.Replace(" delete ", "");

                value = value.Replace(" drop ", "");
                value = value.Replace(" truncate ", "");
                value = value.Replace(" create ", "");

                value = value.Replace(" begin ", "");
                value = value.Replace(" end ", "");

                value = value.Replace(" char(", "");
                value = value.Replace(" exec ", "");
                value = value.Replace(" xp_cmd ", "");

                value = value.Replace("<script", "");
            }
            else
            {
                // Empty or whitespace-only input becomes the marker "null", which FilterString and
                // FilterStringUnicode pass through unquoted.
                value = "null";
            }
            return value;
        }

        /// <summary>
        /// Exact DataTable from sql
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataTable ExecuteDataTable(string sql)
        {
            using (DataSet ds = ExecuteDataset(sql))
            {
                // Returns the first result table, or null when the batch produced none; any later
                // tables are ignored.
                if (ds == null || ds.Tables.Count == 0) return null;
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Execute the sql and return dataset
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataSet ExecuteDataset(string sql)
        {
            DataSet ds = new DataSet();
            SqlDataAdapter _adapter = null;

            try
            {
                OpenConnection();
                _adapter = new SqlDataAdapter(sql, _connection);
                // Fill adds one DataTable for each result set the batch returns, so callers read
                // Tables[0] for the first result set.
                _adapter.Fill(ds);
                _adapter.Dispose();
                CloseConnection();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                _adapter = null;
                // Runs on both success and failure; the state check in CloseConnection makes this
                // second close harmless after the one above.
                CloseConnection();
            }
            return ds;
        }

        /// <summary>
        /// Execute and get datarow
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataRow ExecuteDataRow(String sql)
        {
            using (DataSet ds = ExecuteDataset(sql))
            {
                // Returns null when there is no table or the first table has no rows, so callers
                // must check before they index columns.
                if (ds == null || ds.Tables.Count == 0) return null;
                if (ds.Tables[0].Rows.Count == 0) return null;
                return ds.Tables[0].Rows[0];
            }
        }

        /// <summary>
        /// Parse database response fetched from DB
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public CommonResponse ParseDbResult(string sql)
        {
            DataTable dt = ExecuteDataTable(sql);
            return ParseDbResult(dt);
        }

        /// <summary>
        /// Parse database response fetched from DB
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public CommonResponse ParseDbResult(DataTable dt)
        {
            // Default returned when the query gives no rows: code 101 with a generic parse error
            // message.
            CommonResponse output = new CommonResponse(101, "Error parsing data!", null, null, null);
            if (dt == null || dt.Rows.Count == 0) return output;
            // Column positions matter here, not column names: column 0 must convert to a 16-bit
            // integer status code and column 1 is the message; a non-numeric or DBNull first
            // column makes Convert.ToInt16 throw.
            output = new CommonResponse(Convert.ToInt16(dt.Rows[0][0]), Convert.ToString(dt.Rows[0][1]), null, null, null);
            // Columns 2 to 4 are optional and fill Id, Extra and Extra2 in that order; e.g. a row
            // (100, "OK", "A1") sets Id to "A1" and leaves Extra and Extra2 as the constructor set
            // them.
            if (dt.Columns.Count > 2) output.Id = Convert.ToString(dt.Rows[0][2]);
            if (dt.Columns.Count > 3) output.Extra = Convert.ToString(dt.Rows[0][3]);
            if (dt.Columns.Count > 4) output.Extra2 = Convert.ToString(dt.Rows[0][4]);
            return output;
        }
    }
}
