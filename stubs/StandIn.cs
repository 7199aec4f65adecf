// STAND-IN: not the real outside servers. This small program plays the utility's two SOAP
// services (generateOswicsApplication, PaymentPosting) and the sites that REST records are
// posted to, on a loopback address given at its start, so that MelraBex can run on one machine.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public static class Server
    {
        static int lastApplicationNumber;

        /// <summary>Each request's path and body, in the order they came.</summary>
        public static readonly ConcurrentQueue<Tuple<string, string>> Received = new ConcurrentQueue<Tuple<string, string>>();

        static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8089/";
            Start(prefix);
            Console.WriteLine("Stand-in listening on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        public static void Start(string prefix)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (HttpListenerException) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Answer(context));
                }
            }) { IsBackground = true }.Start();
        }

        static void Answer(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            string path = context.Request.Url.AbsolutePath;
            Console.WriteLine("{0} {1}\n{2}", context.Request.HttpMethod, path, body);
            Received.Enqueue(Tuple.Create(path, body));

            int status = 200;
            string contentType = "application/json";
            string reply;
            if (context.Request.Headers["SOAPAction"] != null)
            {
                contentType = "text/xml; charset=utf-8";
                reply = Soap(body);
                if (reply == null)
                {
                    status = 400;
                    reply = "<error>Unknown SOAP method</error>";
                }
            }
            else
            {
                try
                {
                    JToken.Parse(body);
                    reply = JsonConvert.SerializeObject(new { status = "received", path, length = body.Length });
                }
                catch (JsonException ex)
                {
                    status = 400;
                    reply = JsonConvert.SerializeObject(new { status = "rejected", message = ex.Message });
                }
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>Answers a document/literal call with the items of an object[] result; null for an unknown method.</summary>
        static string Soap(string body)
        {
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            XElement call = XDocument.Parse(body).Root.Element(soap + "Body").Elements().First();
            Func<string, string> arg = name => (string)call.Elements().FirstOrDefault(e => e.Name.LocalName == name) ?? "";
            string[] items;
            if (call.Name.LocalName == "generateOswicsApplication")
            {
                string applicationNumber = "APP" + Interlocked.Increment(ref lastApplicationNumber).ToString("D6");
                items = new[] { applicationNumber, arg("CAFNum"), "1", "Registered" };
            }
            else if (call.Name.LocalName == "PaymentPosting")
            {
                items = new[] { arg("TransactionId"), "Payment of " + arg("Amount") + " posted for application " + arg("ApplicationNum") };
            }
            else
            {
                return null;
            }
            string op = call.Name.LocalName;
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + soap + "\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body>"
                + "<" + op + "Response xmlns=\"" + call.Name.NamespaceName + "\"><" + op + "Result>"
                + string.Concat(items.Select(i => "<anyType xsi:type=\"xsd:string\">" + SecurityElement.Escape(i) + "</anyType>"))
                + "</" + op + "Result></" + op + "Response></soap:Body></soap:Envelope>";
        }
    }
}
