/*
 * Holds the shapes for partner login and request logging. AuthenticateModel is the only one
 * carrying a password; Program builds UserLoginModel from it with just UserName, AgentId and
 * IpAddress. PartnerAuthorizationKeys carries a response code and message beside the agent's keys,
 * the same pair that CommonResponse holds.
 */
namespace RemitInboundAPI.Common.Model.ApplicationModel
{
    public class AuthenticateModel
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string AgentId { get; set; }
        public string SessionIdentifier { get; set; }
        public string IpAddress { get; set; }
    }

    public class InboundLogModel
    {
        public string SessionIdentifier { get; set; }
        public string ProcessIdentifier { get; set; }
        public string RequestedBy { get; set; }
        public string MethodName { get; set; }
        public string PartnerSessionId { get; set; }
        public string RequestJson { get; set; }
        public string IpAddress { get; set; }
    }

    public class PartnerAuthorizationKeys
    {
        public int ResponseCode { get; set; }
        public string ResponseMessage { get; set; }
        public string AgentId { get; set; }
        public string APPId { get; set; }
        public string APISecretKey { get; set; }
    }

    public class UserLoginModel
    {
        public string UserName { get; set; }
        public string AgentId { get; set; }
        public string IpAddress { get; set; }
    }
}
