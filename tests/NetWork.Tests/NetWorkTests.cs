/*
 * Tests the NetWork HTTP helpers against an HttpListener on a loopback port. Each test instance
 * starts the listener and a background Serve thread, which answers fixed paths and stores the
 * latest request headers in a shared field; tests call a helper, then assert on its return value
 * and those headers. Dispose closes the listener, ending Serve. The notice test runs in its own
 * AppDomain.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using Notifications;
using Xunit;

public class NetWorkTests : IDisposable
{
    /// <summary>
    /// Code page 936, used both to encode the /gbk reply and to decode or encode text through the
    /// helpers.
    /// </summary>
    static readonly Encoding Gbk = Encoding.GetEncoding(936);
    readonly HttpListener listener = new HttpListener();
    /// <summary>
    /// Listens on a port the OS reported free when the instance was built.
    /// </summary>
    readonly string site = "http://127.0.0.1:" + FreePort() + "/";
    readonly CookieContainer cc = new CookieContainer();
    /// <summary>
    /// Overwritten by each request Serve receives; tests read it right after the call it came from.
    /// </summary>
    NameValueCollection headers;

    public NetWorkTests()
    {
        listener.Prefixes.Add(site);
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
        listener.Close();
    }

    static int FreePort()
    {
        // Port 0 makes the OS pick an unused port, which is read back and then released.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    // Answers by path; any other path echoes the posted body.
    void Serve()
    {
        while (true)
        {
            HttpListenerContext c;
            // GetContext throws once Dispose closes the listener, ending this loop.
            try { c = listener.GetContext(); } catch (Exception) { return; }
            MemoryStream reply = new MemoryStream();
            // Reading the body first makes an echo the reply for any path not listed below.
            c.Request.InputStream.CopyTo(reply);
            headers = c.Request.Headers;
            switch (c.Request.Url.AbsolutePath)
            {
                case "/page":
                    c.Response.AddHeader("Set-Cookie", "id=7; Path=/");
                    reply = new MemoryStream(Encoding.UTF8.GetBytes("hello"));
                    break;
                case "/gbk":
                    reply = new MemoryStream(Gbk.GetBytes("中文页面"));
                    break;
                case "/img":
                    new Bitmap(3, 2).Save(reply, ImageFormat.Png);
                    break;
                case "/moved":
                    // Redirect sends 302 with a Location of /target, the value the redirect test
                    // expects.
                    c.Response.Redirect(site + "target");
                    break;
                case "/missing":
                    // The body stays the echo of the empty request body.
                    c.Response.StatusCode = 404;
                    break;
            }
            c.Response.Close(reply.ToArray(), false);
        }
    }

    [Fact]
    public void FetchesPageAndKeepsCookie()
    {
        Assert.Equal("hello", NetWork.GetHtml(NetWork.CreateWebRequest(site + "page", cc)));
        Assert.Equal("Mozilla/5.0 (Windows; U; Windows NT 5.1; en-US; rv:1.8.1.4) Gecko/20070515 Firefox/2.0.0.4", headers["User-Agent"]);
        // The second fetch shows the container resends the cookie set by /page.
        NetWork.GetHtml(NetWork.CreateWebRequest(site + "page", cc));
        Assert.Equal("id=7", headers["Cookie"]);
    }

    [Fact]
    public void FetchesWithRefererInGivenEncoding()
    {
        HttpWebRequest request = NetWork.CreateWebRequest_referer(site + "gbk", cc, site + "from", "agent/1");
        Assert.Equal("中文页面", NetWork.GetHtml(request, Gbk));
        Assert.Equal(site + "from", headers["Referer"]);
        Assert.Equal("agent/1", headers["User-Agent"]);
    }

    [Fact]
    public void FetchesImageAndStream()
    {
        for (int i = 0; i < 3; i++)
        {
            Image img = NetWork.GetImgFromWebRequest(NetWork.CreateWebRequest(site + "img", cc));
            Assert.Equal(new Size(3, 2), img.Size);
        }
        using (StreamReader reader = new StreamReader(NetWork.GetStream(NetWork.CreateWebRequest(site + "page", cc))))
        {
            Assert.Equal("hello", reader.ReadToEnd());
        }
    }

    [Fact]
    public void PostsFormsWithWhatEachOverloadAdds()
    {
        cc.Add(new Cookie("id", "7", "/", "127.0.0.1"));
        // This overload takes no container, so the cookie added above is not sent.
        Assert.Equal("a=1", new NetWork().PostDataGetHtml(site + "echo", "a=1"));
        Assert.Null(headers["Cookie"]);
        Assert.Equal("a=2", NetWork.PostDataGetHtml(site + "echo", "a=2", cc));
        Assert.Equal("id=7", headers["Cookie"]);
        // Round-trips non-ASCII text through code page 936; this overload sends its own
        // User-Agent.
        Assert.Equal("a=中文", NetWork.PostDataGetHtml(site + "echo", "a=中文", cc, Gbk));
        Assert.Equal("Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.0; .NET CLR 1.0.3705);", headers["User-Agent"]);
        WebHeaderCollection whc = new WebHeaderCollection();
        whc.Add("X-Test", "yes");
        // Extra headers are added alongside the form Content-Type.
        Assert.Equal("a=4", NetWork.PostDataGetHtml(site + "echo", "a=4", cc, Encoding.UTF8, whc));
        Assert.Equal("yes", headers["X-Test"]);
        Assert.Equal("application/x-www-form-urlencoded", headers["Content-Type"]);
        Assert.Equal("Mozilla/5.0 (Windows; U; Windows NT 5.1; en-US; rv:1.9.0.4) Gecko/2008102920 Firefox/3.0.4", headers["User-Agent"]);
        Assert.Equal("a=5", NetWork.PostDataGetHtml(site + "echo", "a=5", cc, Encoding.UTF8, site + "form"));
        Assert.Equal(site + "form", headers["Referer"]);
    }

    [Fact]
    public void PostsMultipart()
    {
        string data = "--7d93a10155070c\r\nContent-Disposition: form-data; name=\"a\"\r\n\r\n1\r\n--7d93a10155070c--\r\n";
        Assert.Equal(data, NetWork.PostMultipartDataGetHtml(site + "echo", data, cc, site + "form"));
        Assert.Equal("multipart/form-data; boundary=7d93a10155070c", headers["Content-Type"]);
        Assert.Equal(site + "form", headers["Referer"]);
    }

    [Fact]
    public void TellsWhereRedirected()
    {
        for (int i = 0; i < 3; i++)
        {
            HttpWebRequest request = NetWork.CreateWebRequest(site + "moved", cc);
            // With auto-redirect off the 302 stays visible, so its Location can be read.
            request.AllowAutoRedirect = false;
            Assert.Equal(site + "target", new NetWork().GetLocation(request));
            Assert.Equal(site + "target", NetWork.PostDataGetResponseMsg(site + "moved", "a=1", cc, Encoding.UTF8, site));
        }
    }

    [Fact]
    public void FailuresComeBackAsText()
    {
        string missing = NetWork.GetHtml(NetWork.CreateWebRequest(site + "missing", cc));
        // Failures come back as text: a fixed prefix, a colon, then a message carrying the status
        // code.
        Assert.StartsWith("操作失败:", missing);
        Assert.Contains("404", missing);
        // Nothing listens on a freshly probed port, so the connection fails and only the bare
        // prefix returns.
        Assert.Equal("操作失败", NetWork.PostMultipartDataGetHtml("http://127.0.0.1:" + FreePort() + "/", "a=1", cc, site));
    }

    [Fact]
    public void NoticeIsWrittenOnceIntoWebResponse()
    {
        // Any static state the constructor and MessageNotifier keep starts fresh in this domain
        // and is dropped on Unload.
        AppDomain domain = AppDomain.CreateDomain("notice", null, AppDomain.CurrentDomain.SetupInformation);
        domain.DoCallBack(ShowNoticeTwice);
        Assert.Equal(StringTable.GetString(7816), domain.GetData("first"));
        // Matching the first capture shows the second call added nothing.
        Assert.Equal(StringTable.GetString(7816), domain.GetData("written"));
        AppDomain.Unload(domain);
    }

    static void ShowNoticeTwice()
    {
        StringWriter written = new StringWriter();
        // The response writes into the StringWriter, so the captures below are plain strings.
        HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(written));
        new NetWork();
        // Domain data carries the capture back to the calling domain.
        AppDomain.CurrentDomain.SetData("first", written.ToString());
        MessageNotifier.ShowMessageOnce();
        HttpContext.Current = null;
        AppDomain.CurrentDomain.SetData("written", written.ToString());
    }
}
