using System.Collections.Generic;

public class ZWorld
{
	public string name;
	//rows of partitions, each row by column
	public Dictionary<int, Dictionary<int, ZPartition>> partitions;

	public ZWorld()
	{
		// Starts empty, so rows can be added without a null check.
		partitions = new Dictionary<int, Dictionary<int, ZPartition>>();
	}
}
