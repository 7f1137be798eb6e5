namespace DbObjects
{
	/// <summary>
	/// Where an object stands in the manager: not picked, picked for recompilation, or compiled.
	/// </summary>
	internal enum ObjectType
	{
		Unchecked,
		Checked,
		Processed
	}
}
