/*
 * A temperature sensor callback that pairs a TempSensorOperation (Unknow, Add or Delete) with
 * untyped data.
 */
namespace SolteRex
{
	public delegate void TempSensorHandler(TempSensorOperation oper, object data);

	public enum TempSensorOperation
	{
		Unknow,
		Add,
		Delete
	}
}
