// Stand-in for the Japanese Tool's update server and sync server, which are not to be had here.
// A small HTTP server on 127.0.0.1 that the program reaches as its proxy (http_proxy), so the
// full URL of each request arrives in its request line.
//   GET .../japanesetool/latestversion.php  answers the latest version it was given (8 hex digits);
//   GET .../japanesetool/sync.php           appends the upload's query values as one line to the
//                                           uploads file and answers 200;
//   anything else                           404.
// Usage: mono UpdateServer.exe PORT LATEST_VERSION UPLOADS_FILE
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace JapaneseTool.Stubs
{
    public class UpdateServer
    {
        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            string latestVersion = args[1];
            string uploadsFile = args[2];
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    try
                    {
                        NetworkStream stream = client.GetStream();
                        StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                        string requestLine = reader.ReadLine() ?? "";
                        while (!string.IsNullOrEmpty(reader.ReadLine()))
                        {
                        }
                        string[] parts = requestLine.Split(' ');
                        string url = parts.Length > 1 ? parts[1] : "";
                        string path = url.Split('?')[0];
                        string query = url.Contains("?") ? url.Substring(url.IndexOf('?') + 1) : "";
                        string status = "404 Not Found", body = "not found";
                        if (parts[0] == "GET" && path.EndsWith("/japanesetool/latestversion.php"))
                        {
                            status = "200 OK";
                            body = latestVersion;
                        }
                        else if (parts[0] == "GET" && path.EndsWith("/japanesetool/sync.php"))
                        {
                            StringBuilder line = new StringBuilder();
                            foreach (string pair in query.Split('&'))
                            {
                                string[] kv = pair.Split(new char[] { '=' }, 2);
                                line.Append(line.Length > 0 ? "\t" : "").Append(kv[0]).Append('=')
                                    .Append(kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "");
                            }
                            File.AppendAllText(uploadsFile, line.Append('\n').ToString(), new UTF8Encoding(false));
                            status = "200 OK";
                            body = "OK";
                        }
                        byte[] content = Encoding.UTF8.GetBytes(body);
                        byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 " + status + "\r\nContent-Type: text/plain\r\nContent-Length: "
                            + content.Length + "\r\nConnection: close\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(content, 0, content.Length);
                    }
                    catch (IOException)
                    {
                        // The client went away before the answer was written.
                    }
                }
            }
        }
    }
}
