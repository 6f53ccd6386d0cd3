/*
 * Parses an HTTP Range header into an offset and length, handling a single suffix, open-ended or
 * closed range; a zero length marks "to the end", and unsupported or malformed input falls back to
 * All.
 */
using System;
using System.Text.RegularExpressions;
using System.Diagnostics;


namespace Beldavia.Lib.Web {
	/// <summary>
	/// Defines a byte range to be retrieved from the file, e.g. the first 100 bytes is Range(0, 100).
	/// </summary>
	public struct Range {
		public static readonly Range All = new Range(0, 0);

		public readonly long Offset, Length;
		public Range(long offset, long length) {
			Offset = offset;
			Length = length;
		}

		public static Range Parse(string range) {
			if (string.IsNullOrEmpty(range)) return All;
			try {
				if (!range.StartsWith("bytes=")) {
					throw new ApplicationException("Only supports byte ranges");
				}
				string r = range.Substring(6);

				Match m;

				m = Regex.Match(r, @"^-(\d+)$");
				if (m.Success) {
					long neg = long.Parse(m.Groups[1].Value);
					// "bytes=-500" gives Offset -500, Length 0, so a negative offset counts back
					// from the end.
					return new Range(-neg, 0);
				}
				m = Regex.Match(r, @"^(\d+)-$");
				if (m.Success) {
					long pos = long.Parse(m.Groups[1].Value);
					return new Range(pos, 0);
				}
				m = Regex.Match(r, @"^(\d+)-(\d+)$");
				if (m.Success) {
					long pos = long.Parse(m.Groups[1].Value);
					long end = long.Parse(m.Groups[2].Value);
					// The end index is inclusive: "bytes=0-99" gives Offset 0, Length 100.
					return new Range(pos, end - pos + 1);
				}

				throw new ApplicationException("Cannot parse byte range " + r + ". Multiple ranges are not supported.");
			} catch (Exception ex) {
				Trace.TraceWarning("Unrecognized range " + range + ". " + ex.Message);
				return All;
			}			
		}
	}
}
