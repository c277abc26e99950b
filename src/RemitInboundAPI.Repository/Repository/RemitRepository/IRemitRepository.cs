/*
 * Asynchronous contract for exchange-rate calculation, remittance status lookup and sending
 * remittances; each member takes its request model plus the caller's login details and returns an
 * ApiResponse.
 */
using RemitInboundAPI.Common.Model;
using RemitInboundAPI.Common.Model.ApplicationModel;
using RemitInboundAPI.Common.Model.RemitModel;
using System.Threading.Tasks;

namespace RemitInboundAPI.Repository.Repository.RemitRepository
{
    public interface IRemitRepository
    {
        Task<ApiResponse> CalculateExRate(ExRateModel model, UserLoginModel loginDetails);

        Task<ApiResponse> GetRemittanceStatus(RemittanceStatusModel model, UserLoginModel loginDetails);

        Task<ApiResponse> SendRemittance(SendRemittanceModel model, UserLoginModel loginDetails);
    }
}
