/*
 * Tests the Range header parser and the application URL helper. The Range cases cover a closed
 * range, an open end and a suffix range. No header gives Range.All, and an unknown unit or several
 * ranges give Range.All plus a trace warning. The URL cases set HttpContext.Current to a built
 * request and reset it in finally.
 */
using System.Diagnostics;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Beldavia.Lib.Web;
using Xunit;

namespace Beldavia.Tests
{
	public class RangeTests
	{
		/// <summary>
		/// A closed range such as 0-99 covers 100 bytes. An open or a suffix range is expected back
		/// with length 0, and a suffix range comes back as a negative offset.
		/// </summary>
		[Theory]
		[InlineData("bytes=0-99", 0, 100)]
		[InlineData("bytes=500-", 500, 0)]
		[InlineData("bytes=-500", -500, 0)]
		public void ParseReadsClosedOpenAndSuffixRanges(string header, long offset, long length)
		{
			Range range = Range.Parse(header);

			Assert.Equal(offset, range.Offset);
			Assert.Equal(length, range.Length);
		}

		[Theory]
		[InlineData(null)]
		[InlineData("")]
		public void ParseGivesAllForNoHeader(string header)
		{
			Assert.Equal(Range.All, Range.Parse(header));
		}

		[Theory]
		[InlineData("items=0-99")]
		[InlineData("bytes=0-99,200-299")]
		public void ParseGivesAllWithAWarningForWhatItCannotRead(string header)
		{
			var trace = new StringWriter();
			var listener = new TextWriterTraceListener(trace);
			// The listener catches the warning written to Trace. It is removed in finally so it
			// does not stay attached for other tests.
			Trace.Listeners.Add(listener);
			try
			{
				Assert.Equal(Range.All, Range.Parse(header));
			}
			finally
			{
				Trace.Listeners.Remove(listener);
			}
			Assert.Contains("Unrecognized range " + header, trace.ToString());
		}
	}

	public class WebApplicationUtilTests
	{
		private static string ApplicationPathFor(HttpContext context)
		{
			HttpContext.Current = context;
			try
			{
				return WebApplicationUtil.FullyQualifiedApplicationPath;
			}
			finally
			{
				HttpContext.Current = null;
			}
		}

		[Fact]
		public void FullyQualifiedApplicationPathGivesTheApplicationUrl()
		{
			// The worker request serves on port 80, which is left out.
			Assert.Equal("http://127.0.0.1/app/", ApplicationPathFor(new HttpContext(new SimpleWorkerRequest("/app", Path.GetTempPath(), "page.aspx", "", TextWriter.Null))));
		}

		[Fact]
		public void FullyQualifiedApplicationPathKeepsAnyOtherPort()
		{
			Assert.Equal("https://example.test:443/", ApplicationPathFor(new HttpContext(new HttpRequest("", "https://example.test:443/shop/page.aspx", ""), new HttpResponse(TextWriter.Null))));
		}

		[Fact]
		public void FullyQualifiedApplicationPathIsNullWithoutARequest()
		{
			HttpContext.Current = null;

			Assert.Null(WebApplicationUtil.FullyQualifiedApplicationPath);
		}
	}
}
