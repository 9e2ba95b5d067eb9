/*
 * Template operations: Unknow is 0 and the default value, Load is 1 and Save is 2.
 */
namespace SolteRex
{
	public enum TemplatesBaseOperation
	{
		Unknow,
		Load,
		Save
	}
}
