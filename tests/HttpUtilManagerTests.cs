using System.Net;
using System.Net.Sockets;
using System.Text;
using CoreLogCollector;
using CoreLogCollector.DataModel.Util;
using Xunit;

// One class, as these tests share the static IsDebug and the console. A small HttpListener on
// 127.0.0.1 plays the log server: it records each request and answers with status and reply.
public class HttpUtilManagerTests : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    readonly List<(DateTime At, HttpListenerRequest Request, string Body, string From)> sends = new();
    readonly StringWriter console = new StringWriter();
    readonly string prefix;
    volatile int status = 200;
    volatile string reply = "{\"Success\":true}";

    public HttpUtilManagerTests()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        prefix = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        listener.Prefixes.Add(prefix + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
        Console.SetOut(TextWriter.Synchronized(console));
    }

    void Serve()
    {
        try
        {
            while (true)
            {
                var context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(reply));
                context.Response.Close();
                lock (sends) sends.Add((DateTime.Now, context.Request, body, context.Request.RemoteEndPoint.ToString()));
            }
        }
        catch (Exception)
        {
            // Closing the listener ends GetContext this way; a test still waiting fails on its count.
        }
    }

    int Sends
    {
        get { lock (sends) return sends.Count; }
    }

    void Post(string data = "{\"a\":1}")
    {
        HttpUtilManager.getInstance().requestHttpPost("tok", prefix, "/log", data);
    }

    // Waits for the given number of sends, then long enough for a resend to show up.
    void AssertSendsStayAt(int count)
    {
        Assert.True(SpinWait.SpinUntil(() => Sends >= count, 25000));
        Thread.Sleep(6000);
        Assert.Equal(count, Sends);
    }

    public void Dispose()
    {
        StorageCoreApi.IsDebug = false;
        listener.Close();
    }

    [Fact]
    public void PostsDataAsOneElementArrayWithTokenOnce()
    {
        Post("{\"level\":\"Info\"}");
        AssertSendsStayAt(1);
        var (_, request, body, _) = sends[0];
        Assert.Equal("POST", request.HttpMethod);
        Assert.Equal("/log", request.Url!.AbsolutePath);
        Assert.Equal("[{\"level\":\"Info\"}]", body);
        Assert.Equal("tok", request.Headers["token"]);
        Assert.Equal("application/json", request.ContentType);
    }

    [Fact]
    public void EmptyOrUnparsableReplyIsNotResent()
    {
        reply = "";
        Post();
        Assert.True(SpinWait.SpinUntil(() => Sends == 1, 10000));
        reply = "not json";
        Post();
        AssertSendsStayAt(2);
    }

    [Fact]
    public void UnsuccessfulReplyIsResentThreeTimesFiveSecondsApart()
    {
        reply = "{\"Success\":false}";
        Post();
        AssertSendsStayAt(4);
        for (int i = 1; i < 4; i++)
        {
            double gap = (sends[i].At - sends[i - 1].At).TotalSeconds;
            Assert.InRange(gap, 4.5, 8);
        }
    }

    [Fact]
    public void ErrorStatusIsResentOverTheSameConnection()
    {
        // Not 500, after which HttpListener closes the connection itself.
        status = 404;
        Post();
        Assert.True(SpinWait.SpinUntil(() => Sends == 1, 10000));
        status = 200;
        AssertSendsStayAt(2);
        // The error response was closed, so its kept-alive connection is free for the resend.
        Assert.Equal(sends[0].From, sends[1].From);
    }

    [Fact]
    public void DebugTraceLogsRequestOnlyWhenSet()
    {
        Post();
        Assert.True(SpinWait.SpinUntil(() => Sends == 1, 10000));
        Thread.Sleep(500);
        Assert.Equal("", console.ToString());

        StorageCoreApi.IsDebug = true;
        Post("{\"a\":2}");
        Assert.True(SpinWait.SpinUntil(() => console.ToString().Contains("API Success? (/log): True"), 10000));
        Assert.Contains("API Request: [{\"a\":2}]", console.ToString());
    }
}
