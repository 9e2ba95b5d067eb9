/*
 * Radio sensor op codes. SensorAdd has no explicit value, so it implicitly takes 0x04, one past
 * LiviBind's 0x03.
 */
namespace SolteRex
{
	public enum RadioSensorOpCode
	{
		SensorSearch = 0x00,
		SensorDelete = 0x05,

		RieltaSearch = -1,

		LiviSearch = 0x01,
		LiviDelete = 0x02,
		LiviBind = 0x03,
		SensorAdd,

	}
}
