/*
 * Makes every request this WebClient sends ask for gzip or deflate and unpack the response before
 * DownloadString and similar methods see it. It does this by setting AutomaticDecompression on the
 * HttpWebRequest the base class builds.
 */
using AlbeLix.Language;

namespace AlbeLix.Internet
{
    using System;
    using System.IO.Compression;

    using System.Diagnostics.CodeAnalysis;
    using System.Net.Cache;
    using System.Net.Security;
    using System.Runtime.Versioning;
    using System.Security.Permissions;
    using System.Security.Principal;
    using System.Net;

    public class WebClientGzip : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address) as HttpWebRequest;
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            return request;
        }
    }
}
