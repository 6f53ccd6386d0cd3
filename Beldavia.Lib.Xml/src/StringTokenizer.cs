using System.Collections.Generic;

namespace Beldavia.Lib.Text
{
	/// <summary>
	/// Cuts a string at delimiters that stand outside groups such as brackets and quotes.
	/// </summary>
	public class StringTokenizer
	{
		private readonly List<GroupToken> _groupingTokens = new List<GroupToken>();

		public IList<GroupToken> GroupingTokens { get { return _groupingTokens; } }

		public string[] Delimiters { get; set; }

		public string Source { get; set; }

		/// <summary>
		/// Cuts Source at each delimiter outside a group
		/// </summary>
		/// <returns>Every piece, empty ones included, each with its groups' tokens</returns>
		public string[] Split()
		{
			List<string> pieces = new List<string>();
			Stack<GroupToken> open = new Stack<GroupToken>();
			int start = 0;
			int i = 0;
			while (i < Source.Length)
			{
				GroupToken group = open.Count > 0 ? open.Peek() : null;
				// A group's end is tested before any start, since a quote ends and starts with the same token.
				if (group != null && Find(new[] { group.End }, i) != null)
				{
					open.Pop();
					i += group.End.Length;
					continue;
				}
				string delimiter = group == null ? Find(Delimiters, i) : null;
				if (delimiter != null)
				{
					pieces.Add(Source.Substring(start, i - start));
					i += delimiter.Length;
					start = i;
					continue;
				}
				GroupToken inner = group == null || group.CanHoldGroups ? _groupingTokens.Find(g => Find(new[] { g.Start }, i) != null) : null;
				if (inner != null)
				{
					open.Push(inner);
					i += inner.Start.Length;
					continue;
				}
				i++;
			}
			pieces.Add(Source.Substring(start));
			return pieces.ToArray();
		}

		private string Find(IEnumerable<string> tokens, int index)
		{
			foreach (string token in tokens)
			{
				if (token.Length > 0 && string.CompareOrdinal(Source, index, token, 0, token.Length) == 0)
				{
					return token;
				}
			}
			return null;
		}
	}
}
