/*
 * Builds an absolute base URL ending in "/" from the current request's scheme, host, port (left
 * out when 80) and application path, or null with no current request.
 */
using System.Web;

namespace Beldavia.Lib.Web {
	public static class WebApplicationUtil {
		public static string FullyQualifiedApplicationPath {
			get {
				string result = null;

				HttpContext context = HttpContext.Current;
				if (context != null) {
					result = string.Format("{0}://{1}{2}{3}", context.Request.Url.Scheme, context.Request.Url.Host, context.Request.Url.Port == 80 ? string.Empty : ":" + context.Request.Url.Port, context.Request.ApplicationPath);
					if (!result.EndsWith("/")) result += "/";
				}

				return result;
			}
		}
	}
}
