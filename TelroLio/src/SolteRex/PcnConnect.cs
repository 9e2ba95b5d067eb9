namespace SolteRex
{
	/// <summary>
	/// Информация о пользователе и сервере для подключения
	/// </summary>
	public class PcnConnect
	{
		public string Name {get; set;}

		public string Addr {get; set;}

		public string Port {get; set;}

		public string User {get; set;}

		public string DllPath {get; set;}

		/// <summary>
		/// All fields start as empty strings, not null. No password is kept here.
		/// </summary>
		public PcnConnect()
		{
			Name    = "";
			Addr    = "";
			Port    = "";
			User    = "";
			DllPath = "";
		}

	}
}
