// Stand-in for the company's SOAP web service: answers SOAP 1.1 document/literal calls on
// 127.0.0.1, reading and writing them with XmlSerializer members mappings over the app's own
// contract types (linked from src/BralaVel/secure/bralavel/com/v2), so the messages are the ones
// the app's proxy writes and reads. Its data comes from a file (sample-data.xml by default).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;
using BralaVel.secure.bralavel.com.v2;

namespace Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            string data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-data.xml");
            using (var soap = new SoapServer(new Service(ServerData.Load(data)), port))
            {
                Console.WriteLine($"listening on {soap.Url} with {data}");
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
            return 0;
        }
    }

    /// <summary>Reads each request with the proxy's own method description and calls the service.</summary>
    public sealed class SoapServer : IDisposable
    {
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        const string Ns = "http://tempuri.org/";
        readonly HttpListener listener = new HttpListener();
        readonly Service service;
        public string Url { get; }

        public SoapServer(Service service, int port)
        {
            this.service = service;
            Url = $"http://127.0.0.1:{port}/v2/BRALAVELAuthenticatedWebServiceVersion1.asmx";
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            listener.BeginGetContext(Serve, null);
        }

        void Serve(IAsyncResult ar)
        {
            HttpListenerContext ctx;
            try { ctx = listener.EndGetContext(ar); } catch (ObjectDisposedException) { return; } catch (HttpListenerException) { return; }
            listener.BeginGetContext(Serve, null);
            string reply;
            try { reply = Answer(ctx.Request); ctx.Response.StatusCode = 200; }
            catch (Exception e)
            {
                var error = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Console.WriteLine("fault: " + error.Message);
                ctx.Response.StatusCode = 500;
                reply = $"<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"{SoapNs}\"><soap:Body><soap:Fault><faultcode>soap:Server</faultcode><faultstring>{SecurityElementEscape(error.Message)}</faultstring></soap:Fault></soap:Body></soap:Envelope>";
            }
            var bytes = Encoding.UTF8.GetBytes(reply);
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        static string SecurityElementEscape(string s) => System.Security.SecurityElement.Escape(s);

        string Answer(HttpListenerRequest request)
        {
            var doc = new XmlDocument();
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) doc.LoadXml(reader.ReadToEnd());
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("soap", SoapNs);
            var call = doc.SelectSingleNode("/soap:Envelope/soap:Body/*", ns) as XmlElement ?? throw new InvalidOperationException("no SOAP body");
            var method = typeof(BRALAVELAuthenticatedWebServiceVersion1).GetMethod(call.LocalName) ?? throw new InvalidOperationException("unknown method " + call.LocalName);
            var attrs = method.GetCustomAttributes<SoapHeaderAttribute>().ToList();

            // headers in: each a SoapHeader type with its XmlRoot in the service's namespace
            var headers = new Headers();
            foreach (XmlElement h in doc.SelectNodes("/soap:Envelope/soap:Header/*", ns))
            {
                var type = typeof(AuthenticationHeader).Assembly.GetType("BralaVel.secure.bralavel.com.v2." + h.LocalName);
                if (type != null) headers.In[type] = new XmlSerializer(type).Deserialize(new XmlNodeReader(h));
            }

            // parameters in, through the members mapping the proxy's Invoke uses
            var parameters = method.GetParameters();
            var inMembers = parameters.Select(p => new XmlReflectionMember { MemberName = p.Name, MemberType = p.ParameterType }).ToArray();
            var inMapping = new XmlReflectionImporter().ImportMembersMapping(method.Name, Ns, inMembers, true);
            var values = (object[])XmlSerializer.FromMappings(new[] { inMapping })[0].Deserialize(new XmlNodeReader(call));

            var result = typeof(Service).GetMethod(method.Name).Invoke(service, new object[] { headers }.Concat(values).ToArray());

            var sb = new StringBuilder();
            using (var w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                w.WriteStartElement("soap", "Envelope", SoapNs);
                w.WriteStartElement("soap", "Header", SoapNs);
                foreach (var a in attrs.Where(a => a.Direction == SoapHeaderDirection.Out))
                {
                    var type = typeof(BRALAVELAuthenticatedWebServiceVersion1).GetProperty(a.MemberName).PropertyType;
                    if (headers.Out.TryGetValue(type, out var value)) new XmlSerializer(type).Serialize(w, value);
                }
                w.WriteEndElement();
                w.WriteStartElement("soap", "Body", SoapNs);
                var outMembers = method.ReturnType == typeof(void) ? new XmlReflectionMember[0]
                    : new[] { new XmlReflectionMember { MemberName = method.Name + "Result", MemberType = method.ReturnType } };
                var outMapping = new XmlReflectionImporter().ImportMembersMapping(method.Name + "Response", Ns, outMembers, true);
                XmlSerializer.FromMappings(new[] { outMapping })[0].Serialize(w, method.ReturnType == typeof(void) ? new object[0] : new[] { result });
                w.WriteEndElement();
                w.WriteEndElement();
            }
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + sb;
        }

        public void Dispose() => listener.Close();
    }

    /// <summary>The SOAP headers of one call: those the device sent, and those the answer carries.</summary>
    public class Headers
    {
        public readonly System.Collections.Generic.Dictionary<Type, object> In = new System.Collections.Generic.Dictionary<Type, object>();
        public readonly System.Collections.Generic.Dictionary<Type, object> Out = new System.Collections.Generic.Dictionary<Type, object>();
        public T Get<T>() where T : class => In.TryGetValue(typeof(T), out var v) ? (T)v : null;
        public void Set<T>(T value) => Out[typeof(T)] = value;
    }
}
