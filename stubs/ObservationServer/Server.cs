// Stand-in for the observation server that the scripts post to and download from. GET /data/NAME
// serves that file of the data folder; the regist_*.php scripts store what is posted there and
// answer with the file's name.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace ObservationServer
{
    public static class Server
    {
        // Listens on http://*:PORT/ and answers for any host name, so both of the scripts' host
        // names reach it when the program runs with http_proxy=http://127.0.0.1:PORT.
        public static void Start(int port, string dataFolder)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (true) Answer(listener.GetContext(), dataFolder);
            }) { IsBackground = true }.Start();
        }

        // ObservationServer PORT [DATA_FOLDER]; the data folder is by default the one beside the build.
        static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data"));
            Console.WriteLine("Observation server stand-in listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        static void Answer(HttpListenerContext context, string dataFolder)
        {
            string path = context.Request.Url.AbsolutePath;
            string answer = null;
            if (context.Request.HttpMethod == "GET" && path.StartsWith("/data/"))
            {
                string file = Path.Combine(dataFolder, Uri.UnescapeDataString(path.Substring("/data/".Length)));
                if (File.Exists(file)) answer = File.ReadAllText(file);
            }
            else if (context.Request.HttpMethod == "POST")
            {
                NameValueCollection form;
                using (var reader = new StreamReader(context.Request.InputStream)) form = HttpUtility.ParseQueryString(reader.ReadToEnd());
                string date = DateTime.Now.ToString("yyyyMMdd");
                switch (path)
                {
                    case "/regist_access.php":
                        answer = Append(dataFolder, "regist_access.csv", form);
                        break;
                    case "/regist_sct1.php":
                        answer = Append(dataFolder, "regist_sct1.csv", form);
                        break;
                    case "/regist_sct2.php":
                        answer = Append(dataFolder, form["mode"] + "dat_set_" + form["username"] + "_" + date + ".csv", form);
                        break;
                    case "/regist_sct3.php":
                        answer = Append(dataFolder, form["mode"] + "dat_text_" + form["username"] + "_" + date + ".csv", form);
                        break;
                    case "/regist_sct4.php":
                        answer = form["filename"] + ".csv";
                        File.WriteAllText(Path.Combine(dataFolder, answer), form["dat"]);
                        break;
                }
            }
            byte[] body = Encoding.UTF8.GetBytes(answer ?? "Not Found");
            context.Response.StatusCode = answer == null ? 404 : 200;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.OutputStream.Write(body);
            context.Response.Close();
        }

        // The posted values, in the order posted, as one comma-separated line.
        static string Append(string dataFolder, string fileName, NameValueCollection form)
        {
            File.AppendAllText(Path.Combine(dataFolder, fileName), string.Join(",", form.AllKeys.Select(key => form[key])) + "\n");
            return fileName;
        }
    }
}
