// A plain stand-in for the game's log-collection server, which is not rebuilt: it accepts a POST
// whose "token" header matches and whose body is a JSON array, and answers with ApiResult's JSON.
// Usage: dotnet run --project stubs/LogServer -- PORT TOKEN
using System.Net;
using System.Text;
using System.Text.Json;

var listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
listener.Start();
Console.WriteLine("Listening on http://127.0.0.1:" + args[0] + "/");
while (true)
{
    var context = listener.GetContext();
    var request = context.Request;
    string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
    string token = request.Headers["token"];
    Console.WriteLine(request.HttpMethod + " " + request.Url.AbsolutePath + " token=" + token + "\n" + body);
    string error = "";
    if (token != args[1])
        error = "wrong token";
    else
    {
        try
        {
            if (JsonDocument.Parse(body).RootElement.ValueKind != JsonValueKind.Array)
                error = "body is not a JSON array";
        }
        catch (JsonException e)
        {
            error = "body is not JSON: " + e.Message;
        }
    }
    byte[] reply = JsonSerializer.SerializeToUtf8Bytes(new { Success = error == "", Message = error, Errors = error == "" ? 0 : 1 });
    context.Response.ContentType = "application/json";
    context.Response.OutputStream.Write(reply);
    context.Response.Close();
}
