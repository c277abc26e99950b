/*
 * Contract for running raw SQL text and getting back a table, dataset, row, single string or
 * common response.
 */
using System.Data;

namespace RemitInboundAPI.Repository.DBHelper
{
    public interface IConnectionHelper
    {
        string FilterString(string strVal);

        string FilterStringUnicode(string strVal);

        DataTable ExecuteDataTable(string sql);

        string GetSingleResult(string sql);

        DataSet ExecuteDataset(string sql);

        DataRow ExecuteDataRow(string sql);

        Common.Model.CommonResponse ParseDbResult(string sql);
        /// <summary>
        /// Overload that takes an already fetched table instead of SQL text.
        /// </summary>
        Common.Model.CommonResponse ParseDbResult(DataTable dt);
    }
}
