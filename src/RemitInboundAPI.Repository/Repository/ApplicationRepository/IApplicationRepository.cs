/*
 * Asynchronous contract for partner authentication, inbound request logging and partner key
 * lookup; every member returns a Task.
 */
using RemitInboundAPI.Common.Model.ApplicationModel;
using RemitInboundAPI.Common.Model;
using System.Threading.Tasks;

namespace RemitInboundAPI.Repository.Repository.ApplicationRepository
{
    public interface IApplicationRepository
    {
        #region General Process

        /// <summary>
        /// Three members accept the same AuthenticateModel; only Authenticate returns ApiResponse,
        /// the other two return CommonResponse.
        /// </summary>
        Task<ApiResponse> Authenticate(AuthenticateModel model);

        Task<CommonResponse> AuthenticateUser(AuthenticateModel model);

        Task<CommonResponse> LogInboundData(InboundLogModel model);

        Task<CommonResponse> LogUpdateInboundData(ApiResponse response, string rowId);

        Task<PartnerAuthorizationKeys> GetPartnerAuthorizationKeys(string agentId);

        Task<CommonResponse> CheckUserAuthentication(AuthenticateModel model);

        #endregion General Process
    }
}
