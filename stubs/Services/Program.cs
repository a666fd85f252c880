// Stand-in for the outside web services the SRM calls (OA/BPM push and revoke, Qichacha company lookup, U8 ERP sales orders); not part of the product.
// Usage: Services <port> <folder>. Each handler checks what it is sent, keeps it in <folder>/received, and answers success or the error.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

int port = args.Length > 0 ? int.Parse(args[0]) : 8090;
string folder = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "alvizo-services");
string received = Path.Combine(folder, "received");
Directory.CreateDirectory(received);
string companies = Path.Combine(AppContext.BaseDirectory, "companies.json");
int counter = 0;

// One handler per path: (request body or query, answer).
var handlers = new Dictionary<string, Func<HttpListenerRequest, string, JsonObject>>
{
    // OA/BPM: a push names its document and the record (code, name); answers the OA request id.
    ["/oa/push"] = (req, body) =>
    {
        var o = JsonNode.Parse(body) as JsonObject;
        if (o == null || string.IsNullOrWhiteSpace((string)o["document"]) || string.IsNullOrWhiteSpace((string)o["code"]))
            return new JsonObject { ["success"] = false, ["message"] = "推送内容缺少单据类型或编号" };
        if (string.IsNullOrWhiteSpace((string)o["name"]))
            return new JsonObject { ["success"] = false, ["message"] = "推送内容缺少名称" };
        return new JsonObject { ["success"] = true, ["requestid"] = "OA" + DateTime.Now.ToString("yyyyMMddHHmmss") + Interlocked.Increment(ref counter) };
    },
    // OA/BPM: a revoke names the document and the OA request id.
    ["/oa/revoke"] = (req, body) =>
    {
        var o = JsonNode.Parse(body) as JsonObject;
        if (o == null || string.IsNullOrWhiteSpace((string)o["document"]) || string.IsNullOrWhiteSpace((string)o["requestid"]))
            return new JsonObject { ["success"] = false, ["message"] = "撤销内容缺少单据类型或OA流程号" };
        return new JsonObject { ["success"] = true, ["message"] = "已撤销" };
    },
    // Qichacha: GET ?keyword=company name, answered from companies.json (Status 200 with Result, or 201 when not found).
    ["/qcc"] = (req, body) =>
    {
        string name = req.QueryString["keyword"] ?? "";
        foreach (var c in JsonNode.Parse(File.ReadAllText(companies)).AsArray())
            if ((string)c["Name"] == name)
                return new JsonObject { ["Status"] = "200", ["Message"] = "查询成功", ["Result"] = c.DeepClone() };
        return new JsonObject { ["Status"] = "201", ["Message"] = "查询无结果" };
    },
};

// U8 ERP (SOAP, basicHttpBinding): InsertRd32(SO_SOMain[] list) creates (isDel false) or deletes (isDel true) sales orders;
// each order must have a code, a customer and lines. Answers Result {IsSuccess, MESSAGE}.
string U8InsertRd32(string body)
{
    XNamespace dc = "http://schemas.datacontract.org/2004/07/U8ERP5";
    string error = null;
    int count = 0;
    foreach (var so in XDocument.Parse(body).Descendants(dc + "SO_SOMain"))
    {
        string code = (string)so.Element(dc + "cSOCode");
        if (string.IsNullOrWhiteSpace(code))
            error = "销售订单号不能为空";
        else if (string.IsNullOrWhiteSpace((string)so.Element(dc + "cCusCode")))
            error = "销售订单" + code + "没有客户";
        else if (!(so.Element(dc + "bodyList")?.Elements(dc + "SO_SODetails").Any() ?? false))
            error = "销售订单" + code + "没有明细";
        if (error != null)
            break;
        count++;
    }
    var result = new XElement(XName.Get("InsertRd32Result", "http://tempuri.org/"), new XAttribute(XNamespace.Xmlns + "a", dc.NamespaceName),
        new XElement(dc + "IsSuccess", error == null ? "true" : "false"), new XElement(dc + "MESSAGE", error ?? $"已处理{count}张销售订单"));
    XNamespace env = "http://schemas.xmlsoap.org/soap/envelope/";
    return new XElement(env + "Envelope", new XAttribute(XNamespace.Xmlns + "s", env.NamespaceName),
        new XElement(env + "Body", new XElement(XName.Get("InsertRd32Response", "http://tempuri.org/"), result))).ToString(SaveOptions.DisableFormatting);
}

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"services stand-in on 127.0.0.1:{port}, keeping requests in {received}");
while (true)
{
    var ctx = listener.GetContext();
    JsonObject answer;
    int status = 200;
    try
    {
        string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
        string path = ctx.Request.Url.AbsolutePath;
        File.WriteAllText(Path.Combine(received, $"{DateTime.Now:yyyyMMddHHmmssfff}-{Interlocked.Increment(ref counter)}{path.Replace('/', '-')}.txt"),
            ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery + "\n" + body);
        if (path == "/U8ERP5.svc")
        {
            byte[] xml = Encoding.UTF8.GetBytes(U8InsertRd32(body));
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.OutputStream.Write(xml);
            ctx.Response.Close();
            continue;
        }
        if (handlers.TryGetValue(path, out var handler))
            answer = handler(ctx.Request, body);
        else
        {
            status = 404;
            answer = new JsonObject { ["success"] = false, ["message"] = "no handler for " + path };
        }
    }
    catch (Exception ex)
    {
        status = 400;
        answer = new JsonObject { ["success"] = false, ["message"] = ex.Message };
    }
    byte[] bytes = Encoding.UTF8.GetBytes(answer.ToJsonString(new System.Text.Json.JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
    ctx.Response.StatusCode = status;
    ctx.Response.ContentType = "application/json; charset=utf-8";
    ctx.Response.OutputStream.Write(bytes);
    ctx.Response.Close();
}
