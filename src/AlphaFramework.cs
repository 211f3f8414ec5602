/*
 * Client-side helpers that call a remote server through HTTP query strings and keep small settings
 * as text files in the user's documents folder. Most server calls build a URL from the base
 * address read by Server and pass it to AlphaFramework.HttpGet. HttpGet blocks the caller while a
 * background thread fetches the body, then either returns the raw text or lets
 * dataLayer.GetDataSet parse it as XML into a DataSet. Identifiers may carry an application id in
 * braces, such as "dev{app}": ExtractSubsets pulls it out before a request, and the zoom read
 * methods append it back to returned ids so the value can be passed to Update again. Local records
 * are whole files named after a record key, and most file and network failures are swallowed and
 * turned into empty strings, empty data sets or default objects. Device helpers for pinging a
 * subnet, finding the local IPv4 address and reading geolocation sit alongside.
 */
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.ApplicationModel.Communication;
using System.Net.Http.Json;
using System.Data;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Net.Http;

namespace jalsaVio
{
    /// <summary>
    /// Outer container; the nested types reach one another through this name, as in new
    /// BusinessObjects.dataLayer().
    /// </summary>
    class BusinessObjects
    {
        /// <summary>
        /// Stateless helper: every caller creates a fresh instance, so calls share nothing except
        /// the locals captured inside HttpGet.
        /// </summary>
        internal class AlphaFramework
        {

            /// <summary>
            /// Synchronous wrapper over HttpGetAsync. It starts the request on a new thread and
            /// polls content every 10 ms for up to 1000 rounds, so the caller waits roughly 10
            /// seconds at most. The result is the trimmed body, "&lt;/False&gt;" for a failed
            /// status or exception, or "" when nothing non-empty arrives in time, which also
            /// happens when the server sends an empty body.
            /// </summary>
            public string HttpGet(string url)
            {
                // Counts polling rounds; 1000 rounds of 10 ms bound the wait.
                int m = 0;
                // Written by the worker thread's lambda and read by the loop below; an empty
                // string means the request is still pending.
                string content = "";
                try
                {
                    // The async lambda sets content only after the awaited request completes. The
                    // thread itself ends at the first await, so the polling loop, not a Join, is
                    // what waits for the result.
                    Thread thread = new Thread(async () => {
                        content = await HttpGetAsync(url);
                    });
                    thread.Start();
                }
                catch
                {
                    // Reached only if creating or starting the thread throws; the non-empty value
                    // ends the loop after its first round.
                    content = "</error>";
                }
                // The do-while always sleeps at least once, even when content is already set.
                do
                {
                        m++;
                        Thread.Sleep(10);
                } while (content.Length == 0 && m < 1000);
                return content;
            }

            /// <summary>
            /// Performs one GET with a fresh HttpClient and maps every outcome to a string: the
            /// body after ClearContent on a 2xx status, otherwise the literal "&lt;/False&gt;",
            /// which the shortcut readers compare against case-insensitively.
            /// </summary>
            async Task<string> HttpGetAsync(string url)
            {
                try
                {
                    using HttpClient client = new HttpClient();

                    // Realizar la solicitud GET
                    using HttpResponseMessage response = await client.GetAsync(url);

                    // Leer el contenido de la respuesta
                    if (response.IsSuccessStatusCode)
                    {
                        string responseContent = await response.Content.ReadAsStringAsync();
                        // Cuts the body at the end-of-data marker, so any text after it is
                        // dropped.
                        return ClearContent(responseContent);
                    }
                    else
                    {
                        return "</False>";
                    }
                }
                catch
                {
                    // Network errors, invalid URLs and timeouts all end here and look the same as
                    // a non-success status.
                    return "</False>";
                }
            }

            /// <summary>
            /// Truncates content at the first occurrence of an end-of-data marker, checking three
            /// spellings in turn; each check works on the already shortened text. Example:
            /// "abc&lt;/endOfData&gt;xyz" is cut to "abc" by the first test, while
            /// "abc/endOfData&gt;" is cut only by the second. Text without any marker comes back
            /// unchanged.
            /// </summary>
            string ClearContent(string content)
            {
                try
                {
                    if (content.IndexOf("</endOfData>") > -1)
                    {
                        content = content.Substring(0, content.IndexOf("</endOfData>"));
                    }
                    if (content.IndexOf("/endOfData>") > -1)
                    {
                        content = content.Substring(0, content.IndexOf("/endOfData>"));
                    }
                    if (content.IndexOf("<endOfData>") > -1)
                    {
                        content = content.Substring(0, content.IndexOf("<endOfData>"));
                    }
                }
                catch { }
                return content;
            }

            /// <summary>
            /// Returns the text between each open delimiter and the next close delimiter after it,
            /// scanning left to right without nesting. Example: "dev{app}" gives ["app"], and
            /// "a{x}b{y}" gives ["x","y"]. Scanning stops at the first open that has no close after
            /// it, and further open markers inside a match are deleted, so "{a{b}" yields ["ab"].
            /// </summary>
            public List<string> ExtractSubsets(string inputString, string open = "{", string close = "}")
            {
                List<string> subsets = new List<string>();
                int startIndex = 0;
                while (startIndex < inputString.Length)
                {
                    int openingIndex = inputString.IndexOf(open, startIndex);

                    if (openingIndex < 0)
                        break;

                    int closingIndex = inputString.IndexOf(close, openingIndex);

                    if (closingIndex < 0)
                        break;

                    // Length covers both delimiters when they are single characters, e.g. open at
                    // 3 and close at 7 give length 5.
                    int length = closingIndex - openingIndex + 1;

                    string subset = inputString.Substring(openingIndex, length).Replace(open, "").Replace(close, "");

                    subsets.Add(subset);

                    // Resumes after the close so the next search cannot reuse the same delimiter.
                    startIndex = closingIndex + 1;
                }
                return subsets;
            }



            /// <summary>
            /// Opens the platform email composer with fixed recipients and subject. Because it is
            /// async void, callers cannot await it, and any failure from ComposeAsync is swallowed.
            /// </summary>
            public async void sendEmail()
            {
                EmailMessage emailMessage = new EmailMessage
                {
                    Subject = "e-IoT App send this email",
                    Body = "",
                    To = new List<string> { "info@vendor.example" }, // Destinatario del correo
                    Cc = new List<string> { "contact@developer.example" }, // Copia al destinatario
                    Bcc = new List<string>() // Sin destinatario de copia oculta
                };
                try
                {
                    await Email.ComposeAsync(emailMessage);
                }
                catch { }
            }

            /// <summary>
            /// Probes hosts str+s through str+e, where str is a network prefix such as
            /// "192.168.1.". Both bounds are first clamped into 1..254, so s=0, e=300 scans .1 to
            /// .254, and s greater than e scans nothing. Each host that answers a ping gets a
            /// reverse DNS name and an HTTP probe, and hosts are tried one after another, so every
            /// reachable host can add up to about 10 seconds.
            /// </summary>
            public List<string> ScanNetwork(string str, int s = 1, int e = 254)
            {
                if (s < 1) { s = 1; }
                if (e < 1) { e = 1; }
                if (s > 254) { s = 254; }
                if (e > 254) { e = 254; }
                List<string> devices = new List<string>();
                try
                {
                    // The inclusive upper bound via e+1 makes host e part of the scan.
                    for (int i = s; i < e + 1; i++)
                    {
                        string ip = str + i.ToString();

                        if (IsReachable(ip))
                        {
                            try
                            {
                                // Reverse lookup throws for hosts it cannot resolve; the catch
                                // below then records the bare address.
                                string name = Dns.GetHostEntry(ip).HostName;
                                // A timed-out or failed probe returns "" or "</False>" instead of
                                // throwing, and falls to the plain "ip name" entry.
                                if (HttpGet("http://" + ip + "/command?e-iot=true").Equals("cmd=e-iot/true"))
                                {
                                    devices.Add(ip + " " + name + " (e-IoT.eu)");
                                }
                                else
                                {
                                    devices.Add(ip + " " + name);
                                }
                            }
                            catch
                            {
                                devices.Add(ip);
                            }
                        }
                    }
                }
                catch { }
                return devices;
            }

            /// <summary>
            /// Sends one ICMP echo with a 10 ms timeout, TTL 128 and a five-byte ASCII payload.
            /// Only a Success status counts, so hosts slower than 10 ms are treated as unreachable,
            /// and any exception, such as an unparsable address, returns false.
            /// </summary>
            public bool IsReachable(string ip)
            {
                try
                {

                    using Ping ping = new Ping();
                    PingOptions options = new PingOptions();

                    options.Ttl = 128;
                    string data = "e-IoT";
                    byte[] bdata = Encoding.ASCII.GetBytes(data);
                    int waitTime = 10;
                    PingReply reply = ping.Send(ip, waitTime, bdata, options);

                    if (reply.Status == IPStatus.Success) { return true; } else { return false; }
                }
                catch
                {
                    return false;
                }
            }

            /// <summary>
            /// Returns the first IPv4 address resolved for the local host name, in resolver order.
            /// When none exists, callers get the fixed fallback message rather than null and must
            /// test for that text.
            /// </summary>
            public string GetIPAddress()
            {
                IPAddress[] addresses = Dns.GetHostAddresses(Dns.GetHostName());

                foreach (IPAddress ipAddress in addresses)
                {
                    if (ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        return ipAddress.ToString();
                    }
                }
                return "No IP Address found";
            }

            /// <summary>
            /// Asks the platform for one location reading. It returns (0, 0, 0) when none is
            /// available and maps a missing altitude to 0; permission or feature errors from
            /// GetLocationAsync are not caught here and reach the caller.
            /// </summary>
            public async Task<(double, double, double)> GetLocation()
            {
                Microsoft.Maui.Devices.Sensors.Location location = await Geolocation.GetLocationAsync();
                if (location == null) { return (0, 0, 0); }
                int m = 0;
                do
                {
                    m++;
                    Thread.Sleep(10);
                    if (location.Latitude != 0 || location.Longitude != 0)
                    {
                        break;
                    }
                } while (location.Altitude == 0 && m < 1000);
                return (location.Latitude, location.Longitude, location.Altitude ?? 0);
            }

            /// <summary>
            /// Holds the server base address in the "server" record. Every URL builder appends a
            /// page name directly to it, so a stored value needs its trailing slash.
            /// </summary>
            public class Server
            {
                string recid = "server";
                public string Read()
                {
                    var fileContent = new BusinessObjects.dataLayer().Read(recid);
                    var fileUrl = "http://api.vendor.example/";

                    // Empty or whitespace-only storage, including a missing file, falls back to
                    // the built-in default base address.
                    if (fileContent.Trim().Length == 0) { fileContent = fileUrl; }

                    return fileContent;
                }

                /// <summary>
                /// Overwrites the stored base address; Read picks it up on the next call because
                /// nothing is cached.
                /// </summary>
                public void Save(string state)
                {
                    
                    new BusinessObjects.dataLayer().Save(state, recid);
                }
            }

            /// <summary>
            /// Minimal string-based tag helpers for plain tags without attributes or namespaces.
            /// </summary>
            public class XmlData
            {
                /// <summary>
                /// Counts opening tags of exactly the form &lt;Element&gt;. Element is inserted
                /// into a regular expression unescaped, and tags with attributes are not counted:
                /// "&lt;a&gt;1&lt;/a&gt;&lt;a x='y'&gt;2&lt;/a&gt;" with Element "a" gives 1.
                /// </summary>
                public int Count(string xml, string Element)
                {
                    string pattern = @"<@Element>".Replace("@Element", Element);
                    return Regex.Matches(xml, pattern).Count;
                }

                /// <summary>
                /// Returns the Index-th element by repeatedly taking the span from the first
                /// &lt;Element&gt; to the first &lt;/Element&gt; and deleting that span from the
                /// working copy. Example: "&lt;a&gt;1&lt;/a&gt;&lt;a&gt;2&lt;/a&gt;" with Index 1
                /// first removes "&lt;a&gt;1&lt;/a&gt;", then takes "&lt;a&gt;2&lt;/a&gt;" and,
                /// with noTags, returns "2". Replace removes every identical copy, so identical
                /// elements are consumed together, and a missing tag makes Substring throw to the
                /// caller.
                /// </summary>
                public string GetElement(string xml, string Element, int Index = 0, bool noTags = true)
                {
                    string pseudolistado = ""; 
                    for (int i = 0; i <= Index; i++) {
                        int _producto1 = xml.IndexOf("<@Element>".Replace("@Element", Element));
                        int _producto2 = xml.IndexOf("</@Element>".Replace("@Element", Element));
                        // Turns the closing tag's start into a span length; the three extra
                        // characters are "</" and ">". Example: open at 0 and close at 4 with
                        // Element "a" give 4+1+3-0 = 8, the length of "<a>1</a>".
                        _producto2 = _producto2+Element.Length+3 - _producto1;
                        pseudolistado = xml.Substring(_producto1, _producto2);
                        xml = xml.Replace(pseudolistado, "");
                    }
                    xml = pseudolistado;
                    if (noTags) {
                        xml = xml.Replace("<@Element>".Replace("@Element", Element), "");
                        xml = xml.Replace("</@Element>".Replace("@Element", Element), "");
                    }
                    
                    return xml;
                }
            }

            /// <summary>
            /// Sends a code string to the server's execute page and returns the raw reply. The text
            /// is escaped as one query value, so characters such as &amp; and = stay inside it.
            /// </summary>
            public class Code
            {
                public string Execute(string Code)
                {
                    var Host = new BusinessObjects.AlphaFramework.Server().Read();
                    var URL = Host + "executecode.aspx?"+
                                     "code=" + Uri.EscapeDataString(Code);
                    var AF = new BusinessObjects.AlphaFramework();
                    return AF.HttpGet(URL);
                }
            }
        }

        /// <summary>
        /// Typed wrappers for server calls and locally stored records; the nested classes are
        /// created per call and hold at most a record key.
        /// </summary>
        internal class BO
        {
            /// <summary>
            /// Builds a generic server call URL: the object, method, types, values and fields
            /// arguments fill c, f, t, p and fs in that order. Types and values are bracketed lists
            /// such as "[string][string]" and "[b1][app]". Each argument is escaped before
            /// substitution, which also turns any '@' in it into %40, so later Replace calls cannot
            /// match text from an earlier argument.
            /// </summary>
            public string URL(string object_, string method, string types, string values, string fields)
            {
                return (new BusinessObjects.AlphaFramework.Server().Read() + "getmethod.aspx?" +
                        "d=AutomationClassLibrary.BusinessObjects&" +
                        "c=@object&f=@method&t=@types&p=@values&fs=@fields").
                        Replace("@object", Uri.EscapeDataString(object_)).
                        Replace("@method", Uri.EscapeDataString(method)).
                        Replace("@types", Uri.EscapeDataString(types)).
                        Replace("@values", Uri.EscapeDataString(values)).
                        Replace("@fields", Uri.EscapeDataString(fields));
            }

            /// <summary>
            /// Fetches the dashboard stored under a shortcut code. The code gets a "URL-" prefix,
            /// the stored application id is appended, and a "&lt;/False&gt;" reply in any letter
            /// case becomes "". A timeout also yields "", so callers cannot tell a missing shortcut
            /// from an unreachable server.
            /// </summary>
            public string ReadDashboardFromShortcut(string shortcut)
            {
                var Response = "";
                try
                {
                    // This is a containment test, not a prefix test: "xURL-1" is left as is, while
                    // "42" becomes "URL-42".
                    if (shortcut.IndexOf("URL-") == -1) { shortcut = "URL-" + shortcut; }
                        
                    var URL_ = "getshortcut.aspx?" +
                               "s=@shortcut";
                    URL_ = URL_.Replace("@shortcut", Uri.EscapeDataString(shortcut));

                    var applicationId = new BusinessObjects.BO.ApplicationID().Read();
                    if (applicationId.Length > -1) { URL_ = URL_ + "&a=@a".Replace("@a", Uri.EscapeDataString(applicationId)); }

                    var R = new BusinessObjects.AlphaFramework();
                    Response = R.HttpGet(new BusinessObjects.AlphaFramework.Server().Read()+URL_);
                    if (Response.ToLower() == "</false>") { Response = ""; }
                }
                catch {
                    Response = ""; 
                }
                return Response;
            }

            /// <summary>
            /// Same flow as ReadDashboardFromShortcut, but with the "BLO-" prefix; otherwise the
            /// reply text is returned unchanged.
            /// </summary>
            public string ReadBlockFromShortcut(string shortcut)
            {
                var Response = "";
                try
                {
                    // As above, "7" becomes "BLO-7", and any code already containing "BLO-" is
                    // sent as is.
                    if (shortcut.IndexOf("BLO-") == -1) { shortcut = "BLO-" + shortcut; }

                    var URL_ = "getshortcut.aspx?" +
                               "s=@shortcut";
                    URL_ = URL_.Replace("@shortcut", Uri.EscapeDataString(shortcut));

                    var applicationId = new BusinessObjects.BO.ApplicationID().Read();
                    if (applicationId.Length > -1) { URL_ = URL_ + "&a=@a".Replace("@a", Uri.EscapeDataString(applicationId)); }

                    var R = new BusinessObjects.AlphaFramework();
                    Response = R.HttpGet(new BusinessObjects.AlphaFramework.Server().Read() + URL_);
                    if (Response.ToLower() == "</false>") { Response = ""; }
                }
                catch
                {
                    Response = "";
                }
                return Response;
            }
            /// <summary>
            /// Supplies a fixed blog page address; no storage or network access is involved.
            /// </summary>
            public class Blog
            {
                public string ReadUrl()
                {
                    return ("https://www.vendor.example/blog.aspx?Mobile=Mobile");
                }
            }
            /// <summary>
            /// Keeps a list of links as DataSet XML in the "zoomURL" record. Save appends a row,
            /// Delete removes one by position, and Read and ReadZoom load the whole list on each
            /// call.
            /// </summary>
            public class ZoomURL
            {
                /// <summary>
                /// Plain field holder; a default instance (id 0, type 0, null strings) is what Read
                /// returns when nothing matches.
                /// </summary>
                public class URLItem
                {
                    public int id;
                    public int type;
                    public string description;
                    public string url;
                }

                string recid = "zoomURL";

                /// <summary>
                /// Loads the stored XML and copies the row at position index. An index outside the
                /// rows leaves rec at its defaults, and a missing or unparsable record throws
                /// inside the try and yields a fresh default item.
                /// </summary>
                public URLItem Read(int index)
                {
                    try
                    {
                        DataSet Form = new DataSet("Rec");
                        Form.ReadXml(new StringReader(new BusinessObjects.dataLayer().Read(recid)));
                        System.Data.DataTable dataTable = new System.Data.DataTable("Data");
                        // ReadXml builds tables from the element names, so the first table holds
                        // the saved rows.
                        dataTable = Form.Tables[0];
                        URLItem rec = new URLItem();
                        for (int i = 0; i < dataTable.Rows.Count; i++)
                        {
                            if (i == index)
                            {
                                rec.id = i;
                                rec.description = dataTable.Rows[i]["description"].ToString();
                                rec.url = dataTable.Rows[i]["url"].ToString();
                                // Convert.ToInt16 throws for a missing or non-numeric type value;
                                // control then goes to the catch, which discards the fields
                                // already copied.
                                rec.type = Convert.ToInt16(dataTable.Rows[i]["type"]);
                            }
                        }
                        return rec;
                    }
                    catch (Exception ex)
                    {
                        string message = ex.Message;
                        return new URLItem();
                    }
                }

                /// <summary>
                /// Returns the stored rows as the first table of a freshly parsed DataSet, or an
                /// empty detached "Rec" table when the record is empty or unreadable. Save and
                /// Delete depend on which of the two came back.
                /// </summary>
                public DataTable ReadZoom()
                {
                    try
                    {
                        DataSet dataSet = new DataSet("Rec");
                        dataSet.ReadXml(new StringReader(new BusinessObjects.dataLayer().Read(recid)));
                        // Tables[0] throws when the XML held no table, which also lands in the
                        // fallback.
                        return dataSet.Tables[0];
                    }
                    catch
                    {
                        return new DataTable("Rec");
                    }
                }


                /// <summary>
                /// Appends one row and rewrites the whole record. A first save finds the empty
                /// fallback table, so it defines the Type, URL and Description columns and wraps
                /// the table in a new DataSet named "Data" before serialising; later saves reuse
                /// the DataSet that ReadZoom parsed.
                /// </summary>
                public void Save(string type, string URL, string Description)
                {
                    try
                    {
                        System.Data.DataTable dataTable = ReadZoom();
                        string xml = "";
                        // Zero rows and zero columns identify ReadZoom's fallback table, which has
                        // no DataSet to serialise through.
                        if (dataTable.Rows.Count == 0 && dataTable.Columns.Count == 0)
                        {
                            dataTable.Columns.Add("Type", typeof(string));
                            dataTable.Columns.Add("URL", typeof(string));
                            dataTable.Columns.Add("Description", typeof(string));

                            System.Data.DataRow newRow = dataTable.NewRow();
                            newRow["Type"] = type;
                            newRow["URL"] = URL;
                            newRow["Description"] = Description;
                            dataTable.Rows.Add(newRow);

                            System.Data.DataSet dataSet = new System.Data.DataSet("Data");
                            dataSet.Tables.Add(dataTable);
                            xml = dataSet.GetXml();
                        }
                        else
                        {

                            System.Data.DataRow newRow = dataTable.NewRow();
                            newRow["Type"] = type;
                            newRow["URL"] = URL;
                            newRow["Description"] = Description;
                            dataTable.Rows.Add(newRow);
                            // The table came from a parsed DataSet, so its DataSet property is set
                            // and GetXml writes every row, the new one included.
                            xml = dataTable.DataSet.GetXml();
                        }
                        new BusinessObjects.dataLayer().Clear(recid);
                        new BusinessObjects.dataLayer().Save(xml, recid);
                    }
                    catch { }
                }

                /// <summary>
                /// Removes the row at position irec and saves the remaining rows. An out-of-range
                /// position leaves the data unchanged, but the record is still rewritten.
                /// </summary>
                public void Delete(int irec)
                {
                    try
                    {
                        System.Data.DataTable dataTable = ReadZoom();

                        // After RemoveAt(i) the next row moves to i while i advances past irec, so
                        // at most one row is removed.
                        for (int i = 0; i < dataTable.Rows.Count; i++)
                        {
                            if (i == irec)
                            {
                                dataTable.Rows.RemoveAt(i);
                            }
                        }

                        // When ReadZoom returned its fallback table, DataSet is null here, and the
                        // catch then leaves the stored record untouched.
                        string xml = dataTable.DataSet.GetXml();
                        new BusinessObjects.dataLayer().Save(xml, recid);
                    }
                    catch { }
                }
            }

            /// <summary>
            /// Keeps a position-related setting in the "sendposition" record and reports
            /// coordinates to the server.
            /// </summary>
            public class Position
            {
                string recid = "sendposition";
                public string Read()
                {
                    return new BusinessObjects.dataLayer().Read(recid);
                }

                public void Save(string state)
                {
                    new BusinessObjects.dataLayer().Save(state, recid);
                }

                /// <summary>
                /// Reports a longitude/latitude pair with a voucher to the server's GPS page. It
                /// returns the reply as HttpGet gives it, including "" on timeout and
                /// "&lt;/False&gt;" on failure.
                /// </summary>
                public string Send(string voucher, double _lo, double _la)
                {
                    // double.ToString follows the current culture; swapping comma for dot keeps a
                    // dot decimal point, e.g. 12,5 under a comma culture becomes "12.5".
                    var lo = _lo.ToString().Replace(",", ".");
                    var la = _la.ToString().Replace(",", ".");
                    var cmd = new BusinessObjects.AlphaFramework.Server().Read() +
                              "gps.aspx?" +
                              "voucher=@voucher&" +
                              "lo=@lo&" +
                              "la=@la";
                    // Values are escaped before insertion, so an '@' inside the voucher cannot be
                    // mistaken for a later placeholder.
                    cmd = cmd.Replace("@voucher", Uri.EscapeDataString(voucher)).
                                 Replace("@lo", Uri.EscapeDataString(lo)).
                                 Replace("@la", Uri.EscapeDataString(la));
                    var AF = new BusinessObjects.AlphaFramework();
                    return(AF.HttpGet(cmd));
                }
            }

            /// <summary>
            /// Looks up a block's id and name through the generic FilPin Read call on the server.
            /// </summary>
            public class Blocks
            {
                public class Item
                {
                    public string id;
                    public string name;
                }
                /// <summary>
                /// A block id may carry its application id in braces, as "b1{app}". The braced
                /// value then replaces ApplicationID_ and is cut from the id, so the request sends
                /// "[b1][app]". If there is no "Fields" table with a first row, item keeps null
                /// fields.
                /// </summary>
                public Item Read(string BlockID_, string ApplicationID_)
                {
                    var subsets = new BusinessObjects.AlphaFramework().ExtractSubsets(BlockID_);
                    if (subsets.Count > 0) { ApplicationID_ = subsets[0]; BlockID_ = BlockID_.Replace("{" + ApplicationID_ + "}", ""); }

                    var item = new Item();
                    var Set = new BusinessObjects.dataLayer().GetDataSet(new BusinessObjects.BO().URL("FilPin", "Read", "[string][string]", "[" + BlockID_ + "][" + ApplicationID_ + "]", "Fields"));
                    try
                    {
                        item.id =  Set.Tables["Fields"].Rows[0]["id"].ToString();
                        item.name = Set.Tables["Fields"].Rows[0]["name"].ToString();
                    }
                    catch { }
                    return item;
                }
            }

            /// <summary>
            /// Reads and updates device parameters through the generic server call; ids returned
            /// here can carry "{application}" so that they round-trip to Update.
            /// </summary>
            public class Devices
            {
                /// <summary>
                /// Returns the "Result" table for a block, or null when the reply had no such
                /// table, as after a failed or timed-out request. When the block id arrived with a
                /// braced application id, that suffix is appended to each returned row id, so "d7"
                /// becomes "d7{app}".
                /// </summary>
                public System.Data.DataTable ReadZoomBlock(string BlockID_, string ApplicationID_)
                {
                    var subsets = new BusinessObjects.AlphaFramework().ExtractSubsets(BlockID_); 
                    if (subsets.Count > 0) { ApplicationID_ = subsets[0]; BlockID_ = BlockID_.Replace("{" + ApplicationID_ + "}", ""); }

                    var Set = new BusinessObjects.dataLayer().GetDataSet(new BusinessObjects.BO().URL("Controllers", "ReadZoomBlock", "[string][string]", "[" + BlockID_ + "][" + ApplicationID_ + "]", ""));

                    if (subsets.Count > 0)
                    {
                        // The ?. makes the comparison false when Result is missing, so the loop is
                        // skipped instead of throwing.
                        for (int i = 0; i < Set.Tables["Result"]?.Rows.Count; i++)
                        {
                            DataRow row = Set.Tables["Result"].Rows[i];
                            row["id"] = row["id"] + "{" + ApplicationID_ + "}";
                        }
                    }
                    return Set.Tables["Result"];
                }

                /// <summary>
                /// Sends new parameters for one device, where a braced application id inside id
                /// overrides application. The values go into a bracketed list in the order given by
                /// _types and are encoded only by the URL escaping in BO.URL; the server's reply is
                /// discarded.
                /// </summary>
                public void Update(string application, string id, string comments, double InterValA, double InterValD, double InterValP, double InterValR)
                {
                    var subsets = new BusinessObjects.AlphaFramework().ExtractSubsets(id); 
                    if (subsets.Count > 0) { application = subsets[0]; id = id.Replace("{" + application + "}", ""); }

                    var _types = "[string][string][string][double][double][double][double]";
                    var _values = "[@application][@id][@comments][@InterValA][@InterValD][@InterValP][@InterValR]";
                    _values = _values.Replace("@application", application);
                    _values = _values.Replace("@id", id);
                    _values = _values.Replace("@comments", comments);
                    // Same comma-to-dot normalisation as Position.Send, applied to each of the
                    // four intervals.
                    _values = _values.Replace("@InterValA", InterValA.ToString().Replace(",", "."));
                    _values = _values.Replace("@InterValD", InterValD.ToString().Replace(",", "."));
                    _values = _values.Replace("@InterValP", InterValP.ToString().Replace(",", "."));
                    _values = _values.Replace("@InterValR", InterValR.ToString().Replace(",", "."));
                    new BusinessObjects.dataLayer().GetDataString(new BusinessObjects.BO().URL("Controllers", "UpdateParams", _types, _values, ""));
                }
            }

            /// <summary>
            /// Sensor counterpart of Devices: same id handling, with a different server class name.
            /// </summary>
            public class Sensors
            {
                /// <summary>
                /// Returns the sensor rows for a device as the "Result" table, or null when it is
                /// absent, and appends the braced application id to each row id when the device id
                /// carried one.
                /// </summary>
                public System.Data.DataTable ReadZoomDevice(string DeviceID_, string ApplicationID_)
                {
                    var subsets = new BusinessObjects.AlphaFramework().ExtractSubsets(DeviceID_); 
                    if (subsets.Count > 0) { ApplicationID_ = subsets[0]; DeviceID_ = DeviceID_.Replace("{" + ApplicationID_ + "}", ""); }

                    var Set = new BusinessObjects.dataLayer().GetDataSet(new BusinessObjects.BO().URL("Sensors", "ReadZoomController", "[string][string]", "[" + DeviceID_ + "][" + ApplicationID_ + "]", ""));

                    if (subsets.Count > 0)
                    {
                        for (int i = 0; i < Set.Tables["Result"]?.Rows.Count; i++)
                        {
                            DataRow row = Set.Tables["Result"].Rows[i];
                            row["id"] = row["id"] + "{" + ApplicationID_ + "}";
                        }
                    }
                    return Set.Tables["Result"];
                }

                /// <summary>
                /// Sends sensor settings: filter gets its commas turned into dots, and the alarm
                /// text is rewritten before it goes into the bracketed value list.
                /// </summary>
                public void Update(string application, string id, string comments, string filter, string alarm)
                {
                    var subsets = new BusinessObjects.AlphaFramework().ExtractSubsets(id);
                    if (subsets.Count > 0) { application = subsets[0]; id = id.Replace("{" + application + "}", ""); }

                    var _types = "[string][string][string][string][string]";
                    var _values = "[@application][@id][@comments][@filter][@alarm]";
                    _values = _values.Replace("@application", application);
                    _values = _values.Replace("@id", id);
                    _values = _values.Replace("@comments", comments);
                    _values = _values.Replace("@filter", filter.Replace(",","."));
                    // Replacement order matters: '/' becomes "~`" first, then '<' becomes "~" and
                    // '&' becomes "`". Example: "a<b/c&d" becomes "a~b~`c`d".
                    _values = _values.Replace("@alarm", alarm.Replace("/", "~`").Replace("<", "~").Replace("&", "`"));
                    new BusinessObjects.dataLayer().GetDataString(new BusinessObjects.BO().URL("Sensors", "UpdateParams", _types, _values, ""));
                }

            }

            /// <summary>
            /// Relay counterpart of Sensors, using the server's Relays class.
            /// </summary>
            public class Relays
            {
                /// <summary>
                /// Same lookup and id suffixing as Sensors.ReadZoomDevice.
                /// </summary>
                public System.Data.DataTable ReadZoomDevice(string DeviceID_, string ApplicationID_)
                {
                    var subsets = new BusinessObjects.AlphaFramework().ExtractSubsets(DeviceID_);
                    if (subsets.Count > 0) { ApplicationID_ = subsets[0]; DeviceID_ = DeviceID_.Replace("{" + ApplicationID_ + "}", ""); }

                    var Set = new BusinessObjects.dataLayer().GetDataSet(new BusinessObjects.BO().URL("Relays", "ReadZoomController", "[string][string]", "[" + DeviceID_ + "][" + ApplicationID_ + "]", ""));
                    if (subsets.Count > 0)
                    {
                        for (int i = 0; i < Set.Tables["Result"]?.Rows.Count; i++)
                        {
                            DataRow row =  Set.Tables["Result"].Rows[i];
                            row["id"] = row["id"] + "{" + ApplicationID_ + "}";
                        }
                    }
                    return Set.Tables["Result"];
                }

                /// <summary>
                /// Sends relay settings; onclick gets the same character substitutions as the
                /// sensor alarm text, while clickable is passed unchanged.
                /// </summary>
                public void Update(string application, string id, string comments, string clickable, string onclick)
                {
                    var subsets = new BusinessObjects.AlphaFramework().ExtractSubsets(id);
                    if (subsets.Count > 0) { application = subsets[0]; id = id.Replace("{" + application + "}", ""); }

                    var _types = "[string][string][string][string][string]";
                    var _values = "[@application][@id][@comments][@clickable][@onclick]";
                    _values = _values.Replace("@application", application);
                    _values = _values.Replace("@id", id);
                    _values = _values.Replace("@comments", comments);
                    _values = _values.Replace("@clickable", clickable);
                    _values = _values.Replace("@onclick", onclick.Replace("/", "~`").Replace("<", "~").Replace("&", "`"));
                    new BusinessObjects.dataLayer().GetDataString(new BusinessObjects.BO().URL("Relays", "UpdateParams", _types, _values, ""));
                }

            }

            /// <summary>
            /// Reads filter pin data through the generic call and returns either the raw DataSet or
            /// the first row's name.
            /// </summary>
            public class FilPin
            {
                /// <summary>
                /// Strips a braced application id, then reads the pin. It returns the Name of the
                /// first "Fields" row, or "" when that table is missing or empty.
                /// </summary>
                public string ReadDescription(string FilPinID_, string ApplicationID_)
                {
                    var subsets = new BusinessObjects.AlphaFramework().ExtractSubsets(FilPinID_);
                    if (subsets.Count > 0) { ApplicationID_ = subsets[0]; FilPinID_ = FilPinID_.Replace("{" + ApplicationID_ + "}", ""); }

                    // Read repeats the brace extraction, which finds nothing in the already
                    // stripped id and leaves both values as passed here.
                    var Set = Read(FilPinID_, ApplicationID_);
                    if (Set.Tables["Fields"]?.Rows.Count > 0)
                    {
                        return Set.Tables["Fields"].Rows[0]["Name"].ToString();
                    }
                    else
                    {
                        return "";
                    }
                }
                /// <summary>
                /// Returns the parsed reply; after a failed request this is an empty DataSet with
                /// no tables, which callers must check for.
                /// </summary>
                public System.Data.DataSet Read(string FilPinID_, string ApplicationID_)
                {
                    var subsets = new BusinessObjects.AlphaFramework().ExtractSubsets(FilPinID_);
                    if (subsets.Count > 0) { ApplicationID_ = subsets[0]; FilPinID_ = FilPinID_.Replace("{" + ApplicationID_ + "}", ""); }

                    return new BusinessObjects.dataLayer().GetDataSet(
                        new BusinessObjects.BO().URL("FilPin", "Read", "[string][string]", "[" + FilPinID_ + "][" + ApplicationID_ + "]", "Fields")
                        );
                }
            }

            /// <summary>
            /// Local text record "blocks", read and overwritten whole.
            /// </summary>
            public class BlocksID
            {
                string recid = "blocks";
                public string Read()
                {
                    return new BusinessObjects.dataLayer().Read(recid);
                }

                public void Save(string state)
                {
                    new BusinessObjects.dataLayer().Save(state, recid);
                }
            }
            /// <summary>
            /// Local text record holding the application id that the shortcut readers append to
            /// their requests.
            /// </summary>
            public class ApplicationID
            {
                string recid = "applicationid";
                public string Read()
                {
                    return new BusinessObjects.dataLayer().Read(recid);
                }

                public void Save(string state)
                {
                    new BusinessObjects.dataLayer().Save(state, recid);
                }
            }

            /// <summary>
            /// Local text record "iotdashboard"; the dashboard page uses its content directly as a
            /// web view source.
            /// </summary>
            public class IoTDashboard
            {
                string recid = "iotdashboard";
                public string Read()
                {
                    return new BusinessObjects.dataLayer().Read(recid);
                }

                public void Save(string state)
                {
                    new BusinessObjects.dataLayer().Save(state, recid);
                }
            }

            /// <summary>
            /// Local text record "iotblock", read and overwritten whole.
            /// </summary>
            public class IoTBlock
            {
                string recid = "iotblock";

                public string Read()
                {
                    return new BusinessObjects.dataLayer().Read(recid);
                }

                public void Save(string state)
                {
                    new BusinessObjects.dataLayer().Save(state, recid);
                }
            }

        }

        /// <summary>
        /// Bridges the HTTP helper and DataSet parsing, and maps each record key to a text file
        /// named key.txt in the user's documents folder.
        /// </summary>
        internal class dataLayer
        {
            /// <summary>
            /// Parses HttpGet's reply as XML. The error strings "&lt;/False&gt;" and "" are not
            /// valid XML, so ReadXml throws and the empty DataSet is returned, and callers see
            /// missing tables rather than an exception.
            /// </summary>
            public DataSet GetDataSet(string URL)
            {
                DataSet dataSet = new DataSet();
                try
                {
                    var AF = new BusinessObjects.AlphaFramework();
                    using (StringReader reader = new StringReader(AF.HttpGet(URL)))
                    {
                        dataSet.ReadXml(reader);
                    }
                }
                catch { }
                return dataSet;
            }

            /// <summary>
            /// Returns HttpGet's text as is; HttpGet reports failures through its return value
            /// rather than by throwing.
            /// </summary>
            public string GetDataString(string URL)
            {
                var Response = "";
                try
                {
                    var AF = new BusinessObjects.AlphaFramework();
                    Response = AF.HttpGet(URL);

                }
                catch { }
                return Response;
            }

            /// <summary>
            /// Returns the whole file for recid, or "" when it cannot be read, so a missing record
            /// and an empty one look the same.
            /// </summary>
            public string Read(string recid)
            {
                try
                {
                    var fileContent = System.IO.File.ReadAllText(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), recid + ".txt"));
                    return fileContent;
                }
                catch
                {
                    return "";
                }
            }

            /// <summary>
            /// Creates or overwrites the record file in one call; errors such as a missing folder
            /// are ignored, so a failed save is silent.
            /// </summary>
            public void Save(string state, string recid)
            {
                
                try
                {
                    System.IO.File.WriteAllText(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), recid + ".txt"), state);
                }
                catch { }
            }

            /// <summary>
            /// Deletes the record file; File.Delete does not fail for a file that does not exist,
            /// and other failures are ignored.
            /// </summary>
            public void Clear(string recid)
            {
                try
                {
                    System.IO.File.Delete(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), recid + ".txt"));
                }
                catch { }
            }

        }
    }
}
