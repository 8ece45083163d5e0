/*
 * Starts a game client from the bin folder after first trying to refresh one resource file there
 * from a JSON manifest fetched over HTTP. Main runs the update, then launches the client and polls
 * its windows until it exits, rewriting a five-character title prefix. The update keeps a marker
 * file beside the resource holding the installed version, so an unchanged manifest costs no
 * hashing or download. Log appends timestamped lines under a log folder and swallows its own
 * errors.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

internal static class Launcher
{
    private const string UrlJson = "https://server.example/cliente/fondo/fondo.json";
    private const string Exe = "aFensavikClient.exe";
    private const string Rcc = "graphics_resources.rcc";

    private delegate bool EnumProc(IntPtr h, IntPtr l);
    [DllImport("user32.dll")] private static extern bool EnumWindows(EnumProc cb, IntPtr l);
    [DllImport("user32.dll")] private static extern uint GetWindowThreadProcessId(IntPtr h, out uint pid);
    [DllImport("user32.dll")] private static extern bool IsWindowVisible(IntPtr h);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern int GetWindowText(IntPtr h, StringBuilder s, int n);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern bool SetWindowText(IntPtr h, string s);

    [STAThread]
    private static int Main(string[] args)
    {
        string root = AppDomain.CurrentDomain.BaseDirectory;
        string bin = Path.Combine(root, "bin");
        string exe = Path.Combine(bin, Exe);
        // Update errors such as network timeouts only reach the log, so the client still starts
        // with whatever resource file is already present.
        try { Actualizar(bin); } catch (Exception e) { Log(root, "ERROR: " + e.Message); }
        if (!File.Exists(exe))
        {
            Log(root, "No existe " + exe);
            return 1;
        }
        ProcessStartInfo psi = new ProcessStartInfo(exe);
        psi.WorkingDirectory = bin;
        psi.UseShellExecute = false;
        if (args.Length > 0)
        {
            // Each argument is wrapped in double quotes so one containing spaces arrives as a
            // single argument.
            psi.Arguments = string.Join(" ", Array.ConvertAll(args, delegate(string a) { return "\"" + a + "\""; }));
        }
        Process p = Process.Start(psi);
        // Title watching is best effort: any exception ends it silently and the launcher still
        // returns 0.
        try { VigilarTitulo(p); } catch { }
        return 0;
    }

    private static void VigilarTitulo(Process p)
    {
        if (p == null) return;
        uint pid = (uint)p.Id;
        // Runs for every top-level window, and returning true keeps the enumeration going. Only
        // visible windows of the client process are changed, and the second prefix check stops a
        // title being renamed twice. Substring(5) keeps everything after the old five-letter
        // prefix, so old prefix plus " 12.0" becomes new prefix plus " 12.0".
        EnumProc cb = delegate(IntPtr h, IntPtr l)
        {
            uint w;
            GetWindowThreadProcessId(h, out w);
            if (w != pid || !IsWindowVisible(h)) return true;
            var sb = new StringBuilder(512);
            GetWindowText(h, sb, sb.Capacity);
            string t = sb.ToString();
            if (t.StartsWith("Tibia") && !t.StartsWith("FensaVik"))
                SetWindowText(h, "FensaVik" + t.Substring(5));
            return true;
        };
        // Rescans every 1.5 seconds until the process exits, which catches windows created or
        // retitled later.
        while (!p.WaitForExit(1500))
            EnumWindows(cb, IntPtr.Zero);
    }

    private static string Campo(string json, string k)
    {
        // Reads a quoted string value by key with a regex instead of a JSON parser, so the first
        // match wins and a value holding escaped quotes or a non-string value gives null.
        var m = Regex.Match(json, "\"" + k + "\"\\s*:\\s*\"([^\"]*)\"");
        return m.Success ? m.Groups[1].Value : null;
    }

    private static void Actualizar(string bin)
    {
        // Trimming a trailing backslash makes GetDirectoryName return the parent of bin rather
        // than bin itself.
        string root = Path.GetDirectoryName(bin.TrimEnd('\\'));
        string json;
        using (var w = new Web(5000)) { w.Encoding = Encoding.UTF8; json = w.DownloadString(UrlJson); }
        string ver = Campo(json, "version");
        string url = Campo(json, "cipsoft_rcc");
        string hash = Campo(json, "cipsoft_sha256");
        if (string.IsNullOrEmpty(ver) || string.IsNullOrEmpty(url) || string.IsNullOrEmpty(hash)) return;
        // entrada del JSON servidor: versión acotada, URL confinada al dominio y hash a secas
        if (!Regex.IsMatch(ver, @"^[a-z0-9-]{1,40}$") || !Regex.IsMatch(hash, @"^[0-9a-f]{64}$")) return;
        if (!url.StartsWith("http://server.example/cliente/fondo/", StringComparison.OrdinalIgnoreCase)) return;

        string ruta = Path.Combine(bin, Rcc);
        string marca = ruta + ".fondo";
        // Fast path: the marker matches the manifest version and the file exists, so nothing is
        // hashed.
        if (File.Exists(marca) && File.ReadAllText(marca).Trim() == ver && File.Exists(ruta)) return;
        // The file is already correct but the marker is missing or stale, so only the version is
        // recorded.
        if (File.Exists(ruta) && Sha256(ruta) == hash)
        {
            File.WriteAllText(marca, ver);
            return;
        }
        string tmp = ruta + ".descarga";
        // Downloading under a temporary name means a failed or partial download never replaces the
        // live file.
        using (var w = new Web(60000)) { w.DownloadFile(url, tmp); }
        if (Sha256(tmp) != hash)
        {
            File.Delete(tmp);
            Log(root, "Hash incorrecto, se ignora " + ver);
            return;
        }
        string bak = ruta + ".bak";
        // The previous file is kept as .bak, and each update overwrites that copy.
        if (File.Exists(ruta)) File.Copy(ruta, bak, true);
        File.Copy(tmp, ruta, true);
        File.Delete(tmp);
        File.WriteAllText(marca, ver);
        Log(root, "Fondo actualizado a " + ver);
    }

    private static string Sha256(string f)
    {
        using (var sha = SHA256.Create())
        using (var s = File.OpenRead(f))
            return BitConverter.ToString(sha.ComputeHash(s)).Replace("-", "").ToLowerInvariant();
    }

    private static void Log(string root, string msg)
    {
        try
        {
            string dir = Path.Combine(root, "log");
            Directory.CreateDirectory(dir);
            File.AppendAllText(Path.Combine(dir, "launcher.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + msg + Environment.NewLine);
        }
        catch { }
    }

    private class Web : WebClient
    {
        private readonly int ms;
        public Web(int ms) { this.ms = ms; }
        protected override WebRequest GetWebRequest(Uri u)
        {
            WebRequest r = base.GetWebRequest(u);
            // ReadWriteTimeout also bounds stalled HTTP reads, so the limit is 5 seconds for the
            // manifest and 60 for the resource.
            r.Timeout = ms;
            var h = r as HttpWebRequest;
            if (h != null) { h.ReadWriteTimeout = ms; h.UserAgent = "CalsaLia/1.0"; }
            return r;
        }
    }
}
