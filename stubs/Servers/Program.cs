// Stand-in for the studio's asset-bundle CDN and its newsletter sign-up server (not available here), on 127.0.0.1.
// GET .../<platform>/<bundle> serves bundles/<platform>/<bundle>.json; GET .../<platform>/<platform> serves the
// platform's manifest bundle, made from those files (each bundle's hash is the MD5 of its file).
// POST .../emailsignup with a good email_address appends the form as a JSON line to the sign-ups file, answers 200;
// a bad address gets 400. Usage: Servers [PORT (8765)] [SIGNUPS_FILE (signups.jsonl beside the program)]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Web;

public static class Servers
{
    static readonly string root = Path.Combine(AppContext.BaseDirectory, "bundles");
    static string signups;

    public static void Main(string[] args)
    {
        string port = args.Length > 0 ? args[0] : "8765";
        signups = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "signups.jsonl");
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("Serving http://127.0.0.1:" + port + "/ (bundles from " + root + ", sign-ups to " + signups + ")");
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            int code = Answer(context.Request, out string body);
            Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + code);
            byte[] data = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = code;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
    }

    static int Answer(HttpListenerRequest request, out string body)
    {
        string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
        if (request.HttpMethod == "POST" && path[path.Length - 1] == "emailsignup")
        {
            Dictionary<string, string> form = Form(new StreamReader(request.InputStream).ReadToEnd());
            if (!Regex.IsMatch(form.GetValueOrDefault("email_address", ""), @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            {
                body = "{\"error\":\"invalid email_address\"}";
                return 400;
            }
            File.AppendAllText(signups, JsonSerializer.Serialize(form) + "\n");
            body = "{\"result\":\"subscribed\"}";
            return 200;
        }
        string dir = path.Length >= 2 ? Path.Combine(root, path[path.Length - 2]) : null;
        string file = dir == null ? null : Path.Combine(dir, path[path.Length - 1] + ".json");
        if (request.HttpMethod == "GET" && file != null && File.Exists(file))
        {
            body = File.ReadAllText(file);
            return 200;
        }
        if (request.HttpMethod == "GET" && dir != null && Directory.Exists(dir) && path[path.Length - 1] == path[path.Length - 2])
        {
            var bundles = Directory.GetFiles(dir, "*.json").ToDictionary(Path.GetFileNameWithoutExtension,
                f => Convert.ToHexString(MD5.HashData(File.ReadAllBytes(f))).ToLowerInvariant());
            body = JsonSerializer.Serialize(new { AssetBundleManifest = new { type = "AssetBundleManifest", bundles } });
            return 200;
        }
        body = "{\"error\":\"not found\"}";
        return 404;
    }

    static Dictionary<string, string> Form(string body)
    {
        var query = HttpUtility.ParseQueryString(body);
        return query.AllKeys.Where(k => k != null).ToDictionary(k => k, k => query[k]);
    }
}
