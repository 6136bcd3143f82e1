using System;
using System.Net;

// Fetch.exe URL prints the page; Fetch.exe URL DATA posts DATA and prints the reply.
class Program
{
    static void Main(string[] args)
    {
        CookieContainer cc = new CookieContainer();
        // With two or more arguments the second one is posted as the form body, and any further
        // arguments are ignored.
        if (args.Length > 1)
        {
            Console.WriteLine(NetWork.PostDataGetHtml(args[0], args[1], cc));
        }
        else
        {
            Console.WriteLine(NetWork.GetHtml(NetWork.CreateWebRequest(args[0], cc)));
        }
    }
}
