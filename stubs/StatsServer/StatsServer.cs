// Stand-in for the stats website, which can't be had here: its Incoming.php and Calendar.php on
// loopback, form fields posted in UTF-8. Incoming.php: action=version answers the latest version,
// action=update keeps the character's record and answers "Saved <name>.", action=logout answers
// "Logged out <id>.". Calendar.php: server=<name> answers that server's events, "name<TAB>leader" a
// line. Anything else gets status 400 and the reason. It prints each request it takes.
// Usage: StatsServer <prefix, e.g. http://127.0.0.1:8080/> <latest version> <events file>
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

public class StatsServer
{
    private readonly HttpListener m_Listener = new HttpListener();
    private readonly int m_LatestVersion;
    private readonly string m_EventsFile;

    /// <summary>The last record of each character, by server and id.</summary>
    public Dictionary<string, NameValueCollection> Records { get; } = new Dictionary<string, NameValueCollection>();

    public StatsServer(string prefix, int latestVersion, string eventsFile)
    {
        m_Listener.Prefixes.Add(prefix);
        m_LatestVersion = latestVersion;
        m_EventsFile = eventsFile;
    }

    public static void Main(string[] args)
    {
        new StatsServer(args[0], int.Parse(args[1]), args[2]).Start();
        Console.WriteLine("Listening on " + args[0]);
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        m_Listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true) Serve(m_Listener.GetContext());
            }
            catch (HttpListenerException) { } // stopped
            catch (ObjectDisposedException) { }
        }) { IsBackground = true }.Start();
    }

    public void Stop() { m_Listener.Close(); }

    private void Serve(HttpListenerContext context)
    {
        string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
        NameValueCollection form = new NameValueCollection();
        foreach (string pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = pair.Split(new[] { '=' }, 2);
            form[WebUtility.UrlDecode(parts[0])] = parts.Length > 1 ? WebUtility.UrlDecode(parts[1]) : "";
        }
        string page = context.Request.Url.AbsolutePath;
        Console.WriteLine(page + " " + string.Join(" ", form.AllKeys.Select(key => key + "=" + form[key])));

        int status = 200;
        string answer;
        if (page.EndsWith("/Calendar.php") && form["server"] != null)
        {
            answer = string.Concat(File.ReadAllLines(m_EventsFile, Encoding.UTF8)
                .Select(line => line.Split('\t'))
                .Where(fields => fields.Length == 3 && fields[0] == form["server"])
                .Select(fields => fields[1] + "\t" + fields[2] + "\n"));
        }
        else if (page.EndsWith("/Incoming.php") && form["action"] == "version")
        {
            answer = m_LatestVersion.ToString();
        }
        else if (page.EndsWith("/Incoming.php") && form["action"] == "update" && form["name"] != null)
        {
            lock (Records) Records[form["server"] + "/" + form["id"]] = form;
            answer = "Saved " + form["name"] + ".";
        }
        else if (page.EndsWith("/Incoming.php") && form["action"] == "logout" && form["id"] != null)
        {
            answer = "Logged out " + form["id"] + ".";
        }
        else
        {
            status = 400;
            answer = "Unknown request: " + page + " " + body;
        }
        byte[] bytes = Encoding.UTF8.GetBytes(answer);
        context.Response.StatusCode = status;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }
}
