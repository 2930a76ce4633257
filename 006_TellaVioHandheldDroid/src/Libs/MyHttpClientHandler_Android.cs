/*
 * Supplies HTTP handlers to shared code by returning a new CustomAndroidClientHandler on every
 * GetHttpClientHandler call.
 */
using Java.Security;
using System.Net.Http;
using Javax.Net.Ssl;
using Java.Security.Cert;
using Java.Security.Spec;
using Java.IO;
using TellaVio.Handheld.Libs;


namespace TellaVio.Handheld.Droid.Libs
{
	public class MyHttpClientHandler_Android : IMyHttpClientHandler { public HttpClientHandler GetHttpClientHandler() { return new CustomAndroidClientHandler(); } }
}
