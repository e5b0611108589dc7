// Stand-in for SQL Server: listens on 127.0.0.1 and hands stored-procedure calls on to PostgreSQL.
// Usage: SqlServer <listen port> <PostgreSQL host> <PostgreSQL port>
using System;
using System.Net;
using System.Net.Sockets;
using SqlServer;

var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1,{args[0]}");
await TdsServer.RunAsync(listener, args[1], int.Parse(args[2]));
