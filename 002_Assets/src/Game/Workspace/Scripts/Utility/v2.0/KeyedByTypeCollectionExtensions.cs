using System.Collections.Generic;

public static class KeyedByTypeCollectionExtensions
{
	// index of the first item that is a T, -1 if there is none
	public static int GetIndexForKey<T>(this KeyedByTypeCollection<object> collection)
	{
		for (int i = 0; i < collection.Count; i++)
		{
			if (collection[i] is T) return i;
		}
		return -1;
	}
}
