/*
 * Holds the request shapes for an exchange-rate quote, a remittance send and a status query. Every
 * amount, rate, date and code is a plain string, so nothing here checks format or range, and
 * parsing happens where the values are used. SendRemittanceModel nests the remittance, sender and
 * receiver parts, and Program sends it as read from the request file.
 */
namespace RemitInboundAPI.Common.Model.RemitModel
{
    public class ExRateModel
    {
        public string SendingCountryCode { get; set; }
        public string SendingCurrencyCode { get; set; }
        public string PayoutCountryCode { get; set; }
        public string PayoutCurrencyCode { get; set; }
        /// <summary>
        /// Utilities.ShowDecimal formats such strings in invariant culture: "12.5" gives "12.50",
        /// "1,234.5" gives "1234.50", and text that does not parse, such as "abc", comes back
        /// unchanged.
        /// </summary>
        public string CollectionAmount { get; set; }
        public string PayoutAmount { get; set; }
        public string PayoutTypeCode { get; set; }
        public string CalcBy { get; set; }
    }

    public class RemittanceStatusModel
    {
        public string PartnerTransactionId { get; set; }
        /// <summary>
        /// Program leaves this null and queries by PartnerTransactionId alone.
        /// </summary>
        public string IMEControlNo { get; set; }
    }

    public class SendRemittanceModel
    {
        /// <summary>
        /// Program reuses this same value to build the status query after the send.
        /// </summary>
        public string PartnerTransactionId { get; set; }
        public RemittanceDetails RemittanceDetails { get; set; }
        public RemitSenderDetails RemitSenderDetails { get; set; }
        public RemitReceiverDetails RemitReceiverDetails { get; set; }
    }

    public class RemittanceDetails
    {
        public string SendingCountryCode { get; set; }
        public string PayoutCountryCode { get; set; }
        public string PayoutTypeCode { get; set; }
        public string PayoutBankCode { get; set; }
        public string PayoutBankBranchCode { get; set; }
        public string PayoutCurrencyCode { get; set; }
        public string SendingCurrencyCode { get; set; }
        public string CollectionAmount { get; set; }
        public string TransferAmount { get; set; }
        public string PayoutAmount { get; set; }
        public string ServiceCharge { get; set; }
        /// <summary>
        /// Utilities.ShowDecimalRate shows a rate to six places, so "0.0081" gives "0.008100" and
        /// "0.12345678" gives "0.123457".
        /// </summary>
        public string ExchangeRate { get; set; }
        public string RemittancePurpose { get; set; }
        public string SourceOfFund { get; set; }
        public string Relationship { get; set; }
        public string Occupation { get; set; }
        public string CalcBy { get; set; }
    }

    public class RemitSenderDetails
    {
        public string SenderFirstName { get; set; }
        public string SenderMiddleName { get; set; }
        public string SenderLastName { get; set; }
        public string SenderIdType { get; set; }
        public string SenderIdNo { get; set; }
        /// <summary>
        /// Dates stay free text; nothing in these models fixes their format.
        /// </summary>
        public string SenderIdIssuedDate { get; set; }
        public string SenderIdValidDate { get; set; }
        public string SenderDOB { get; set; }
        public string SenderMobile { get; set; }
        public string SenderNativeCountryCode { get; set; }
        public string SenderCity { get; set; }
        public string SenderAddress { get; set; }
        public string SenderEmail { get; set; }
        public string SenderGender { get; set; }
    }

    public class RemitReceiverDetails
    {
        public string ReceiverFirstName { get; set; }
        public string ReceiverMiddleName { get; set; }
        public string ReceiverLastName { get; set; }
        public string ReceiverIdType { get; set; }
        public string ReceiverIdNo { get; set; }
        public string ReceiverIdIssuedDate { get; set; }
        public string ReceiverIdValidDate { get; set; }
        public string ReceiverMobile { get; set; }
        public string ReceiverCity { get; set; }
        public string ReceiverAddress { get; set; }
        public string ReceiverEmail { get; set; }
        public string ReceiverAccountNo { get; set; }
    }
}
