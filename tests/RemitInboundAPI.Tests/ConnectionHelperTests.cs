/*
 * Tests ConnectionHelper's string filters, its mapping of a result table to a response, and its
 * execute calls against a live server. The filter and parse cases need no database. The execute
 * case sends one EXEC of PROC_REMIT_INBOUND_LOGIN with the APPID flag and reads the same first row
 * through each helper.
 */
using RemitInboundAPI.Repository.DBHelper;
using System.Data;
using System.Data.SqlClient;
using Xunit;

namespace RemitInboundAPI.Tests
{
    [Collection("StandIn")]
    public class ConnectionHelperTests
    {
        private readonly ConnectionHelper _connHelper = new ConnectionHelper();

        /// <summary>
        /// Quotes, semicolons and comment markers are removed, and keywords are removed along with
        /// the spaces around them. "selection drop" stays unchanged, and null becomes the text
        /// "null".
        /// </summary>
        [Theory]
        [InlineData(" it's; a--b/*c*/ ", "its abc")]
        [InlineData("1 select 2 insert 3 update 4 delete 5 drop 6 truncate 7 create 8 begin 9 end 0 char(1) exec 2 xp_cmd 3<script>",
            "12345678901)23>")]
        [InlineData("selection drop", "selection drop")]
        [InlineData(null, "null")]
        public void FilterQuote_RemovesQuotesCommentsAndKeywords(string input, string expected)
        {
            Assert.Equal(expected, _connHelper.FilterQuote(input));
        }

        [Fact]
        public void FilterString_QuotesValuesButNotNull()
        {
            // FilterString drops the embedded quote and wraps the result in single quotes,
            // FilterStringUnicode adds the N prefix, and empty or null input gives the unquoted
            // SQL literal null.
            Assert.Equal("'OBrien'", _connHelper.FilterString("O'Brien"));
            Assert.Equal("null", _connHelper.FilterString(""));
            Assert.Equal("N'नेपाल'", _connHelper.FilterStringUnicode("नेपाल"));
            Assert.Equal("null", _connHelper.FilterStringUnicode(null));
        }

        [Fact]
        public void ParseDbResult_WithoutRows_IsAParsingError()
        {
            DataTable empty = new DataTable();
            empty.Columns.Add("ErrorCode");
            empty.Columns.Add("Msg");
            // Both a null table and a table with columns but no rows give 101 and the parse error
            // message.
            foreach (DataTable dt in new[] { null, empty })
            {
                var response = _connHelper.ParseDbResult(dt);
                Assert.Equal(101, response.ResponseCode);
                Assert.Equal("Error parsing data!", response.ResponseMessage);
            }
        }

        [Fact]
        public void ParseDbResult_ReadsCodeMessageAndExtraColumns()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("ErrorCode");
            dt.Columns.Add("Msg");
            dt.Rows.Add("100", "Success");
            var response = _connHelper.ParseDbResult(dt);
            Assert.Equal((100, "Success", null), (response.ResponseCode, response.ResponseMessage, response.Id));

            // With only ErrorCode and Msg, Id stays null; once Id, Extra and Extra2 are added,
            // their values are returned too, and the text "102" is read as the integer 102.
            foreach (string column in new[] { "Id", "Extra", "Extra2" })
                dt.Columns.Add(column);
            dt.Rows[0].ItemArray = new object[] { "102", "Refused", "7", "x", "y" };
            response = _connHelper.ParseDbResult(dt);
            Assert.Equal((102, "Refused", "7", "x", "y"),
                (response.ResponseCode, response.ResponseMessage, response.Id, response.Extra, response.Extra2));
        }

        [Fact]
        public void ExecuteCalls_ReturnTheProcedureResult()
        {
            // FilterString quotes the agent id, so the statement ends with @AgentId = 'IME001'.
            string sql = "EXEC PROC_REMIT_INBOUND_LOGIN @Flag = 'APPID', @AgentId = " + _connHelper.FilterString("IME001");
            Assert.Equal("APP-IME001", _connHelper.ExecuteDataset(sql).Tables[0].Rows[0]["APPId"]);
            Assert.Equal("k7Q2-remit-partner-secret", _connHelper.ExecuteDataTable(sql).Rows[0]["APISecretKey"]);
            Assert.Equal("Success", _connHelper.ExecuteDataRow(sql)["Msg"]);
            // GetSingleResult returns the row's ErrorCode as the text "100", and ParseDbResult
            // returns the APPId and APISecretKey values in Id and Extra.
            Assert.Equal("100", _connHelper.GetSingleResult(sql));
            var response = _connHelper.ParseDbResult(sql);
            Assert.Equal((100, "APP-IME001", "k7Q2-remit-partner-secret"), (response.ResponseCode, response.Id, response.Extra));
        }

        [Fact]
        public void UnknownProcedure_ThrowsSqlException()
        {
            // The server rejects the unknown procedure, and SqlClient raises this as a
            // SqlException whose message names the procedure.
            var ex = Assert.Throws<SqlException>(() => _connHelper.ExecuteDataset("EXEC PROC_NOT_THERE @Flag = 'X'"));
            Assert.Contains("PROC_NOT_THERE", ex.Message);
        }
    }
}
