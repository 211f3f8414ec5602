// Stand-in for the vendor's cloud server and an e-IoT device, which can't be had here: answers the
// app's requests on loopback from the DataSet in data.xml, keeps its updates in memory, and answers
// the device's discovery request. Where the real server would run code on the devices, it echoes it.
using System.Data;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace jalsaVio.Server;

public sealed class EIoTServer : IDisposable
{
    public const string ServerUrl = "http://127.0.0.1:5080/";
    public const string DeviceUrl = "http://127.0.0.1:80/";

    static readonly Dictionary<string, string[]> UpdatedFields = new()
    {
        ["Controllers"] = new[] { "Comments", "InterValA", "InterValD", "InterValP", "InterValR" },
        ["Sensors"] = new[] { "Comments", "Filter", "Alarm" },
        ["Relays"] = new[] { "Comments", "Clickable", "OnClick" },
    };

    readonly HttpListener listener = new();

    DataSet Data { get; } = new();

    public EIoTServer(string dataFile)
    {
        Data.ReadXml(dataFile);
        listener.Prefixes.Add(ServerUrl);
        listener.Prefixes.Add(DeviceUrl);
    }

    public void Start()
    {
        listener.Start();
        Task.Run(Listen);
    }

    public void Dispose() => listener.Close();

    async Task Listen()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception) when (!listener.IsListening)
            {
                return;
            }
            string? answer;
            lock (Data)
            {
                answer = Answer(context.Request);
            }
            context.Response.StatusCode = answer == null ? 404 : 200;
            byte[] body = Encoding.UTF8.GetBytes(answer ?? "Not found");
            context.Response.ContentType = "text/plain; charset=utf-8";
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        }
    }

    string? Answer(HttpListenerRequest request)
    {
        var query = request.QueryString;
        string path = request.Url!.AbsolutePath.ToLowerInvariant();
        if (request.Url.Port != new Uri(ServerUrl).Port)
        {
            return path == "/command" && query["e-iot"] == "true" ? "cmd=e-iot/true" : null;
        }
        return path switch
        {
            "/getmethod.aspx" => Method(query["c"] ?? "", query["f"] ?? "", Values(query["p"] ?? "")),
            "/getshortcut.aspx" => Rows("Shortcuts", "Shortcut", query["s"] ?? "", query["a"] ?? "").FirstOrDefault()?["Value"].ToString() ?? "</False>",
            "/executecode.aspx" => "executed: " + Decode(query["code"] ?? ""),
            _ => null,
        };
    }

    /// <summary>The values of p, sent as [v1][v2]...</summary>
    static string[] Values(string p) => Regex.Matches(p, @"\[([^\]]*)\]").Select(match => match.Groups[1].Value).ToArray();

    /// <summary>Undoes the client's encoding of code: "~`" for "/", "~" for "&lt;", "`" for "&amp;".</summary>
    static string Decode(string code) => code.Replace("~`", "/").Replace("~", "<").Replace("`", "&");

    string? Method(string table, string method, string[] values)
    {
        switch (table, method)
        {
            case ("Accounts", "Read"):
                List<DataRow> account = Rows("Accounts", "User", values[0], null);
                return account.Count == 0 ? new DataSet().GetXml() : Answer("Fields", "Accounts", account, "PassW", "Application", "AccountType");
            case ("FilPin", "Read"):
                return Answer("Fields", "FilPin", Rows("FilPin", "id", values[0], values[1]), "id", "name");
            case ("Controllers", "ReadZoomBlock"):
                return Answer("Result", "Controllers", Rows("Controllers", "Block", values[0], values[1]));
            case ("Sensors" or "Relays", "ReadZoomController"):
                return Answer("Result", table, Rows(table, "Controller", values[0], values[1]));
            case ("Controllers" or "Sensors" or "Relays", "UpdateParams"):
                DataRow? row = Rows(table, "id", values[1], values[0]).FirstOrDefault();
                if (row == null)
                {
                    return "</False>";
                }
                string[] fields = UpdatedFields[table];
                for (int i = 0; i < fields.Length; i++)
                {
                    row[fields[i]] = fields[i] is "Alarm" or "OnClick" ? Decode(values[i + 2]) : values[i + 2];
                }
                return "True";
            default:
                return null;
        }
    }

    /// <summary>The rows of table whose key column holds key, of that application where one is given.</summary>
    public List<DataRow> Rows(string table, string column, string key, string? application) =>
        Data.Tables[table]!.Rows.Cast<DataRow>()
            .Where(row => row[column].ToString() == key && (application == null || row["Application"].ToString() == application))
            .ToList();

    /// <summary>These rows of the source table as DataSet XML with its schema, in a table of that name with these columns (all where none are named).</summary>
    string Answer(string tableName, string source, List<DataRow> rows, params string[] columns)
    {
        DataTable table = Data.Tables[source]!.Clone();
        rows.ForEach(table.ImportRow);
        var answer = new DataSet();
        answer.Tables.Add(columns.Length > 0 ? table.DefaultView.ToTable(tableName, false, columns) : table.DefaultView.ToTable(tableName));
        var xml = new StringWriter();
        answer.WriteXml(xml, XmlWriteMode.WriteSchema);
        return xml.ToString();
    }
}
