using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using RemitInboundAPI.Common.Model.ApplicationModel;
using RemitInboundAPI.Common.Model.RemitModel;
using RemitInboundAPI.Repository.DBHelper;
using RemitInboundAPI.Repository.Repository.RemitRepository;
using System;
using System.Threading.Tasks;
using Xunit;

namespace RemitInboundAPI.Tests
{
    [Collection("StandIn")]
    public class RemitRepositoryTests
    {
        private readonly RemitRepository _repository = new RemitRepository(NullLogger<RemitRepository>.Instance, new ConnectionHelper());
        private readonly UserLoginModel _user = new UserLoginModel { UserName = "partner1", AgentId = "IME001", IpAddress = "127.0.0.1" };

        /// <summary>
        /// CalcBy "C" works from the collection amount and "P" from the payout amount. The payout
        /// type defaults to "C".
        /// </summary>
        private static ExRateModel Rate(string calcBy, string collection, string payout, string payoutType = "C") => new ExRateModel
        {
            SendingCountryCode = "US", SendingCurrencyCode = "USD", PayoutCountryCode = "NP", PayoutCurrencyCode = "NPR",
            CollectionAmount = collection, PayoutAmount = payout, PayoutTypeCode = payoutType, CalcBy = calcBy
        };

        private static SendRemittanceModel Remittance(string partnerTransactionId) => new SendRemittanceModel
        {
            PartnerTransactionId = partnerTransactionId,
            RemittanceDetails = new RemittanceDetails
            {
                SendingCountryCode = "US", SendingCurrencyCode = "USD", PayoutCountryCode = "NP", PayoutCurrencyCode = "NPR",
                PayoutTypeCode = "C", CollectionAmount = "105", CalcBy = "C"
            },
            RemitSenderDetails = new RemitSenderDetails { SenderFirstName = "John", SenderLastName = "Smith" },
            RemitReceiverDetails = new RemitReceiverDetails { ReceiverFirstName = "Ram", ReceiverLastName = "Thapa" }
        };

        [Fact]
        public async Task CalculateExRate_FromCollectionOrFromPayoutAmount()
        {
            var byCollection = await _repository.CalculateExRate(Rate("C", "105", null), _user);
            Assert.Equal(100, byCollection.ResponseCode);
            // 105 collected less the 5.00 charge leaves 100.00 to transfer, and 100 × 133.25 gives
            // 13325.00. The JSON is compared as a string, so property order matters.
            Assert.Equal("{\"ServiceCharge\":\"5.00\",\"ExRate\":\"133.250000\",\"PayoutCurrencyCode\":\"NPR\",\"CurrDecimal\":\"2\","
                + "\"CollectionAmount\":\"105.00\",\"TransferAmount\":\"100.00\",\"PayoutAmount\":\"13325.00\"}",
                JObject.FromObject(byCollection.Data).ToString(Newtonsoft.Json.Formatting.None));

            // Working backwards, 13325 / 133.25 gives 100.00, and adding the 5.00 charge gives
            // 105.00.
            JObject byPayout = JObject.FromObject((await _repository.CalculateExRate(Rate("P", null, "13325"), _user)).Data);
            Assert.Equal(("105.00", "100.00"), ((string)byPayout["CollectionAmount"], (string)byPayout["TransferAmount"]));
        }

        [Fact]
        public async Task CalculateExRate_RefusesAnUnknownCorridorOrAmount()
        {
            // An unknown payout type and a non-numeric amount are both refused with 102 and no
            // Data.
            foreach (ExRateModel model in new[] { Rate("C", "105", null, "X"), Rate("C", "abc", null) })
            {
                var response = await _repository.CalculateExRate(model, _user);
                Assert.Equal(102, response.ResponseCode);
                Assert.Null(response.Data);
            }
        }

        [Fact]
        public async Task SendRemittance_IsFoundByGetRemittanceStatusAndNotSentTwice()
        {
            // A new id on every run means the first send is never refused as a duplicate of an
            // earlier one.
            string partnerTransactionId = Guid.NewGuid().ToString("N");
            var sent = await _repository.SendRemittance(Remittance(partnerTransactionId), _user);
            Assert.Equal(100, sent.ResponseCode);
            JObject data = JObject.FromObject(sent.Data);
            // Collecting 105 with CalcBy "C" gives the same 13325.00 as the rate test.
            Assert.Equal(("Unpaid", "13325.00"), ((string)data["TranStatus"], (string)data["PayoutAmount"]));

            var status = await _repository.GetRemittanceStatus(new RemittanceStatusModel { IMEControlNo = (string)data["IMEControlNo"] }, _user);
            Assert.Equal(100, status.ResponseCode);
            Assert.Equal("{\"TranStatus\":\"Unpaid\",\"TranStatusDescription\":\"Transaction is ready for payout\",\"IMECommissionCcy\":\"USD\"}",
                JObject.FromObject(status.Data).ToString(Newtonsoft.Json.Formatting.None));
            // The same transaction is also found by the partner's own id.
            status = await _repository.GetRemittanceStatus(new RemittanceStatusModel { PartnerTransactionId = partnerTransactionId }, _user);
            Assert.Equal(100, status.ResponseCode);

            // A second send with the same PartnerTransactionId is refused with 102, and the
            // message names the id.
            var again = await _repository.SendRemittance(Remittance(partnerTransactionId), _user);
            Assert.Equal(102, again.ResponseCode);
            Assert.Contains(partnerTransactionId, again.ResponseMessage);
        }

        [Fact]
        public async Task GetRemittanceStatus_OfAnUnknownTransaction()
        {
            var status = await _repository.GetRemittanceStatus(new RemittanceStatusModel { PartnerTransactionId = "NO-SUCH-TXN" }, _user);
            Assert.Equal(101, status.ResponseCode);
            Assert.Null(status.Data);
        }
    }
}
