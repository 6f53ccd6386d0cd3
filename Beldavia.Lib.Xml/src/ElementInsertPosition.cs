using System;

namespace Beldavia.Lib.Xml
{
	/// <summary>
	/// Where a cloned element is inserted in its parent, read from the _elementInsertPosition attribute.
	/// None means the attribute is not read yet.
	/// </summary>
	[Flags]
	public enum ElementInsertPosition
	{
		None = 0,
		First = 1,
		Last = 2,
		AfterSibling = 4
	}
}
