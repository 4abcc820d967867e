// Plays a game script's part: sends one log line to the log server.
// Usage: dotnet run --project example -- PREFIX TOKEN LEVEL MESSAGE
// LEVEL is a System.Diagnostics.TraceLevel name (Off, Error, Warning, Info, Verbose).
using System.Diagnostics;
using CoreLogCollector;
using CoreLogCollector.DataModel.Util;
using Newtonsoft.Json;

StorageCoreApi.IsDebug = true;
TraceLevel level = EnumUtil<TraceLevel>.Parse(args[2]);
string data = JsonConvert.SerializeObject(new { level = level.ToString(), message = args[3] });
// Returns at once; the send thread keeps the process alive until its sends and retries are done.
HttpUtilManager.getInstance().requestHttpPost(args[1], args[0], "/log", data);
