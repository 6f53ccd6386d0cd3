namespace Beldavia.Lib.Text
{
	/// <summary>
	/// A pair of tokens, such as brackets or quotes, that opens and closes a group in which
	/// a StringTokenizer does not cut at delimiters.
	/// </summary>
	public class GroupToken
	{
		public string Start { get; private set; }
		public string End { get; private set; }

		/// <summary>
		/// True if other groups may open inside this one, so that their tokens do not end it.
		/// </summary>
		public bool CanHoldGroups { get; private set; }

		public GroupToken(string start, string end, bool canHoldGroups)
		{
			Start = start;
			End = end;
			CanHoldGroups = canHoldGroups;
		}
	}
}
