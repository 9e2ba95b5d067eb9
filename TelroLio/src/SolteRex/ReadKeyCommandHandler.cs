/*
 * A delegate that returns a byte array and can overwrite the caller's strErr through its ref
 * parameter.
 */
namespace SolteRex
{
	public delegate byte[] ReadKeyCommandHandler(object data, ref string strErr);
}
