/*
 * An output attribute enum with six Siren members followed by three Tech members, so the values
 * run from 0 to 8.
 */
namespace SolteRex
{
	public enum MirevelOutAttribL
	{
		SirenOnExit,
		SirenOnEntrance,
		SirenGuard,
		SirenFire,
		SirenSuppress,
		SirenLink,
		TechTech,
		TechWater,
		TechGas
	}
}
