namespace PrireFen.Tools.Collections
{
	// Declare a delegate type for processing changes:
	public delegate void CollectionChange(int index, object value);

	// Declare a delegate type for processing changes:
	public delegate void CollectionClear();
}
