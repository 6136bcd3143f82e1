/*
 * Wraps HttpWebRequest for GET and form POST calls that share cookies through a caller-supplied
 * CookieContainer. A caller either builds a GET request with one of the CreateWebRequest methods
 * and passes it to GetStream, GetHtml or GetImgFromWebRequest, or calls a PostData method that
 * builds, sends and reads a POST in one step. Most string-returning methods catch every exception
 * and return a text starting with "操作失败" instead of throwing, so callers must check for that
 * prefix. GetStream and GetImgFromWebRequest let exceptions reach the caller.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Drawing;
using System.Web;
using System.Runtime.CompilerServices;

public class NetWork
{
    /// <summary>
    /// Runs once, before the first use of any NetWork member, so the notifier call happens at most
    /// once per application domain.
    /// </summary>
    static NetWork()
    {
        Notifications.MessageNotifier.ShowMessageOnce();
    }

    #region 创建请求GetRequest

    //创建GET方式的HTTP请求
    [MethodImpl(MethodImplOptions.NoInlining)]
	public static HttpWebRequest CreateWebRequest(string URL, CookieContainer cc)
	{
		// new Uri throws UriFormatException for a malformed or relative URL; nothing here catches
		// it.
		HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(URL));
        httpWebRequest.UserAgent = "Mozilla/5.0 (Windows; U; Windows NT 5.1; en-US; rv:1.8.1.4) Gecko/20070515 Firefox/2.0.0.4";

		// Passing the same container to later requests sends back the cookies that earlier
		// responses stored in it.
		httpWebRequest.CookieContainer = cc;
        return httpWebRequest;
	}

    /// <summary>
    /// 根据指定webRequest获得响应流
    /// </summary>
    /// <param name="webRequest"></param>
    /// <returns>webRequest.GetResponse()响应流</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Stream GetStream(WebRequest webRequest)
    {
        // The response is never closed here, so the caller owns the returned stream and must close
        // it to free the connection.
        HttpWebResponse myResp= (HttpWebResponse)webRequest.GetResponse();
        return myResp.GetResponseStream();
    }

    //创建GET方式的HTTP请求(可带统一来源referer)
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static HttpWebRequest CreateWebRequest_referer(string URL, CookieContainer cc, string referer, string userAgent)
    {
        // Unlike CreateWebRequest, the caller supplies the User-Agent, and redirects are enabled
        // explicitly.
        HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(URL));
        httpWebRequest.Referer = referer;
        httpWebRequest.UserAgent = userAgent;
        httpWebRequest.AllowAutoRedirect = true;
        httpWebRequest.CookieContainer = cc;
        return httpWebRequest;
    }


    #endregion

    #region 获取stream byte String


    /// <summary>
    /// 通过http Web请求获得Image对象
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Image GetImgFromWebRequest(WebRequest webRequest)
    {
        // Exceptions from GetResponse are not caught here, unlike the string methods below.
        Stream resStream=GetStream(webRequest);
        // The whole body is buffered, and memStream is not closed, because an Image created by
        // Image.FromStream needs its stream open for as long as the image is used.
        MemoryStream memStream = new MemoryStream();
        resStream.CopyTo(memStream);
        Image img = Image.FromStream(memStream);
        resStream.Close();
        return img;
    }

    /// <summary>
    /// 通过http webRequq获得页面html
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetHtml(WebRequest webRequest)
    {
        try
        {
            HttpWebResponse response = webRequest.GetResponse() as HttpWebResponse;
            Stream myStream = response.GetResponseStream();
            // Encoding.Default is the system ANSI code page on .NET Framework, so pages in another
            // charset decode wrongly; use the overload taking an Encoding for those.
            StreamReader mySr = new StreamReader(myStream, Encoding.Default);
            string strResult = mySr.ReadToEnd();
            mySr.Close();
            return strResult;
        }
        catch (Exception ex)
        {
            // A failed request is reported as a string, so a page whose text really begins with
            // "操作失败" cannot be told apart from an error.
            return "操作失败:" + ex.Message.ToString();
        }
    }

    /// <summary>
    /// 根据webRequest 与指定编码获取页面html
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetHtml(WebRequest webRequest, Encoding ecd)
    {
        try
        {
            HttpWebResponse response = webRequest.GetResponse() as HttpWebResponse;
            Stream myStream = response.GetResponseStream();
            StreamReader mySr = new StreamReader(myStream, ecd);
            string strResult = mySr.ReadToEnd();
            mySr.Close();
            return strResult;
        }
        catch (Exception ex)
        {
            return "操作失败:" + ex.Message.ToString();
        }
    }

    /// <summary>
    /// An instance method, unlike the other overloads, and it sends no cookies; the body is encoded
    /// as UTF-8 but the reply is read with Encoding.Default.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string PostDataGetHtml(string uri, string postData)
    {
        try
        {

            // ContentLength is the byte count, not the character count: "a=1&b=2" gives 7 bytes,
            // but each Chinese character adds 3 bytes in UTF-8.
            byte[] byte1 = System.Text.Encoding.UTF8.GetBytes(postData);
            Uri uri1 = new Uri(uri);
            HttpWebRequest httpwebrequest1 = WebRequest.Create(uri1) as HttpWebRequest;
            httpwebrequest1.Method = "POST";
            httpwebrequest1.KeepAlive = true;
            httpwebrequest1.ContentType = "application/x-www-form-urlencoded";
            // ContentLength must be set before GetRequestStream, and the stream has to receive
            // exactly that many bytes.
            httpwebrequest1.ContentLength = byte1.Length;
            httpwebrequest1.AllowAutoRedirect = true;
            Stream stream1 = httpwebrequest1.GetRequestStream();
            stream1.Write(byte1, 0, byte1.Length);
            // The request stream is closed before GetResponse so the whole body has been sent when
            // the response is requested.
            stream1.Close();

            HttpWebResponse httpWebResponse1 = httpwebrequest1.GetResponse() as HttpWebResponse;
            Stream myStream = httpWebResponse1.GetResponseStream();
            StreamReader mySr = new StreamReader(myStream, Encoding.Default);
            string strResult = mySr.ReadToEnd();
            mySr.Close();
            return strResult;
        }
        catch (Exception ex)
        {
            return "操作失败:" + ex.Message.ToString();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string PostDataGetHtml(string uri, string postData, CookieContainer cc)
    {
        try
        {

            // The cookie-carrying overload still encodes the body as UTF-8, while the Encoding
            // overloads below use ecd for both the body and the reply.
            byte[] byte1 = System.Text.Encoding.UTF8.GetBytes(postData);
            Uri uri1 = new Uri(uri);
            HttpWebRequest httpwebrequest1 = WebRequest.Create(uri1) as HttpWebRequest;
            httpwebrequest1.CookieContainer = cc;
            httpwebrequest1.Method = "POST";
            httpwebrequest1.KeepAlive = true;
            httpwebrequest1.ContentType = "application/x-www-form-urlencoded";
            httpwebrequest1.ContentLength = byte1.Length;
            httpwebrequest1.AllowAutoRedirect = true;
            Stream stream1 = httpwebrequest1.GetRequestStream();
            stream1.Write(byte1, 0, byte1.Length);
            stream1.Close();

            HttpWebResponse httpWebResponse1 = httpwebrequest1.GetResponse() as HttpWebResponse;
            Stream myStream = httpWebResponse1.GetResponseStream();
            StreamReader mySr = new StreamReader(myStream, Encoding.Default);
            string strResult = mySr.ReadToEnd();
            mySr.Close();
            return strResult;
        }
        catch (Exception ex)
        {
            return "操作失败:" + ex.Message.ToString();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string PostDataGetHtml(string uri, string postData, CookieContainer cc, System.Text.Encoding ecd)
    {
        try
        {

            // With ecd the byte count depends on the charset: one Chinese character is 2 bytes in
            // GBK and 3 in UTF-8, and ContentLength follows whichever is used.
            byte[] byte1 = ecd.GetBytes(postData);
            Uri uri1 = new Uri(uri);
            HttpWebRequest httpwebrequest1 = WebRequest.Create(uri1) as HttpWebRequest;
            httpwebrequest1.CookieContainer = cc;
            httpwebrequest1.Method = "POST";
            httpwebrequest1.KeepAlive = true;
            httpwebrequest1.ContentType = "application/x-www-form-urlencoded";
            // Only this overload and the header overload set a User-Agent; the other POST
            // overloads send none.
            httpwebrequest1.UserAgent="Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.0; .NET CLR 1.0.3705);";
            httpwebrequest1.ContentLength = byte1.Length;
            httpwebrequest1.AllowAutoRedirect = true;
            Stream stream1 = httpwebrequest1.GetRequestStream();
            stream1.Write(byte1, 0, byte1.Length);
            stream1.Close();

            HttpWebResponse httpWebResponse1 = httpwebrequest1.GetResponse() as HttpWebResponse;
            Stream myStream = httpWebResponse1.GetResponseStream();
            StreamReader mySr = new StreamReader(myStream, ecd);
            string strResult = mySr.ReadToEnd();
            mySr.Close();
            return strResult;
        }
        catch (Exception ex)
        {
            return "操作失败:" + ex.Message.ToString();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string PostDataGetHtml(string uri, string postData, CookieContainer cc, System.Text.Encoding ecd,WebHeaderCollection whc)
    {
        try
        {

            byte[] byte1 = ecd.GetBytes(postData);
            Uri uri1 = new Uri(uri);
            HttpWebRequest httpwebrequest1 = WebRequest.Create(uri1) as HttpWebRequest;
            httpwebrequest1.CookieContainer = cc;
            httpwebrequest1.Method = "POST";
            // whc replaces the request's whole header collection, so it is assigned before the
            // properties below; KeepAlive, ContentType, UserAgent and ContentLength set afterwards
            // override any values whc held for those headers.
            httpwebrequest1.Headers = whc;
            httpwebrequest1.KeepAlive = true;
            httpwebrequest1.ContentType = "application/x-www-form-urlencoded";
            httpwebrequest1.UserAgent = "Mozilla/5.0 (Windows; U; Windows NT 5.1; en-US; rv:1.9.0.4) Gecko/2008102920 Firefox/3.0.4";
            httpwebrequest1.ContentLength = byte1.Length;
            httpwebrequest1.AllowAutoRedirect = true;
            Stream stream1 = httpwebrequest1.GetRequestStream();
            stream1.Write(byte1, 0, byte1.Length);
            stream1.Close();

            HttpWebResponse httpWebResponse1 = httpwebrequest1.GetResponse() as HttpWebResponse;
            Stream myStream = httpWebResponse1.GetResponseStream();
            StreamReader mySr = new StreamReader(myStream, ecd);
            string strResult = mySr.ReadToEnd();
            mySr.Close();
            return strResult;
        }
        catch (Exception ex)
        {
            return "操作失败:" + ex.Message.ToString();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string PostDataGetHtml(string uri, string postData, CookieContainer cc, System.Text.Encoding ecd, string referUrl)
    {
        try
        {

            byte[] byte1 = ecd.GetBytes(postData);
            Uri uri1 = new Uri(uri);
            HttpWebRequest httpwebrequest1 = WebRequest.Create(uri1) as HttpWebRequest;
            httpwebrequest1.CookieContainer = cc;
            httpwebrequest1.Method = "POST";
            httpwebrequest1.KeepAlive = true;
            httpwebrequest1.ContentType = "application/x-www-form-urlencoded";
            httpwebrequest1.ContentLength = byte1.Length;
            httpwebrequest1.AllowAutoRedirect = true;
            // The Referer is set before GetRequestStream, since headers cannot change once the
            // body starts to be written.
            httpwebrequest1.Referer = referUrl;
            Stream stream1 = httpwebrequest1.GetRequestStream();
            stream1.Write(byte1, 0, byte1.Length);
            stream1.Close();

            HttpWebResponse httpWebResponse1 = httpwebrequest1.GetResponse() as HttpWebResponse;
            Stream myStream = httpWebResponse1.GetResponseStream();
            StreamReader mySr = new StreamReader(myStream, ecd);
            string strResult = mySr.ReadToEnd();
            mySr.Close();
            return strResult;
        }
        catch (Exception ex)
        {
            return "操作失败:" + ex.Message.ToString();
        }
    }


    /// <summary>
    /// Sends the same POST as the Referer overload above but returns the final address instead of
    /// the body.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string PostDataGetResponseMsg(string uri, string postData, CookieContainer cc, System.Text.Encoding ecd, string referUrl)
    {
        try
        {

            byte[] byte1 = ecd.GetBytes(postData);
            Uri uri1 = new Uri(uri);
            HttpWebRequest httpwebrequest1 = WebRequest.Create(uri1) as HttpWebRequest;
            httpwebrequest1.CookieContainer = cc;
            httpwebrequest1.Method = "POST";
            httpwebrequest1.KeepAlive = true;
            httpwebrequest1.ContentType = "application/x-www-form-urlencoded";
            httpwebrequest1.ContentLength = byte1.Length;
            httpwebrequest1.AllowAutoRedirect = true;
            httpwebrequest1.Referer = referUrl;
            Stream stream1 = httpwebrequest1.GetRequestStream();
            stream1.Write(byte1, 0, byte1.Length);
            stream1.Close();

            HttpWebResponse httpWebResponse1 = httpwebrequest1.GetResponse() as HttpWebResponse;
            // With AllowAutoRedirect true, ResponseUri is the address after any redirects, so this
            // reports where a form submission ended up.
            Uri u = httpWebResponse1.ResponseUri;
            // Only the URI is needed, so the body is never read and the response is closed at
            // once.
            httpWebResponse1.Close();
            return u.ToString();
        }
        catch (Exception ex)
        {
            return "操作失败:" + ex.Message.ToString();
        }
    }

    /// <summary>
    /// 根据cc cc中包含cookie参数
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string PostMultipartDataGetHtml(string uri, string postData, CookieContainer cc,string referer)
    {
        // Starts empty, and afterwards holds either the body or the failure text; this method's
        // failure text carries no exception message.
        string sReturnResult = string.Empty;
        try
        {
            // postData must already be a complete multipart body, with its parts separated by the
            // boundary declared in ContentType below.
            byte[] byte1 = System.Text.Encoding.Default.GetBytes(postData);
            Uri uri1 = new Uri(uri);
            HttpWebRequest httpwebrequest1 = WebRequest.Create(uri1) as HttpWebRequest;
            httpwebrequest1.CookieContainer = cc;
            httpwebrequest1.Method = "Post";
            httpwebrequest1.KeepAlive = true;
            // The boundary is fixed, so every part in postData has to use exactly this value or
            // the server cannot split the parts.
            httpwebrequest1.ContentType = "multipart/form-data; boundary=7d93a10155070c";
            httpwebrequest1.Referer = referer;
            httpwebrequest1.ContentLength = byte1.Length;
            // Redirects are left at the HttpWebRequest default here, since AllowAutoRedirect is
            // not set.
            Stream stream1 = httpwebrequest1.GetRequestStream();
            stream1.Write(byte1, 0, byte1.Length);
            stream1.Close();

            HttpWebResponse httpWebResponse1 = httpwebrequest1.GetResponse() as HttpWebResponse;
            Stream myStream = httpWebResponse1.GetResponseStream();
            StreamReader mySr = new StreamReader(myStream, Encoding.Default);
            sReturnResult = mySr.ReadToEnd();
            mySr.Close();
        }
        catch (Exception)
        {
            sReturnResult = "操作失败";
        }
        return sReturnResult;
    }

    #endregion

    #region 分析http状态行

    //取得请求的URI
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetLocation(WebRequest request)
    {
        // An instance method; the caller builds the request, for example with CreateWebRequest.
        try
        {
            HttpWebResponse response = request.GetResponse() as HttpWebResponse;
            // When the response has no Location header, Get returns null, so ToString throws and
            // the catch branch returns the failure text.
            string ul = response.Headers.Get("Location").ToString();
            response.Close();
            return ul;
        }
        catch (Exception ex)
        {
            return "操作失败:" + ex.Message.ToString();
        }

    }
    #endregion

}
