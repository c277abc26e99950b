// Stand-in for SQL Server: the remittance database's stored procedures over in-memory tables seeded from seed.json.
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public record Agent(string AgentId, string APPId, string APISecretKey);
    public record User(string UserName, string Password, string AgentId);
    public record Rate(string SendingCurrencyCode, string PayoutCountryCode, string PayoutCurrencyCode, string PayoutTypeCode,
        decimal ExRate, decimal ServiceCharge, int CurrDecimal);
    public record Transaction(string IMEControlNo, string AgentId, string PartnerTransactionId, string SendingCurrencyCode,
        string TranStatus, string TranStatusDescription);

    public class RemitDatabase
    {
        public List<Agent> Agents { get; init; }
        public List<User> Users { get; init; }
        public List<Rate> Rates { get; init; }
        private readonly Dictionary<(string, string, string), DateTime> _sessions = new();
        private readonly List<Dictionary<string, string>> _logs = new();
        private readonly List<Transaction> _transactions = new();

        public static RemitDatabase Load(string path)
        {
            return JsonSerializer.Deserialize<RemitDatabase>(File.ReadAllText(path));
        }

        /// <summary>
        /// Run one batch "EXEC NAME @Flag = 'X', @Param = 'v', ..." and give its columns and single row
        /// </summary>
        public (string[] Columns, string[] Row) Execute(string sql)
        {
            // Only batches starting with EXEC and using literal parameters are accepted. Any other
            // statement throws here, unlike SQL Server, which runs any T-SQL batch.
            Match exec = Regex.Match(sql, @"^\s*EXEC\s+(\w+)", RegexOptions.IgnoreCase);
            if (!exec.Success) throw new InvalidOperationException("Only EXEC batches are supported.");
            var p = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // A value containing an escaped quote, such as 'O''Brien', is cut at the first quote
            // in this stub, unlike SQL Server, which turns '' into one quote.
            foreach (Match m in Regex.Matches(sql.Substring(exec.Length), @"@(\w+)\s*=\s*(?:N?'([^']*)'|null)", RegexOptions.IgnoreCase))
                p[m.Groups[1].Value] = m.Groups[2].Success ? m.Groups[2].Value : null;
            string name = exec.Groups[1].Value.ToUpperInvariant(), flag = p.GetValueOrDefault("Flag");
            lock (this)
            {
                switch (name + " " + flag)
                {
                    case "SW_PROC_APPLICATION AUTH":
                        User user = FindUser(p.GetValueOrDefault("USER_NAME"), p.GetValueOrDefault("PASSWORD"));
                        return user == null ? Reply(101, "Invalid user name or password") : Reply(100, "Success", ("UserName", user.UserName));
                    case "PROC_REMIT_INBOUND_LOGIN LOGIN":
                        user = FindUser(p.GetValueOrDefault("UserName"), p.GetValueOrDefault("Password"));
                        if (user == null || user.AgentId != p.GetValueOrDefault("AgentId")) return Reply(101, "Invalid user name, password or agent");
                        double.TryParse(p.GetValueOrDefault("ExpiresIn"), NumberStyles.Number, CultureInfo.InvariantCulture, out double minutes);
                        // Sessions, logs and transactions live only in memory and are lost when
                        // the process ends, unlike rows in SQL Server tables.
                        _sessions[SessionKey(p)] = DateTime.UtcNow.AddMinutes(minutes);
                        return Reply(100, "Login successful");
                    case "PROC_REMIT_INBOUND_LOGIN CHECK-AUTH":
                        bool live = _sessions.TryGetValue(SessionKey(p), out DateTime expiry) && expiry > DateTime.UtcNow;
                        return live ? Reply(100, "Authenticated") : Reply(101, "Session expired or not found");
                    case "PROC_REMIT_INBOUND_LOGIN APPID":
                        Agent agent = Agents.Find(a => a.AgentId == p.GetValueOrDefault("AgentId"));
                        return agent == null ? Reply(101, "Unknown agent") : Reply(100, "Success", ("APPId", agent.APPId), ("APISecretKey", agent.APISecretKey));
                    case "PROC_REMIT_INBOUND_LOGS I-LOG":
                        _logs.Add(p);
                        return Reply(100, "Success", ("RowId", _logs.Count.ToString()));
                    case "PROC_REMIT_INBOUND_LOGS U-LOG":
                        if (!int.TryParse(p.GetValueOrDefault("RowId"), out int rowId) || rowId < 1 || rowId > _logs.Count) return Reply(101, "Unknown log row");
                        foreach (string column in new[] { "ResponseCode", "ResponseMessage", "ResponseJson" })
                            _logs[rowId - 1][column] = p.GetValueOrDefault(column);
                        return Reply(100, "Success");
                    case "PROC_REMIT_INBOUND_EXRATE EXRATE":
                        string error = Quote(p, p.GetValueOrDefault("PaymentTypeCode"), out Rate rate, out string[] amounts);
                        if (error != null) return Reply(102, error);
                        return Reply(100, "Success", ("ServiceCharge", Text(rate.ServiceCharge)), ("ExRate", Text(rate.ExRate)),
                            ("PayoutCurrencyCode", rate.PayoutCurrencyCode), ("CurrDecimal", rate.CurrDecimal.ToString()),
                            ("CollectionAmount", amounts[0]), ("TransferAmount", amounts[1]), ("PayoutAmount", amounts[2]));
                    case "PROC_REMIT_INBOUND_TRANSACTION_SEND SEND":
                        var sent = Send(p);
                        sent.Columns[1] = "ErrorMessage";
                        return sent;
                    case "PROC_REMIT_INBOUND_TRANSACTION_STATUS STATUS":
                        string partnerId = p.GetValueOrDefault("PartnerTransactionId"), controlNo = p.GetValueOrDefault("IMEControlNo");
                        Transaction found = _transactions.Find(t => t.AgentId == p.GetValueOrDefault("AgentId")
                            && (partnerId != null && t.PartnerTransactionId == partnerId || controlNo != null && t.IMEControlNo == controlNo));
                        return found == null ? Reply(101, "Transaction not found") : Reply(100, "Success", ("TranStatus", found.TranStatus),
                            ("TranStatusDescription", found.TranStatusDescription), ("IMECommissionCcy", found.SendingCurrencyCode));
                    default:
                        throw new InvalidOperationException($"Could not find stored procedure '{name}' with flag '{flag}'.");
                }
            }
        }

        private (string[] Columns, string[] Row) Send(Dictionary<string, string> p)
        {
            string error = Quote(p, p.GetValueOrDefault("PayoutTypeCode"), out Rate rate, out string[] amounts);
            string agentId = p.GetValueOrDefault("AgentId"), partnerId = p.GetValueOrDefault("PartnerTransactionId");
            if (error == null && _transactions.Exists(t => t.AgentId == agentId && t.PartnerTransactionId == partnerId))
                error = "Partner transaction id " + partnerId + " is already used";
            if (error != null) return Reply(102, error);
            var sent = new Transaction("IME" + (1000000001 + _transactions.Count), agentId, partnerId,
                p.GetValueOrDefault("SendingCurrencyCode"), "Unpaid", "Transaction is ready for payout");
            _transactions.Add(sent);
            return Reply(100, "Transaction sent", ("IMEControlNo", sent.IMEControlNo), ("PartnerTransactionId", partnerId),
                ("TranStatus", sent.TranStatus), ("CollectionAmount", amounts[0]), ("TransferAmount", amounts[1]),
                ("PayoutAmount", amounts[2]), ("ExRate", Text(rate.ExRate)));
        }

        /// <summary>
        /// Collection, transfer and payout amounts for the agent's corridor; CalcBy P works back from the payout amount
        /// </summary>
        private string Quote(Dictionary<string, string> p, string payoutType, out Rate rate, out string[] amounts)
        {
            amounts = null;
            rate = Rates.Find(r => r.SendingCurrencyCode == p.GetValueOrDefault("SendingCurrencyCode") && r.PayoutTypeCode == payoutType
                && r.PayoutCountryCode == p.GetValueOrDefault("PayoutCountryCode") && r.PayoutCurrencyCode == p.GetValueOrDefault("PayoutCurrencyCode"));
            if (!Agents.Exists(a => a.AgentId == p.GetValueOrDefault("AgentId"))) return "Unknown agent";
            if (rate == null) return "No exchange rate for this corridor and payout type";
            bool byPayout = p.GetValueOrDefault("CalcBy") == "P";
            if (!decimal.TryParse(p.GetValueOrDefault(byPayout ? "PayoutAmount" : "CollectionAmount"), NumberStyles.Number,
                CultureInfo.InvariantCulture, out decimal amount) || amount <= 0) return "Amount must be a positive number";
            decimal transfer = byPayout ? Math.Round(amount / rate.ExRate, 2) : amount - rate.ServiceCharge;
            if (transfer <= 0) return "Amount does not cover the service charge";
            decimal payout = byPayout ? amount : Math.Round(transfer * rate.ExRate, rate.CurrDecimal);
            amounts = new[] { Text(transfer + rate.ServiceCharge), Text(transfer), Text(payout) };
            return null;
        }

        private User FindUser(string userName, string password)
        {
            return Users.Find(u => u.UserName == userName && u.Password == password);
        }

        private static (string, string, string) SessionKey(Dictionary<string, string> p)
        {
            return (p.GetValueOrDefault("UserName"), p.GetValueOrDefault("AgentId"), p.GetValueOrDefault("SessionIdentifier"));
        }

        private static string Text(decimal value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private static (string[] Columns, string[] Row) Reply(int code, string message, params (string Name, string Value)[] extra)
        {
            return (new[] { "ErrorCode", "Msg" }.Concat(extra.Select(e => e.Name)).ToArray(),
                new[] { code.ToString(), message }.Concat(extra.Select(e => e.Value)).ToArray());
        }
    }
}
