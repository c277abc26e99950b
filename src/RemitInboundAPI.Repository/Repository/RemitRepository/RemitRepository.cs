/*
 * Runs the remittance operations (exchange rate calculation, sending a transaction and checking
 * its status) as EXEC statements against stored procedures. User name and agent id are taken from
 * the logged-in caller and the rest from the request model, with each value passed through
 * FilterString. After logging the statement at debug level, each method runs it through
 * IConnectionHelper and turns the first result row into an ApiResponse: code and message always,
 * and a Data object of formatted fields only when the code is 100. The three methods read their
 * results differently: CalculateExRate reads a table by column name after ParseDbResult,
 * SendRemittance reads a single row by column name, and GetRemittanceStatus uses only the
 * positional fields of ParseDbResult. Any exception is caught, returned as code 999 with its
 * message and logged as an error.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RemitInboundAPI.Common.Helper;
using RemitInboundAPI.Common.Model;
using RemitInboundAPI.Common.Model.ApplicationModel;
using RemitInboundAPI.Common.Model.RemitModel;
using RemitInboundAPI.Repository.DBHelper;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace RemitInboundAPI.Repository.Repository.RemitRepository
{
    public class RemitRepository : IRemitRepository
    {
        #region FIELDS
        private readonly ILogger<RemitRepository> _logger;
        /// <summary>
        /// All statements run through this helper, which also supplies the FilterString literal
        /// formatting used by every parameter.
        /// </summary>
        private readonly IConnectionHelper _connHelper;
        #endregion

        #region PROPERTIES

        #endregion

        #region EVENTS

        #endregion

        #region CONSTRUCTORS
        public RemitRepository(ILogger<RemitRepository> logger, IConnectionHelper connHelper)
        {
            _logger = logger;
            _connHelper = connHelper;
        }
        #endregion

        #region METHODS

        /// <summary>
        /// Request to calculate exchange rate
        /// </summary>
        /// <param name="model"></param>
        /// <param name="loginDetails"></param>
        /// <returns></returns>
        public async Task<ApiResponse> CalculateExRate(ExRateModel model, UserLoginModel loginDetails)
        {
            // Starts empty; the branches below fill the code, the message and, on success, Data.
            ApiResponse _response = new ApiResponse();
            try
            {
                // The EXRATE flag of the rate procedure; user name and agent id come from the
                // login details, not from the request model.
                string sql = "EXEC PROC_REMIT_INBOUND_EXRATE @Flag = 'EXRATE'";
                sql += ", @UserName= " + _connHelper.FilterString(loginDetails.UserName);
                // Country and currency codes are sent as given, except that FilterString trims
                // them and strips its filtered sequences.
                sql += ", @SendingCountryCode = " + _connHelper.FilterString(model.SendingCountryCode);
                sql += ", @SendingCurrencyCode = " + _connHelper.FilterString(model.SendingCurrencyCode);
                sql += ", @PayoutCountryCode = " + _connHelper.FilterString(model.PayoutCountryCode);
                sql += ", @PayoutCurrencyCode = " + _connHelper.FilterString(model.PayoutCurrencyCode);
                // Collection and payout amounts are both passed as strings, together with CalcBy
                // below; either amount may be empty and is then sent as NULL.
                sql += ", @CollectionAmount = " + _connHelper.FilterString(model.CollectionAmount);
                sql += ", @PayoutAmount = " + _connHelper.FilterString(model.PayoutAmount);
                // The model's PayoutTypeCode is passed as the procedure's @PaymentTypeCode
                // parameter.
                sql += ", @PaymentTypeCode = " + _connHelper.FilterString(model.PayoutTypeCode);
                sql += ", @AgentId = " + _connHelper.FilterString(loginDetails.AgentId);
                sql += ", @CalcBy = " + _connHelper.FilterString(model.CalcBy);
                _logger.LogDebug("REMITREPOSITORY | CALCULATEEXRATE | SQL | " + sql);
                // A table is fetched instead of calling ParseDbResult(sql) directly, because the
                // success fields are read by column name from the same row.
                System.Data.DataTable dt = _connHelper.ExecuteDataTable(sql);
                // An empty result gets its own message here; ParseDbResult would otherwise report
                // only its generic parse error.
                if (dt == null || dt.Rows.Count <= 0)
                {
                    _response.ResponseCode = 101;
                    _response.ResponseMessage = "Null or Invalid response from DB, please contact HO!";
                    _logger.LogError("REMITREPOSITORY | CALCULATEEXRATE | DBNULLERROR | " + JsonConvert.SerializeObject(_response));
                }
                else
                {
                    // Code and message still come from the first two columns by position while the
                    // fields below are read by name, so the row must carry both.
                    CommonResponse _dbResponse = _connHelper.ParseDbResult(dt);
                    _response.ResponseCode = _dbResponse.ResponseCode;
                    _response.ResponseMessage = _dbResponse.ResponseMessage;
                    // Only code 100 fills Data; other codes return the code and message with Data
                    // left as constructed.
                    if (_response.ResponseCode == 100)
                    {
                        // Amounts go through Utilities.ShowDecimal and the rate through
                        // ShowDecimalRate before they are returned; PayoutCurrencyCode and
                        // CurrDecimal are passed through as text.
                        _response.Data = new
                        {
                            ServiceCharge = Utilities.ShowDecimal(Convert.ToString(dt.Rows[0]["ServiceCharge"])),
                            ExRate = Utilities.ShowDecimalRate(Convert.ToString(dt.Rows[0]["ExRate"])),
                            PayoutCurrencyCode = Convert.ToString(dt.Rows[0]["PayoutCurrencyCode"]),
                            CurrDecimal = Convert.ToString(dt.Rows[0]["CurrDecimal"]),
                            CollectionAmount = Utilities.ShowDecimal(Convert.ToString(dt.Rows[0]["CollectionAmount"])),
                            TransferAmount = Utilities.ShowDecimal(Convert.ToString(dt.Rows[0]["TransferAmount"])),
                            PayoutAmount = Utilities.ShowDecimal(Convert.ToString(dt.Rows[0]["PayoutAmount"]))
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                _response.ResponseCode = 999;
                _response.ResponseMessage = "Exception occured: " + ex.Message;
                _logger.LogError("REMITREPOSITORY | CALCULATEEXRATE | EXCEPTION | " + JsonConvert.SerializeObject(_response));
            }
            return _response;
        }

        /// <summary>
        /// Request to send remittance
        /// </summary>
        /// <param name="model"></param>
        /// <param name="loginDetails"></param>
        /// <returns></returns>
        public async Task<ApiResponse> SendRemittance(SendRemittanceModel model, UserLoginModel loginDetails)
        {
            ApiResponse _response = new ApiResponse();
            try
            {
                // The SEND flag of the transaction procedure receives one parameter per field,
                // drawn from the login details and from the remittance, sender and receiver
                // sections of the model.
                string sql = "EXEC PROC_REMIT_INBOUND_TRANSACTION_SEND @Flag = 'SEND'";
                sql += ", @UserName= " + _connHelper.FilterString(loginDetails.UserName);
                sql += ", @AgentId = " + _connHelper.FilterString(loginDetails.AgentId);
                // The client address comes from the login details; the other two methods in this
                // class send only user name and agent id from the login.
                sql += ", @IpAddress = " + _connHelper.FilterString(loginDetails.IpAddress);
                // The fields from here to CalcBy are read from model.RemittanceDetails, except
                // PartnerTransactionId, which sits on the model itself.
                sql += ", @SendingCountryCode = " + _connHelper.FilterString(model.RemittanceDetails.SendingCountryCode);
                sql += ", @PayoutCountryCode = " + _connHelper.FilterString(model.RemittanceDetails.PayoutCountryCode);
                sql += ", @PayoutTypeCode = " + _connHelper.FilterString(model.RemittanceDetails.PayoutTypeCode);
                sql += ", @PayoutBankCode = " + _connHelper.FilterString(model.RemittanceDetails.PayoutBankCode);
                sql += ", @PayoutBankBranchCode = " + _connHelper.FilterString(model.RemittanceDetails.PayoutBankBranchCode);
                sql += ", @PayoutCurrencyCode = " + _connHelper.FilterString(model.RemittanceDetails.PayoutCurrencyCode);
                sql += ", @SendingCurrencyCode = " + _connHelper.FilterString(model.RemittanceDetails.SendingCurrencyCode);
                // Amounts, charge and rate are sent as the strings the caller supplied; this
                // method does not convert or check them.
                sql += ", @CollectionAmount = " + _connHelper.FilterString(model.RemittanceDetails.CollectionAmount);
                sql += ", @TransferAmount = " + _connHelper.FilterString(model.RemittanceDetails.TransferAmount);
                sql += ", @PayoutAmount = " + _connHelper.FilterString(model.RemittanceDetails.PayoutAmount);
                sql += ", @ServiceCharge = " + _connHelper.FilterString(model.RemittanceDetails.ServiceCharge);
                sql += ", @ExchangeRate = " + _connHelper.FilterString(model.RemittanceDetails.ExchangeRate);
                sql += ", @RemittancePurpose = " + _connHelper.FilterString(model.RemittanceDetails.RemittancePurpose);
                sql += ", @SourceOfFund = " + _connHelper.FilterString(model.RemittanceDetails.SourceOfFund);
                sql += ", @Relationship = " + _connHelper.FilterString(model.RemittanceDetails.Relationship);
                sql += ", @Occupation = " + _connHelper.FilterString(model.RemittanceDetails.Occupation);
                sql += ", @PartnerTransactionId = " + _connHelper.FilterString(model.PartnerTransactionId);
                sql += ", @CalcBy = " + _connHelper.FilterString(model.RemittanceDetails.CalcBy);
                // Sender fields come from model.RemitSenderDetails; the ID issued and valid dates
                // and the date of birth are also passed as strings, changed only by filtering.
                sql += ", @SenderFirstName = " + _connHelper.FilterString(model.RemitSenderDetails.SenderFirstName);
                sql += ", @SenderMiddleName = " + _connHelper.FilterString(model.RemitSenderDetails.SenderMiddleName);
                sql += ", @SenderLastName = " + _connHelper.FilterString(model.RemitSenderDetails.SenderLastName);
                sql += ", @SenderIdType = " + _connHelper.FilterString(model.RemitSenderDetails.SenderIdType);
                sql += ", @SenderIdNo = " + _connHelper.FilterString(model.RemitSenderDetails.SenderIdNo);
                sql += ", @SenderIdIssuedDate = " + _connHelper.FilterString(model.RemitSenderDetails.SenderIdIssuedDate);
                sql += ", @SenderIdValidDate = " + _connHelper.FilterString(model.RemitSenderDetails.SenderIdValidDate);
                sql += ", @SenderDOB = " + _connHelper.FilterString(model.RemitSenderDetails.SenderDOB);
                sql += ", @SenderMobile = " + _connHelper.FilterString(model.RemitSenderDetails.SenderMobile);
                sql += ", @SenderNativeCountryCode = " + _connHelper.FilterString(model.RemitSenderDetails.SenderNativeCountryCode);
                sql += ", @SenderCity = " + _connHelper.FilterString(model.RemitSenderDetails.SenderCity);
                sql += ", @SenderAddress = " + _connHelper.FilterString(model.RemitSenderDetails.SenderAddress);
                sql += ", @SenderEmail = " + _connHelper.FilterString(model.RemitSenderDetails.SenderEmail);
                sql += ", @SenderGender = " + _connHelper.FilterString(model.RemitSenderDetails.SenderGender);
                // Receiver fields come from model.RemitReceiverDetails; unlike the sender section,
                // this one sends an account number and no date of birth, native country or gender.
                sql += ", @ReceiverFirstName = " + _connHelper.FilterString(model.RemitReceiverDetails.ReceiverFirstName);
                sql += ", @ReceiverMiddleName = " + _connHelper.FilterString(model.RemitReceiverDetails.ReceiverMiddleName);
                sql += ", @ReceiverLastName = " + _connHelper.FilterString(model.RemitReceiverDetails.ReceiverLastName);
                sql += ", @ReceiverIdType = " + _connHelper.FilterString(model.RemitReceiverDetails.ReceiverIdType);
                sql += ", @ReceiverIdNo = " + _connHelper.FilterString(model.RemitReceiverDetails.ReceiverIdNo);
                sql += ", @ReceiverIdIssuedDate = " + _connHelper.FilterString(model.RemitReceiverDetails.ReceiverIdIssuedDate);
                sql += ", @ReceiverIdValidDate = " + _connHelper.FilterString(model.RemitReceiverDetails.ReceiverIdValidDate);
                sql += ", @ReceiverMobile = " + _connHelper.FilterString(model.RemitReceiverDetails.ReceiverMobile);
                sql += ", @ReceiverCity = " + _connHelper.FilterString(model.RemitReceiverDetails.ReceiverCity);
                sql += ", @ReceiverAddress = " + _connHelper.FilterString(model.RemitReceiverDetails.ReceiverAddress);
                sql += ", @ReceiverEmail = " + _connHelper.FilterString(model.RemitReceiverDetails.ReceiverEmail);
                sql += ", @ReceiverAccountNo = " + _connHelper.FilterString(model.RemitReceiverDetails.ReceiverAccountNo);
                // CheckOfacFlag is taken from the CheckOfacFlag application setting, not from the
                // request, and is sent as a quoted string.
                sql += ", @CheckOfacFlag = " + _connHelper.FilterString(Utilities.ReadAppSettings("CheckOfacFlag"));
                _logger.LogDebug("REMITREPOSITORY | SENDREMITTANCE | SQL | " + sql);
                // A single row is read so that ErrorCode, ErrorMessage and the transaction fields
                // can be taken by column name rather than by ParseDbResult positions.
                System.Data.DataRow _transactionResponse = _connHelper.ExecuteDataRow(sql);
                // The procedure's ErrorCode column must convert to a 16-bit integer; 100 marks
                // success here, as in the other methods.
                _response.ResponseCode = Convert.ToInt16(_transactionResponse["ErrorCode"]);
                _response.ResponseMessage = Convert.ToString(_transactionResponse["ErrorMessage"]);
                if (_response.ResponseCode == 100)
                {
                    // Control number, partner id and status are returned as text; amounts pass
                    // through ShowDecimal and the rate through ShowDecimalRate.
                    _response.Data = new
                    {
                        IMEControlNo = Convert.ToString(_transactionResponse["IMEControlNo"]),
                        PartnerTransactionId = Convert.ToString(_transactionResponse["PartnerTransactionId"]),
                        TranStatus = Convert.ToString(_transactionResponse["TranStatus"]),
                        CollectionAmount = Utilities.ShowDecimal(Convert.ToString(_transactionResponse["CollectionAmount"])),
                        TransferAmount = Utilities.ShowDecimal(Convert.ToString(_transactionResponse["TransferAmount"])),
                        PayoutAmount = Utilities.ShowDecimal(Convert.ToString(_transactionResponse["PayoutAmount"])),
                        ExRate = Utilities.ShowDecimalRate(Convert.ToString(_transactionResponse["ExRate"]))
                    };
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or running the statement, or while reading a named
                // column, ends here as code 999.
                _response.ResponseCode = 999;
                _response.ResponseMessage = "Exception occured: " + ex.Message;
                _logger.LogError("REMITREPOSITORY | SENDREMITTANCE | EXCEPTION | " + JsonConvert.SerializeObject(_response));
            }
            return _response;
        }

        /// <summary>
        /// Request to check remittance status
        /// </summary>
        /// <param name="model"></param>
        /// <param name="loginDetails"></param>
        /// <returns></returns>
        public async Task<ApiResponse> GetRemittanceStatus(RemittanceStatusModel model, UserLoginModel loginDetails)
        {
            ApiResponse _response = new ApiResponse();
            try
            {
                // The STATUS flag looks up a transaction by partner transaction id and control
                // number, along with the caller's user name and agent id; either id may be empty
                // and is then sent as NULL.
                string sql = "EXEC PROC_REMIT_INBOUND_TRANSACTION_STATUS @Flag = 'STATUS'";
                sql += ", @UserName= " + _connHelper.FilterString(loginDetails.UserName);
                sql += ", @AgentId = " + _connHelper.FilterString(loginDetails.AgentId);
                sql += ", @PartnerTransactionId = " + _connHelper.FilterString(model.PartnerTransactionId);
                sql += ", @IMEControlNo = " + _connHelper.FilterString(model.IMEControlNo);
                _logger.LogDebug("REMITREPOSITORY | GETREMITTANCESTATUS | SQL | " + sql);
                // Unlike the other two methods, this result is read only by position, through
                // ParseDbResult.
                CommonResponse _transactionResponse = _connHelper.ParseDbResult(sql);
                _response.ResponseCode = _transactionResponse.ResponseCode;
                _response.ResponseMessage = _transactionResponse.ResponseMessage;
                if (_response.ResponseCode == 100)
                {
                    // Columns 2, 3 and 4 of the first row become TranStatus, TranStatusDescription
                    // and IMECommissionCcy; e.g. a row (100, m, s, d, c) gives s, d and c. Columns
                    // the procedure does not return leave these fields as the CommonResponse
                    // constructor set them.
                    _response.Data = new
                    {
                        TranStatus = _transactionResponse.Id,
                        TranStatusDescription = _transactionResponse.Extra,
                        IMECommissionCcy = _transactionResponse.Extra2
                    };
                }
            }
            catch (Exception ex)
            {
                // Exceptions end here as code 999, including a status code that fails to convert
                // inside ParseDbResult.
                _response.ResponseCode = 999;
                _response.ResponseMessage = "Exception occured: " + ex.Message;
                _logger.LogError("REMITREPOSITORY | GETREMITTANCESTATUS | EXCEPTION | " + JsonConvert.SerializeObject(_response));
            }
            return _response;
        }
        #endregion
    }
}
