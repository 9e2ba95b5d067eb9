namespace SolteRex
{
	/// <summary>
	/// Объект, который переводится в байты обмена с прибором и обратно.
	/// </summary>
	public interface IMarshalBuffer
	{
		byte[] ToBuffer();
		void FromBuffer(byte[] buffer);
	}
}
