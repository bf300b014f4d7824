// Stand-in for the XML-RPC.NET library (CookComputing.XmlRpc): XML-RPC over HTTP for a listener
// service. A methodCall is parsed and handed to the [XmlRpcMethod] of that name with its
// parameters: int, double, string, boolean, base64, struct (as an XmlRpcStruct) and array (typed,
// e.g. int[], when its elements share a type). The answer is written back, or a fault for an
// unknown method or a call that throws.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace CookComputing.XmlRpc
{
    public class XmlRpcStruct : Hashtable
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class XmlRpcMethodAttribute : Attribute
    {
        public XmlRpcMethodAttribute(string method)
        {
            Method = method;
        }

        public string Method { get; private set; }
    }

    public class XmlRpcFaultException : Exception
    {
        public XmlRpcFaultException(int faultCode, string faultString) : base(faultString)
        {
            FaultCode = faultCode;
        }

        public int FaultCode { get; private set; }
    }

    public abstract class XmlRpcListenerService
    {
        public void ProcessRequest(HttpListenerContext requestContext)
        {
            string response;
            try
            {
                XElement call = XDocument.Load(requestContext.Request.InputStream).Root;
                string name = (string)call.Element("methodName");
                MethodInfo method = GetType().GetMethods().FirstOrDefault(m => m.GetCustomAttributes(typeof(XmlRpcMethodAttribute), true).Cast<XmlRpcMethodAttribute>().Any(a => a.Method == name));
                if (method == null)
                {
                    throw new XmlRpcFaultException(-32601, "Method not found: " + name);
                }
                object[] args = (call.Element("params")?.Elements("param") ?? Enumerable.Empty<XElement>()).Select(p => Parse(p.Element("value"))).ToArray();
                object result;
                try
                {
                    result = method.Invoke(this, args);
                }
                catch (TargetInvocationException ex)
                {
                    throw new XmlRpcFaultException(-32500, ex.InnerException.Message);
                }
                catch (Exception ex) when (ex is ArgumentException || ex is TargetParameterCountException)
                {
                    throw new XmlRpcFaultException(-32602, ex.Message);
                }
                response = new XElement("methodResponse", new XElement("params", new XElement("param", Write(result)))).ToString(SaveOptions.DisableFormatting);
            }
            catch (Exception ex)
            {
                int code = (ex as XmlRpcFaultException)?.FaultCode ?? -32700;
                var fault = new XmlRpcStruct { { "faultCode", code }, { "faultString", ex.Message } };
                response = new XElement("methodResponse", new XElement("fault", Write(fault))).ToString(SaveOptions.DisableFormatting);
            }
            byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?>\n" + response);
            requestContext.Response.ContentType = "text/xml";
            requestContext.Response.ContentLength64 = body.Length;
            requestContext.Response.OutputStream.Write(body, 0, body.Length);
            requestContext.Response.OutputStream.Close();
        }

        /// <summary>
        /// The value of an XML-RPC value element; one with no type element is a string.
        /// </summary>
        public static object Parse(XElement value)
        {
            XElement typed = value.Elements().FirstOrDefault();
            if (typed == null)
            {
                return value.Value;
            }
            string text = typed.Value;
            switch (typed.Name.LocalName)
            {
                case "i4":
                case "int":
                    return int.Parse(text.Trim(), CultureInfo.InvariantCulture);
                case "double":
                    return double.Parse(text.Trim(), CultureInfo.InvariantCulture);
                case "boolean":
                    return text.Trim() == "1";
                case "string":
                    return text;
                case "base64":
                    return Convert.FromBase64String(text.Trim());
                case "dateTime.iso8601":
                    return DateTime.ParseExact(text.Trim(), "yyyyMMdd'T'HH':'mm':'ss", CultureInfo.InvariantCulture);
                case "struct":
                    var members = new XmlRpcStruct();
                    foreach (XElement member in typed.Elements("member"))
                    {
                        members[(string)member.Element("name")] = Parse(member.Element("value"));
                    }
                    return members;
                case "array":
                    object[] items = typed.Element("data").Elements("value").Select(Parse).ToArray();
                    // The element type comes from the parsed items, not from the target method's
                    // parameter type as in XML-RPC.NET. An empty array or one with mixed item
                    // types therefore stays object[]. If that does not match the parameter, Invoke
                    // throws ArgumentException, which becomes fault -32602.
                    Type type = items.Length > 0 ? items[0].GetType() : typeof(object);
                    if (items.Any(i => i.GetType() != type))
                    {
                        return items;
                    }
                    Array array = Array.CreateInstance(type, items.Length);
                    Array.Copy(items, array, items.Length);
                    return array;
                default:
                    throw new XmlRpcFaultException(-32600, "Unknown value type: " + typed.Name.LocalName);
            }
        }

        /// <summary>
        /// An XML-RPC value element for the value; unsigned numbers that fit are ints, others
        /// doubles, and null is an empty string.
        /// </summary>
        public static XElement Write(object value)
        {
            object content;
            switch (value)
            {
                case null:
                    content = new XElement("string", "");
                    break;
                case string text:
                    content = new XElement("string", text);
                    break;
                case bool flag:
                    content = new XElement("boolean", flag ? "1" : "0");
                    break;
                case int _:
                case short _:
                case ushort _:
                case byte _:
                    content = new XElement("i4", Convert.ToInt32(value));
                    break;
                case uint number when number <= int.MaxValue:
                    content = new XElement("i4", (int)number);
                    break;
                case uint _:
                case float _:
                case double _:
                    content = new XElement("double", Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
                    break;
                case DateTime date:
                    content = new XElement("dateTime.iso8601", date.ToString("yyyyMMdd'T'HH':'mm':'ss", CultureInfo.InvariantCulture));
                    break;
                case byte[] bytes:
                    content = new XElement("base64", Convert.ToBase64String(bytes));
                    break;
                case IDictionary members:
                    content = new XElement("struct", members.Keys.Cast<object>().Select(k =>
                        new XElement("member", new XElement("name", k.ToString()), Write(members[k]))));
                    break;
                case IEnumerable items:
                    content = new XElement("array", new XElement("data", items.Cast<object>().Select(Write)));
                    break;
                default:
                    // Any other value, such as a long or decimal, is written as its ToString text
                    // here. XML-RPC.NET instead writes a class or struct as an XML-RPC struct of
                    // its public members.
                    content = new XElement("string", value.ToString());
                    break;
            }
            return new XElement("value", content);
        }
    }
}
