// Stand-in for SQL Server: listens on 127.0.0.1 (port from the first argument, default 1433) and answers the
// remittance database's stored procedures from in-memory tables seeded from seed.json.
using SqlServerStandIn;

int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
TdsServer.Start(port);
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1,{port}");
Thread.Sleep(Timeout.Infinite);
