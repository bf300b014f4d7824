/*
 * Builds XML-RPC request documents by hand and posts them to the client's RPC port, using
 * XmlRpcListenerService both to write parameter values and to parse the answer.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using ClientPlatform.Network_XMLRPC;
using CookComputing.XmlRpc;

namespace CalClient.Tests
{
    /// <summary>
    /// Sends XML-RPC calls over HTTP to the client on this machine.
    /// </summary>
    public static class XmlRpcClient
    {
        /// <summary>
        /// A fault answer becomes an XmlRpcFaultException with code 0 and the fault element's XML
        /// as its text. Otherwise only the first param's value is returned.
        /// </summary>
        public static object Call(string method, params object[] parameters)
        {
            var call = new XElement("methodCall", new XElement("methodName", method),
                new XElement("params", parameters.Select(p => new XElement("param", XmlRpcListenerService.Write(p)))));
            // The request goes to the loopback address on ClientPorts.RPC_PORT. The body is
            // written and its writer closed before GetResponse.
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + ClientPorts.RPC_PORT + "/");
            request.Method = "POST";
            request.ContentType = "text/xml";
            using (var body = new StreamWriter(request.GetRequestStream()))
            {
                body.Write(call.ToString());
            }
            using (var response = request.GetResponse())
            {
                XElement answer = XDocument.Load(response.GetResponseStream()).Root;
                if (answer.Element("fault") != null)
                {
                    throw new XmlRpcFaultException(0, answer.Element("fault").ToString());
                }
                return XmlRpcListenerService.Parse(answer.Element("params").Element("param").Element("value"));
            }
        }

        /// <summary>
        /// members alternate key and value, so Request("Set", "Red_Lut", x) gives { Request: "Set",
        /// Red_Lut: x }. An odd count throws when members[i + 1] runs past the end.
        /// </summary>
        public static XmlRpcStruct Request(string request, params object[] members)
        {
            var parameters = new XmlRpcStruct { { "Request", request } };
            for (int i = 0; i < members.Length; i += 2)
            {
                parameters[members[i]] = members[i + 1];
            }
            return parameters;
        }
    }
}
