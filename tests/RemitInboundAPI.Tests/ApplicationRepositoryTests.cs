/*
 * Runs ApplicationRepository against the database server that the "StandIn" collection fixture
 * starts, and checks the codes its methods return: 100 for success, 101 for a refused login or a
 * missing row, and 999 when an exception occurs. Every login is for user partner1 of agent IME001,
 * and only the password changes between cases. The session test depends on order: Authenticate
 * must run first to open a session, and CheckUserAuthentication then looks it up using the same
 * model.
 */
using Microsoft.Extensions.Logging.Abstractions;
using RemitInboundAPI.Common.Model;
using RemitInboundAPI.Common.Model.ApplicationModel;
using RemitInboundAPI.Repository.DBHelper;
using RemitInboundAPI.Repository.Repository.ApplicationRepository;
using System;
using System.Threading.Tasks;
using Xunit;

namespace RemitInboundAPI.Tests
{
    /// <summary>
    /// Joining this collection gives the class the shared fixture that starts the server, so the
    /// repository's connection has something to connect to.
    /// </summary>
    [Collection("StandIn")]
    public class ApplicationRepositoryTests
    {
        private readonly ApplicationRepository _repository =
            new ApplicationRepository(NullLogger<ApplicationRepository>.Instance, new ConnectionHelper());

        /// <summary>
        /// Each call gets a new GUID as its session identifier, so sessions opened by different
        /// calls or tests never overlap.
        /// </summary>
        private static AuthenticateModel Login(string password) => new AuthenticateModel
        {
            UserName = "partner1", Password = password, AgentId = "IME001",
            SessionIdentifier = Guid.NewGuid().ToString(), IpAddress = "127.0.0.1"
        };

        [Fact]
        public async Task AuthenticateUser_ChecksThePassword()
        {
            var response = await _repository.AuthenticateUser(Login("Partner@123"));
            // A successful login returns the user name in Id; comparing tuples checks the code and
            // Id together.
            Assert.Equal((100, "partner1"), (response.ResponseCode, response.Id));
            Assert.Equal(101, (await _repository.AuthenticateUser(Login("wrong"))).ResponseCode);
        }

        [Fact]
        public async Task Authenticate_OpensTheSessionThatCheckUserAuthenticationFinds()
        {
            AuthenticateModel login = Login("Partner@123");
            Assert.Equal(100, (await _repository.Authenticate(login)).ResponseCode);
            // The session is found only because Authenticate opened it with this same model, and
            // so with the same session identifier.
            Assert.Equal(100, (await _repository.CheckUserAuthentication(login)).ResponseCode);

            AuthenticateModel refused = Login("wrong");
            Assert.Equal(101, (await _repository.Authenticate(refused)).ResponseCode);
            Assert.Equal(101, (await _repository.CheckUserAuthentication(refused)).ResponseCode);
        }

        [Fact]
        public async Task GetPartnerAuthorizationKeys_OnlyForAKnownAgent()
        {
            var keys = await _repository.GetPartnerAuthorizationKeys("IME001");
            Assert.Equal((100, "IME001", "APP-IME001", "k7Q2-remit-partner-secret"), (keys.ResponseCode, keys.AgentId, keys.APPId, keys.APISecretKey));
            keys = await _repository.GetPartnerAuthorizationKeys("NOBODY");
            Assert.Equal((101, null, null), (keys.ResponseCode, keys.AgentId, keys.APPId));
        }

        [Fact]
        public async Task LogUpdateInboundData_UpdatesTheRowThatLogInboundDataAdded()
        {
            var logged = await _repository.LogInboundData(new InboundLogModel
            {
                SessionIdentifier = "s1", ProcessIdentifier = "p1", RequestedBy = "partner1", MethodName = "SendRemittance",
                PartnerSessionId = "ps1", RequestJson = "{\"PartnerTransactionId\":\"T1\"}", IpAddress = "127.0.0.1"
            });
            Assert.Equal(100, logged.ResponseCode);
            var answer = new ApiResponse { ResponseCode = 100, ResponseMessage = "Success" };
            // logged.Id is the key of the row that LogInboundData added, while "999999" matches no
            // row and gets 101.
            Assert.Equal(100, (await _repository.LogUpdateInboundData(answer, logged.Id)).ResponseCode);
            Assert.Equal(101, (await _repository.LogUpdateInboundData(answer, "999999")).ResponseCode);
        }

        [Fact]
        public async Task AnExceptionComesBackAs999WithItsMessage()
        {
            // The null model causes a NullReferenceException inside the repository, which returns
            // it as code 999 with its message after "Exception occured: " instead of throwing.
            var response = await _repository.AuthenticateUser(null);
            Assert.Equal(999, response.ResponseCode);
            Assert.StartsWith("Exception occured: Object reference not set", response.ResponseMessage);
        }
    }
}
