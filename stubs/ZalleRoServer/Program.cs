// A stand-in for the ZalleRo server hub, which commands its clients and can't be had here.
// It keeps claims, spending limits and gift items in memory, and takes the operator's commands
// as plain HTTP POSTs instead of a dashboard. See README.md.
using ZalleRo.Server;

StandInServer.Build(args).Run();
