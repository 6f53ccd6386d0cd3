namespace Beldavia.Lib.Xml
{
	/// <summary>
	/// What a merge does with a source element, read from its _elementAction attribute.
	/// None means the attribute is not read yet; every other member is its own bit.
	/// </summary>
	public enum ElementAction
	{
		None = 0,
		CloneIfMissing = 1,
		DoNotAddIfMissing = 2,
		RemoveChildren = 4,
		RemoveParent = 8
	}
}
