namespace RemitInboundAPI.Common.Model
{
    public class ApiResponse
    {
        public int ResponseCode { get; set; }
        public string ResponseMessage { get; set; }
        public object Data { get; set; }

        public ApiResponse()
        {
        }

        /// <summary>
        /// Response carrying the code and message of a database response
        /// </summary>
        /// <param name="response"></param>
        public ApiResponse(CommonResponse response)
        {
            ResponseCode = response.ResponseCode;
            ResponseMessage = response.ResponseMessage;
        }
    }
}
