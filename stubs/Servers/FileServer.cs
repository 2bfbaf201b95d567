// Stand-in for the game's hot-update file server: a folder of config files per version, served as they are, with the version's fileInfo.txt listing each file's name, MD5 and length.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace StandInServers
{
    public sealed class FileServer : StandInServer
    {
        readonly List<string> m_sent = new List<string>();

        // The files sent so far ("1/announcement.txt"), in order.
        public List<string> Sent
        {
            get { lock (m_sent) return m_sent.ToList(); }
        }

        // The folder holds a folder per version (HUpdateSetting.version) with its files; by default the one shipped
        // beside the program (stubs/Servers/HotUpdate). Files are read when asked for, so a changed file is sent changed.
        public FileServer(string folder = null, int port = 0) : base(port)
        {
            folder ??= Path.Combine(AppContext.BaseDirectory, "HotUpdate");
            foreach (var dir in Directory.GetDirectories(folder))
            {
                string version = Path.GetFileName(dir);
                foreach (var method in new[] { "GET", "POST" })
                {
                    Route(method, $"/{version}/fileInfo.txt", _ => new Response { ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes(
                        string.Join("\n", Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).Select(f =>
                            $"{Path.GetFileName(f)},{Convert.ToHexString(MD5.HashData(File.ReadAllBytes(f))).ToLowerInvariant()},{new FileInfo(f).Length}"))) });
                    foreach (var file in Directory.GetFiles(dir))
                        Route(method, $"/{version}/{Path.GetFileName(file)}", _ => Send($"{version}/{Path.GetFileName(file)}", file));
                }
            }
        }

        Response Send(string name, string file)
        {
            lock (m_sent) m_sent.Add(name);
            Console.WriteLine($"[FileServer] {BaseUrl}/{name}");
            return new Response { ContentType = "text/plain; charset=utf-8", Body = File.ReadAllBytes(file) };
        }
    }
}
