// Stands in for Microsoft.Owin.StaticFiles (no registry serves it): UseFileServer serves GET and HEAD requests for
// files of a file system under a request path, with default files (default.htm(l), index.htm(l)) and an HTML
// directory listing when enabled; every other request goes on to the next middleware.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Owin;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;

namespace Microsoft.Owin.StaticFiles
{
    public class StaticFileOptions
    {
        public bool ServeUnknownFileTypes { get; set; }
        public string DefaultContentType { get; set; } = "application/octet-stream";
    }

    public class FileServerOptions
    {
        public PathString RequestPath { get; set; } = new PathString("");
        public IFileSystem FileSystem { get; set; }
        public bool EnableDefaultFiles { get; set; }
        public bool EnableDirectoryBrowsing { get; set; }
        public StaticFileOptions StaticFileOptions { get; } = new StaticFileOptions();
    }
}

namespace Owin
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    public static class FileServerExtensions
    {
        private static readonly string[] DefaultFileNames = { "default.htm", "default.html", "index.htm", "index.html" };

        public static IAppBuilder UseFileServer(this IAppBuilder builder, FileServerOptions options)
        {
            IFileSystem fileSystem = options.FileSystem ?? new PhysicalFileSystem(".");
            Func<AppFunc, AppFunc> middleware = next => async environment =>
            {
                OwinContext context = new OwinContext(environment);
                string method = context.Request.Method;
                if ((method != "GET" && method != "HEAD") || !context.Request.Path.StartsWithSegments(options.RequestPath, out PathString subpath))
                {
                    await next(environment);
                    return;
                }

                if (fileSystem.TryGetFileInfo(subpath.Value, out FileInfo file))
                {
                    if (await SendFile(context, file, options.StaticFileOptions))
                        return;
                }
                else if (fileSystem.TryGetDirectoryContents(subpath.Value, out DirectoryInfo directory))
                {
                    string path = context.Request.Path.Value;
                    FileInfo defaultFile = options.EnableDefaultFiles
                        ? DefaultFileNames.Select(name => new FileInfo(Path.Combine(directory.FullName, name))).FirstOrDefault(f => f.Exists)
                        : null;
                    if ((defaultFile != null || options.EnableDirectoryBrowsing) && !path.EndsWith("/"))
                    {
                        context.Response.StatusCode = 301;
                        context.Response.Headers["Location"] = new[] { context.Request.PathBase.Value + path + "/" + (string.IsNullOrEmpty(context.Request.QueryString) ? "" : "?" + context.Request.QueryString) };
                        return;
                    }
                    if (defaultFile != null && await SendFile(context, defaultFile, options.StaticFileOptions))
                        return;
                    if (options.EnableDirectoryBrowsing)
                    {
                        SendListing(context, directory);
                        return;
                    }
                }
                await next(environment);
            };
            return builder.Use(middleware);
        }

        private static async Task<bool> SendFile(OwinContext context, FileInfo file, StaticFileOptions options)
        {
            string contentType = MimeMapping.GetMimeMapping(file.Name);
            if (contentType == "application/octet-stream" && !options.ServeUnknownFileTypes)
                return false;
            if (contentType == "application/octet-stream")
                contentType = options.DefaultContentType;
            context.Response.StatusCode = 200;
            context.Response.ContentType = contentType;
            context.Response.Headers["Last-Modified"] = new[] { file.LastWriteTimeUtc.ToString("R") };
            if (context.Request.Method == "GET")
                using (FileStream stream = file.OpenRead())
                    await stream.CopyToAsync(context.Response.Body);
            return true;
        }

        private static void SendListing(OwinContext context, DirectoryInfo directory)
        {
            string path = context.Request.PathBase.Value + context.Request.Path.Value;
            StringBuilder html = new StringBuilder();
            html.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Index of ").Append(WebUtility.HtmlEncode(path)).Append("</title></head><body>");
            html.Append("<h1>Index of ").Append(WebUtility.HtmlEncode(path)).Append("</h1><ul>");
            foreach (DirectoryInfo child in directory.GetDirectories().OrderBy(d => d.Name))
                html.Append("<li><a href=\"").Append(WebUtility.HtmlEncode(Uri.EscapeDataString(child.Name))).Append("/\">").Append(WebUtility.HtmlEncode(child.Name)).Append("/</a></li>");
            foreach (FileInfo child in directory.GetFiles().OrderBy(f => f.Name))
                html.Append("<li><a href=\"").Append(WebUtility.HtmlEncode(Uri.EscapeDataString(child.Name))).Append("\">").Append(WebUtility.HtmlEncode(child.Name)).Append("</a> ").Append(child.Length).Append(" bytes</li>");
            html.Append("</ul></body></html>");
            byte[] bytes = Encoding.UTF8.GetBytes(html.ToString());
            context.Response.StatusCode = 200;
            context.Response.ContentType = "text/html; charset=utf-8";
            if (context.Request.Method == "GET")
                context.Response.Body.Write(bytes, 0, bytes.Length);
        }
    }
}
