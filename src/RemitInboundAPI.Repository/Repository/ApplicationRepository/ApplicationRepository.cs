/*
 * Sends application login, session checks, request logging and partner key lookups to stored
 * procedures as EXEC text built from caller values, each passed through FilterString so that it
 * becomes a quoted literal or SQL NULL. Every method follows the same path: it builds the
 * statement, logs it at debug level, runs it through the shared IConnectionHelper and reads the
 * first result row with ParseDbResult. Exceptions do not propagate; any exception becomes response
 * code 999 with the exception message and is logged as an error together with the response. Both
 * logging methods write through PROC_REMIT_INBOUND_LOGS, one with the I-LOG flag for incoming
 * requests and one with U-LOG to record a response against a row id.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RemitInboundAPI.Common.Helper;
using RemitInboundAPI.Common.Model;
using RemitInboundAPI.Common.Model.ApplicationModel;
using RemitInboundAPI.Repository.DBHelper;
using System;
using System.Threading.Tasks;

namespace RemitInboundAPI.Repository.Repository.ApplicationRepository
{
    public class ApplicationRepository : IApplicationRepository
    {
        #region FIELDS
        private readonly ILogger<ApplicationRepository> _logger;
        /// <summary>
        /// All SQL runs through this helper, so connection handling and literal formatting are
        /// decided there and not in this class.
        /// </summary>
        private readonly IConnectionHelper _connHelper;
        #endregion

        #region PROPERTIES

        #endregion

        #region EVENTS

        #endregion

        #region CONSTRUCTORS
        public ApplicationRepository(ILogger<ApplicationRepository> logger, IConnectionHelper connHelper)
        {
            _logger = logger;
            _connHelper = connHelper;
        }
        #endregion

        #region METHODS

        /// <summary>
        /// Login for user
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<CommonResponse> AuthenticateUser(AuthenticateModel model)
        {
            // If ParseDbResult throws, this initial instance is still the one that the catch block
            // fills with code 999.
            CommonResponse _response = new CommonResponse();
            try
            {
                // Each parameter is appended as a name followed by a literal, so values arrive
                // already quoted, or as NULL, from FilterString.
                string sql = @"EXEC SW_PROC_APPLICATION @Flag='AUTH'";
                sql += ",@USER_NAME= " + _connHelper.FilterString(model.UserName);
                sql += ",@PASSWORD = " + _connHelper.FilterString(model.Password);
                // The password fragment is rebuilt with the same FilterString call and replaced by
                // a masked literal; masking only works while this text matches the appended
                // fragment exactly, including the spacing around the equals sign and the parameter
                // casing.
                _logger.LogDebug("APPLICATIONREPOSITORY | AUTHENTICATEUSER | SQL | " + sql.Replace(",@PASSWORD = " + _connHelper.FilterString(model.Password), ",@PASSWORD = '****'"));
                // The code, the message and the optional Id and extras come from the columns of
                // the first row, by position.
                _response = _connHelper.ParseDbResult(sql);
            }
            catch (Exception ex)
            {
                _response.ResponseCode = 999;
                _response.ResponseMessage = "Exception occured: " + ex.Message;
                _logger.LogError("APPLICATIONREPOSITORY | AUTHENTICATEUSER | EXCEPTION | " + JsonConvert.SerializeObject(_response));
            }
            return _response;
        }

        /// <summary>
        /// Request to Authenticate user
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<ApiResponse> Authenticate(AuthenticateModel model)
        {
            ApiResponse _response = new ApiResponse();
            try
            {
                // Uses PROC_REMIT_INBOUND_LOGIN rather than the procedure used by
                // AuthenticateUser, and also sends the agent, the session and the client address.
                string sql = "EXEC PROC_REMIT_INBOUND_LOGIN @Flag = 'LOGIN'";
                sql += ", @UserName= " + _connHelper.FilterString(model.UserName);
                sql += ", @Password = " + _connHelper.FilterString(model.Password);
                sql += ", @AgentId = " + _connHelper.FilterString(model.AgentId);
                sql += ", @SessionIdentifier = " + _connHelper.FilterString(model.SessionIdentifier);
                sql += ", @IpAddress = " + _connHelper.FilterString(model.IpAddress);
                // The token lifetime in minutes is read from the JWT:ExpiryTimeInMinutes setting
                // and sent as a quoted string.
                sql += ", @ExpiresIn = " + _connHelper.FilterString(Utilities.ReadAppSettings("JWT:ExpiryTimeInMinutes"));
                // Masked the same way as in AuthenticateUser, but with this statement's own
                // spacing and parameter casing.
                _logger.LogDebug("APPLICATIONREPOSITORY | AUTHENTICATE | SQL | " + sql.Replace(", @Password = " + _connHelper.FilterString(model.Password), ", @Password = '****'"));
                // ApiResponse is built from the parsed CommonResponse, so a result with no rows
                // still yields code 101 rather than an exception.
                _response = new ApiResponse(_connHelper.ParseDbResult(sql));
            }
            catch (Exception ex)
            {
                // Only exceptions reach this block; failures reported by the database come back
                // through ParseDbResult with their own codes.
                _response.ResponseCode = 999;
                _response.ResponseMessage = "Exception occured: " + ex.Message;
                _logger.LogError("APPLICATIONREPOSITORY | AUTHENTICATE | EXCEPTION | " + JsonConvert.SerializeObject(_response));
            }
            return _response;
        }

        /// <summary>
        /// Log for created process
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<CommonResponse> LogInboundData(InboundLogModel model)
        {
            CommonResponse _response = new CommonResponse();
            try
            {
                // The I-LOG flag records an incoming request: session, process, requester, method
                // name, partner session, raw request JSON and address.
                string sql = "EXEC PROC_REMIT_INBOUND_LOGS @Flag = 'I-LOG'";
                sql += ", @SessionIdentifier = " + _connHelper.FilterString(model.SessionIdentifier);
                sql += ", @ProcessIdentifier = " + _connHelper.FilterString(model.ProcessIdentifier);
                sql += ", @RequestedBy = " + _connHelper.FilterString(model.RequestedBy);
                sql += ", @MethodName= " + _connHelper.FilterString(model.MethodName);
                sql += ", @PartnerSessionId = " + _connHelper.FilterString(model.PartnerSessionId);
                // The request JSON goes through FilterString like any other value, so semicolons,
                // single quotes, double dashes and the other removed sequences are stripped from
                // it before it is stored.
                sql += ", @RequestJson = " + _connHelper.FilterString(model.RequestJson);
                sql += ", @IpAddress = " + _connHelper.FilterString(model.IpAddress);
                _logger.LogDebug("APPLICATIONREPOSITORY | AUTHENTICATE | SQL | " + sql);
                _response = _connHelper.ParseDbResult(sql);
            }
            catch (Exception ex)
            {
                _response.ResponseCode = 999;
                _response.ResponseMessage = "Exception occured: " + ex.Message;
                _logger.LogError("APPLICATIONREPOSITORY | AUTHENTICATE | EXCEPTION | " + JsonConvert.SerializeObject(_response));
            }
            return _response;
        }

        /// <summary>
        /// Update response on process
        /// </summary>
        /// <param name="response"></param>
        /// <param name="rowId"></param>
        /// <returns></returns>
        public async Task<CommonResponse> LogUpdateInboundData(ApiResponse response, string rowId)
        {
            CommonResponse _response = new CommonResponse();
            try
            {
                string sql = "EXEC PROC_REMIT_INBOUND_LOGS @Flag = 'U-LOG'";
                // The numeric code is converted to text first because FilterString takes only
                // strings; e.g. 100 is sent as '100'.
                sql += ", @ResponseCode= " + _connHelper.FilterString(Convert.ToString(response.ResponseCode));
                sql += ", @ResponseMessage = " + _connHelper.FilterString(response.ResponseMessage);
                sql += ", @RowId = " + _connHelper.FilterString(rowId);
                // The whole response is serialized and then filtered as one string, so any removed
                // sequences inside messages or data are also missing from the stored JSON.
                sql += ", @ResponseJson = " + _connHelper.FilterString(JsonConvert.SerializeObject(response));
                _logger.LogDebug("APPLICATIONREPOSITORY | LOGUPDATEINBOUNDDATA | SQL | " + sql);
                _response = _connHelper.ParseDbResult(sql);
            }
            catch (Exception ex)
            {
                _response.ResponseCode = 999;
                _response.ResponseMessage = "Exception occured: " + ex.Message;
                _logger.LogError("APPLICATIONREPOSITORY | LOGUPDATEINBOUNDDATA | EXCEPTION | " + JsonConvert.SerializeObject(_response));
            }
            return _response;
        }

        /// <summary>
        /// Get partner authorization keys
        /// </summary>
        /// <param name="agentId"></param>
        /// <returns></returns>
        public async Task<PartnerAuthorizationKeys> GetPartnerAuthorizationKeys(string agentId)
        {
            PartnerAuthorizationKeys _response = new PartnerAuthorizationKeys();
            try
            {
                // The APPID flag of the login procedure is expected to return the partner's keys
                // in the third and fourth columns of the result row.
                string sql = "EXEC PROC_REMIT_INBOUND_LOGIN @Flag = 'APPID'";
                sql += ", @AgentId = " + _connHelper.FilterString(agentId);
                _logger.LogDebug("APPLICATIONREPOSITORY | GETPARTNERAUTHORIZATIONKEYS | SQL | " + sql);
                CommonResponse dbRes = _connHelper.ParseDbResult(sql);
                // Code and message are copied even on failure, so the caller can see why no keys
                // were returned.
                _response.ResponseCode = dbRes.ResponseCode;
                _response.ResponseMessage = dbRes.ResponseMessage;
                // 100 is the only code treated as success; for any other code, AgentId, APPId and
                // APISecretKey keep their default values.
                if (dbRes.ResponseCode == 100)
                {
                    _response.AgentId = agentId;
                    // Id comes from column 2 and Extra from column 3 of the first row, as
                    // ParseDbResult maps them.
                    _response.APPId = dbRes.Id;
                    _response.APISecretKey = dbRes.Extra;
                }
            }
            catch (Exception ex)
            {
                _response.ResponseCode = 999;
                _response.ResponseMessage = "Exception occured: " + ex.Message;
                _logger.LogError("APPLICATIONREPOSITORY | GETPARTNERAUTHORIZATIONKEYS | EXCEPTION | " + JsonConvert.SerializeObject(_response));
            }
            return _response;
        }

        /// <summary>
        /// Check user is authenticated
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<CommonResponse> CheckUserAuthentication(AuthenticateModel model)
        {
            CommonResponse _response = new CommonResponse();
            try
            {
                // CHECK-AUTH is sent with user, agent and session identifier only; no password is
                // part of this statement.
                string sql = "EXEC PROC_REMIT_INBOUND_LOGIN @Flag = 'CHECK-AUTH'";
                sql += ", @UserName = " + _connHelper.FilterString(model.UserName);
                sql += ", @AgentId = " + _connHelper.FilterString(model.AgentId);
                sql += ", @SessionIdentifier = " + _connHelper.FilterString(model.SessionIdentifier);
                _logger.LogDebug("APPLICATIONREPOSITORY | CHECKUSERAUTHENTICATION | SQL | " + sql);
                _response = _connHelper.ParseDbResult(sql);
            }
            catch (Exception ex)
            {
                _response.ResponseCode = 999;
                _response.ResponseMessage = "Exception occured: " + ex.Message;
                _logger.LogError("APPLICATIONREPOSITORY | CHECKUSERAUTHENTICATION | EXCEPTION | " + JsonConvert.SerializeObject(_response));
            }
            return _response;
        }
        #endregion
    }
}
