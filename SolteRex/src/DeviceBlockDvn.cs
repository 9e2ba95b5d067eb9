using System;

namespace SolteRex
{
	/// <summary>
	/// Блок DVN прибора (1024 байта, раскладка DeviceBlockDvnBase). Модули Стрелец-2 (1 байт, адрес
	/// УС-И) и Спрут (3 байта) передаются в начале резерва заголовка: байт 0 и байты 1-3.
	/// </summary>
	public class DeviceBlockDvn : DeviceBlockDvnBase
	{
		private const int STRELEC2_OFFSET = 0;	// Смещение Стрелец-2 в резерве заголовка
		private const int SPRUT_OFFSET = 1;		// Смещение Спрута в резерве заголовка

		private DeviceBlockStrelec2 _strelec2 = null;
		private DeviceBlockSprut _sprut = null;

		public DeviceBlockStrelec2 Strelec2 { get => _strelec2; set => _strelec2 = value; }
		public DeviceBlockSprut Sprut { get => _sprut; set => _sprut = value; }

		// Интерфейс работает с модулем Стрелец-2 (протокол SP_PROTO_COUNT с адресом УС-И)
		public bool IsStrelec2 { get; set; }
		// 9 - брелоки LiVi с кнопкой принуждения; приходят вместе с последним набором LiVi (IsLivi6)
		public bool IsLivi9 { get; set; }

		public DeviceBlockDvn()
			: base(DeviceBlockBaseTyp.Dvn)
		{
		}

		protected override void OnFactory()
		{
			base.OnFactory();
			Strelec2?.Factory();
			Sprut?.Factory();
		}

		protected override byte[] OnRead()
		{
			if (Strelec2 != null) Strelec2.Buffer.CopyTo(Reserved, STRELEC2_OFFSET);
			if (Sprut != null) Sprut.Buffer.CopyTo(Reserved, SPRUT_OFFSET);

			return base.OnRead();
		}

		protected override bool OnWrite(byte[] buffer)
		{
			bool ret = base.OnWrite(buffer);

			if (Strelec2 != null) Strelec2.Buffer = new byte[] { Reserved[STRELEC2_OFFSET] };
			if (Sprut != null) Sprut.Buffer = new byte[] { Reserved[SPRUT_OFFSET], Reserved[SPRUT_OFFSET + 1], Reserved[SPRUT_OFFSET + 2] };

			return ret;
		}

		protected override void OnSetVerDevice()
		{
			base.OnSetVerDevice();

			IsStrelec2 = TypDevice == MirevelDeviceTyp.SP_TYP_MG3;
			if (IsStrelec2)
			{
				if (Strelec2 == null) Strelec2 = new DeviceBlockStrelec2();
			}
			else
			{
				Strelec2 = null;
			}

			if (TypDevice == MirevelDeviceTyp.SozTx)
			{
				if (Sprut == null) Sprut = new DeviceBlockSprut();
			}
			else
			{
				Sprut = null;
			}

			IsLivi9 = IsLivi6;
		}
	}
}
