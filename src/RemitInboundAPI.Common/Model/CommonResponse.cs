/*
 * Holds a stored procedure's generic reply: code, message, an Id and two extra strings.
 * ApiResponse copies only the code and message, and Program reuses the Id from LogInboundData to
 * update that log.
 */
namespace RemitInboundAPI.Common.Model
{
    public class CommonResponse
    {
        public int ResponseCode { get; set; }
        public string ResponseMessage { get; set; }
        public string Id { get; set; }
        public string Extra { get; set; }
        public string Extra2 { get; set; }

        public CommonResponse()
        {
        }

        public CommonResponse(int responseCode, string responseMessage, string id, string extra, string extra2)
        {
            ResponseCode = responseCode;
            ResponseMessage = responseMessage;
            Id = id;
            Extra = extra;
            Extra2 = extra2;
        }
    }
}
