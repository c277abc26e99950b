/*
 * Reads one partner request from the JSON file named on the command line and sends its three parts
 * through the application and remit repositories, printing each response as indented JSON. Both
 * repositories share one ConnectionHelper and console loggers from one factory. The calls run in a
 * fixed order because later ones reuse earlier results: the Id from LogInboundData is passed to
 * LogUpdateInboundData together with the SendRemittance response, and the remittance's
 * PartnerTransactionId keys the status query. No response code is checked, so every call runs
 * whatever the earlier ones returned.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RemitInboundAPI.Common.Model;
using RemitInboundAPI.Common.Model.ApplicationModel;
using RemitInboundAPI.Common.Model.RemitModel;
using RemitInboundAPI.Repository.DBHelper;
using RemitInboundAPI.Repository.Repository.ApplicationRepository;
using RemitInboundAPI.Repository.Repository.RemitRepository;
using System;
using System.IO;
using System.Threading.Tasks;

namespace RemitInboundAPI.Example
{
    /// <summary>
    /// One partner request: the login, the rate request and the remittance
    /// </summary>
    public class PartnerRequest
    {
        /// <summary>
        /// Each property is filled from the JSON key of the same name; a missing key leaves it
        /// null.
        /// </summary>
        public AuthenticateModel Login { get; set; }
        public ExRateModel ExRate { get; set; }
        public SendRemittanceModel Remittance { get; set; }
    }

    public class Program
    {
        /// <summary>
        /// Run the partner request in the JSON file named by the first argument through the repositories
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static async Task Main(string[] args)
        {
            // With no command-line argument, args[0] throws IndexOutOfRangeException before
            // anything else runs.
            string requestJson = File.ReadAllText(args[0]);
            // Newtonsoft matches JSON keys to property names case-insensitively by default, so
            // "login" also fills Login.
            PartnerRequest request = JsonConvert.DeserializeObject<PartnerRequest>(requestJson);
            using ILoggerFactory loggerFactory = LoggerFactory.Create(builder => builder.AddConsole());
            IConnectionHelper connHelper = new ConnectionHelper();
            IApplicationRepository application = new ApplicationRepository(loggerFactory.CreateLogger<ApplicationRepository>(), connHelper);
            IRemitRepository remit = new RemitRepository(loggerFactory.CreateLogger<RemitRepository>(), connHelper);
            AuthenticateModel login = request.Login;
            // The remit calls get this copy of the login without Password or SessionIdentifier; a
            // null Login throws here.
            UserLoginModel user = new UserLoginModel { UserName = login.UserName, AgentId = login.AgentId, IpAddress = login.IpAddress };

            Print("Authenticate", await application.Authenticate(login));
            Print("CheckUserAuthentication", await application.CheckUserAuthentication(login));
            Print("GetPartnerAuthorizationKeys", await application.GetPartnerAuthorizationKeys(login.AgentId));
            // ProcessIdentifier is a fresh GUID on every run, and RequestJson is the whole file
            // text as read.
            CommonResponse log = await application.LogInboundData(new InboundLogModel
            {
                SessionIdentifier = login.SessionIdentifier, ProcessIdentifier = Guid.NewGuid().ToString(), RequestedBy = login.UserName,
                MethodName = "SendRemittance", PartnerSessionId = login.SessionIdentifier, RequestJson = requestJson, IpAddress = login.IpAddress
            });
            Print("LogInboundData", log);
            Print("CalculateExRate", await remit.CalculateExRate(request.ExRate, user));
            ApiResponse sent = await remit.SendRemittance(request.Remittance, user);
            Print("SendRemittance", sent);
            // Only PartnerTransactionId is set, so IMEControlNo stays null and the lookup depends
            // on the partner's own id.
            RemittanceStatusModel status = new RemittanceStatusModel { PartnerTransactionId = request.Remittance.PartnerTransactionId };
            Print("GetRemittanceStatus", await remit.GetRemittanceStatus(status, user));
            // log.Id ties this update to the row written by LogInboundData.
            Print("LogUpdateInboundData", await application.LogUpdateInboundData(sent, log.Id));
        }

        private static void Print(string call, object response)
        {
            Console.WriteLine(call + ": " + JsonConvert.SerializeObject(response, Formatting.Indented));
        }
    }
}
