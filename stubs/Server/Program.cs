// Stand-in for the portal and gallery web servers: an HttpListener on http://*:PORT/, used as the
// HTTP proxy for every host the project names, routing by path. Usage: Server PORT [WEBROOT] [UPLOADS]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Server
{
    public class PortalServer
    {
        private const string Gallery = "/social-galleries/index.php/";

        private HttpListener _listener = new HttpListener();
        private string _webRoot;
        private string _uploads;
        private Dictionary<string, string[]> _users = new Dictionary<string, string[]>();

        public PortalServer(int port, string webRoot, string uploads)
        {
            _listener.Prefixes.Add("http://*:" + port + "/");
            _webRoot = webRoot;
            _uploads = uploads;
        }

        public static void Main(string[] args)
        {
            string here = AppContext.BaseDirectory;
            PortalServer server = new PortalServer(int.Parse(args[0]), args.Length > 1 ? args[1] : Path.Combine(here, "www"),
                args.Length > 2 ? args[2] : Path.Combine(Path.GetTempPath(), "gallery-uploads"));
            server.Start();
            Console.WriteLine("listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context = _listener.GetContext();
                string answer;
                try
                {
                    answer = Answer(context.Request);
                }
                catch (Exception e)
                {
                    answer = null;
                    Console.WriteLine(e.Message);
                }
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.RawUrl + " -> " + (answer == null ? "404" : answer.Length + " chars"));
                context.Response.StatusCode = answer == null ? 404 : 200;
                byte[] body = Encoding.UTF8.GetBytes(answer ?? "not found");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private string Answer(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath;
            if (path == "/myoindex.php" || path == "/myoindex2.php")
            {
                string page = Path.Combine(_webRoot, path.Substring(1));
                return File.Exists(page) ? File.ReadAllText(page) : null;
            }
            if (!path.StartsWith(Gallery))
                return null;
            string action = path.Substring(Gallery.Length).TrimEnd('/');
            string user = request.QueryString["username"] ?? "";
            string password = request.QueryString["password"] ?? "";
            if (action == "signup2")
            {
                string email = request.QueryString["email"] ?? "";
                if (_users.ContainsKey(user))
                    return "usererror";
                if (_users.Values.Any(u => u[1] == email))
                    return "emailerror";
                _users[user] = new[] { password, email };
                return "success";
            }
            if (action == "login2")
                return _users.ContainsKey(user) && _users[user][0] == password ? "success" : "failed";
            if (action.StartsWith("uploader/") && request.HttpMethod == "POST")
            {
                string folder = Path.Combine(_uploads, action.Substring("uploader/".Length));
                Directory.CreateDirectory(folder);
                using (FileStream file = File.Create(Path.Combine(folder, request.QueryString["filename"])))
                    request.InputStream.CopyTo(file);
                return "uploaded";
            }
            string gallery = Path.Combine(_uploads, action);
            if (action == "" || !Directory.Exists(gallery))
                return null;
            StringBuilder html = new StringBuilder("<html><body><h1>" + WebUtility.HtmlEncode(action) + "</h1>\n");
            foreach (string file in Directory.GetFiles(gallery).OrderBy(f => f))
                html.Append("<p>" + WebUtility.HtmlEncode(Path.GetFileName(file)) + "</p>\n");
            return html.Append("</body></html>").ToString();
        }
    }
}
