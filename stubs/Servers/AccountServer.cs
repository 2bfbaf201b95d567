// Stand-in for the game's account server: the launcher's force-update check, answered from the version it is sent.
using System;
using System.Text;

namespace StandInServers
{
    public sealed class AccountServer : StandInServer
    {
        // Clients older than this are told to update from the store.
        public Version MinVersion { get; set; } = new Version(0, 0);

        public AccountServer(int port = 0) : base(port)
        {
            Route("PUT", "/version/checkForceUpdate", CheckForceUpdate);
        }

        // The body and the answer are sent with the "bs1" byte transform that the x-p-mode header names: each
        // byte XOR ((index + length/2) mod 256). The answer is JSON {code, msg} with msg in Base64.
        static byte[] Bs1(byte[] bytes)
        {
            var res = new byte[bytes.Length];
            int mod = bytes.Length / 2;
            for (int i = 0; i < bytes.Length; i++) res[i] = (byte)(bytes[i] ^ (byte)((i + mod) % 256));
            return res;
        }

        Response CheckForceUpdate(Request req)
        {
            var body = req.Headers.TryGetValue("x-p-mode", out var mode) && mode == "bs1" ? Bs1(req.Body) : req.Body;
            var form = ParseForm(Encoding.UTF8.GetString(body));
            int code;
            string msg;
            if (!form.TryGetValue("version", out var v) || !Version.TryParse(v, out var version) || !form.ContainsKey("crcCode"))
            {
                code = 12;
                msg = "version or crc check failed";
            }
            else if (version < MinVersion)
            {
                code = 11;
                msg = $"version {version} is below {MinVersion}, please update";
            }
            else
            {
                code = 0;
                msg = "";
            }
            string json = "{\"code\":" + code + ",\"msg\":\"" + Convert.ToBase64String(Encoding.UTF8.GetBytes(msg)) + "\"}";
            return new Response { Body = Bs1(Encoding.UTF8.GetBytes(json)) };
        }
    }
}
