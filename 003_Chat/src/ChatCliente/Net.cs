using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ChatCliente
{
    // Ajustes del usuario, guardados en JSON en su carpeta de datos. La sesión solo se guarda con "Recordarme".
    internal class Config
    {
        public static string File = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ChatCliente", "config.json");
        public string Server = "", Email = "", Token = "", Emojis = "";
        public bool Remember = true, Muted, PanelCollapsed;

        public static Config Load()
        {
            try { return new JavaScriptSerializer().Deserialize<Config>(System.IO.File.ReadAllText(File)) ?? new Config(); }
            catch { return new Config(); }
        }

        public void Save()
        {
            string token = Token;
            if (!Remember) Token = "";
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(File));
                System.IO.File.WriteAllText(File, new JavaScriptSerializer().Serialize(this));
            }
            catch (Exception e) { Program.LogError(e); }
            finally { Token = token; }
        }

        // Arranque con la sesión del sistema: la clave Run del usuario.
        const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        public static bool StartupEnabled
        {
            get
            {
                try { using (var k = Registry.CurrentUser.OpenSubKey(RunKey)) return k != null && k.GetValue(U.App) != null; }
                catch { return false; }
            }
        }

        public static void SetStartup(bool on)
        {
            try
            {
                using (var k = Registry.CurrentUser.CreateSubKey(RunKey))
                    if (on) k.SetValue(U.App, "\"" + Application.ExecutablePath + "\" --minimized");
                    else k.DeleteValue(U.App, false);
            }
            catch (Exception e) { Program.LogError(e); }
        }
    }

    // Error de la API: Status 0 si no hay conexión; si no, el código HTTP con el mensaje del servidor.
    internal class ApiException : Exception
    {
        public readonly int Status;
        public ApiException(int status, string message) : base(message) { Status = status; }
    }

    // Cliente síncrono de la API JSON del servidor de chat (se llama desde Task.Run).
    internal class Api
    {
        public string Base = "";
        public string Token = "";

        public Dictionary<string, object> Get(string path) { return Send("GET", path, null); }
        public Dictionary<string, object> Post(string path, Dictionary<string, object> body) { return Send("POST", path, body ?? new Dictionary<string, object>()); }
        public Dictionary<string, object> Delete(string path) { return Send("DELETE", path, null); }

        // Sube un archivo como formulario multipart, en el campo "file".
        public Dictionary<string, object> Upload(string path, string file)
        {
            try
            {
                using (var wc = new WebClient())
                {
                    if (Token != "") wc.Headers[HttpRequestHeader.Authorization] = "Bearer " + Token;
                    return Parse(Encoding.UTF8.GetString(wc.UploadFile(Base + path, "POST", file)));
                }
            }
            catch (WebException e) { throw Fail(e); }
        }

        Dictionary<string, object> Send(string method, string path, Dictionary<string, object> body)
        {
            try
            {
                var rq = (HttpWebRequest)WebRequest.Create(Base + path);
                rq.Method = method;
                rq.Timeout = 20000;
                rq.Accept = "application/json";
                if (Token != "") rq.Headers[HttpRequestHeader.Authorization] = "Bearer " + Token;
                if (body != null)
                {
                    byte[] data = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(body));
                    rq.ContentType = "application/json; charset=utf-8";
                    rq.ContentLength = data.Length;
                    using (var s = rq.GetRequestStream()) s.Write(data, 0, data.Length);
                }
                using (var rs = (HttpWebResponse)rq.GetResponse())
                using (var rd = new StreamReader(rs.GetResponseStream(), Encoding.UTF8))
                    return Parse(rd.ReadToEnd());
            }
            catch (WebException e) { throw Fail(e); }
        }

        static Dictionary<string, object> Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return new Dictionary<string, object>();
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(text) as Dictionary<string, object>
                ?? new Dictionary<string, object>();
        }

        static ApiException Fail(WebException e)
        {
            var rs = e.Response as HttpWebResponse;
            if (rs == null) return new ApiException(0, "No se puede conectar con el servidor.");
            int status = (int)rs.StatusCode;
            string msg = "";
            try { using (var rd = new StreamReader(rs.GetResponseStream(), Encoding.UTF8)) msg = U.S(Parse(rd.ReadToEnd()), "error"); }
            catch { }
            if (msg == "") msg = status == 401 ? "La sesión no es válida." : status == 404 ? "Ruta no encontrada"
                : status == 428 ? "Escribe el código de verificación." : "Error del servidor (" + status + ").";
            return new ApiException(status, msg);
        }

        // Dirección del servidor sin barra final; sin esquema se supone https.
        public static string Normalize(string server)
        {
            string s = (server ?? "").Trim().TrimEnd('/');
            if (s == "") throw new ApiException(0, "Escribe la dirección del servidor.");
            if (!s.Contains("://")) s = "https://" + s;
            return new Uri(s).GetLeftPart(UriPartial.Path).TrimEnd('/');
        }
    }

    // Actualización del propio programa: el servidor ofrece la última versión; se descarga junto al
    // ejecutable como ".new" y se cambia por el actual al salir o al reiniciar.
    internal static class Updater
    {
        public class Release { public string VersionText, Url; }

        public static string Current { get { return typeof(Updater).Assembly.GetName().Version.ToString(3); } }

        public static Release Check(string server, string current, string channel)
        {
            var r = new Api { Base = server }.Get("/updates/latest" + (channel != null ? "?channel=" + Uri.EscapeDataString(channel) : ""));
            Version nv, cv;
            if (!Version.TryParse(U.S(r, "version"), out nv) || !Version.TryParse(current, out cv) || nv <= cv) return null;
            return new Release { VersionText = U.S(r, "version"), Url = U.S(r, "url") };
        }

        public static void Download(string server, Release rel, string exe)
        {
            using (var wc = new WebClient()) wc.DownloadFile(rel.Url.Contains("://") ? rel.Url : server + rel.Url, exe + ".part");
            System.IO.File.Delete(exe + ".new");
            System.IO.File.Move(exe + ".part", exe + ".new");
        }

        public static void Swap(string exe)
        {
            if (!System.IO.File.Exists(exe + ".new")) throw new FileNotFoundException("No hay actualización descargada.", exe + ".new");
            System.IO.File.Delete(exe + ".old");
            System.IO.File.Move(exe, exe + ".old");
            System.IO.File.Move(exe + ".new", exe);
        }
    }
}
