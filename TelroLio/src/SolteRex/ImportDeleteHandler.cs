/*
 * A delegate with the same shape as ImportAddHandler: a model goes in and a string comes out.
 */
namespace SolteRex
{
	public delegate string ImportDeleteHandler(MirevelDeviceModel model);
}
