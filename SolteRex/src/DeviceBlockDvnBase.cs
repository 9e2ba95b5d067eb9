using System.Collections.Generic;
using System.Windows;

namespace SolteRex
{
	/// <summary>
	/// Класс - блок Devince
	/// </summary>
	public class DeviceBlockDvnBase : DeviceBlockBase
	{
		#region Constants
		/// <summary>
		/// Full block size. Transfers to the device are split by GetPartialSize.
		/// </summary>
		public const int TOTAL_SIZE = 1024; // Размер блока данных

		// Константы
		private const int RESERVED_SIZE = 11;       // Размер зарезервированных бит
		private const int TIMEOUT_DEFAULT = 300;    // По умолчанию
		#endregion

		// Поля
		private MirevelProto _proto;                      // Тип протокола радиоканального датчика/извещателя
		private DeviceSerialConfig _serialConfig;       // Структура описывает параметры порта
		private ushort _timeOut;                        // Ограничение по времени приема сообщения от беспроводного датчика/извещателя, регистрации его
		private ushort _timeCtrlRS485;                  // Ограничение по времени контроля приема сообщения RS485

		// Зарезервированный блок
		private byte[] _reserved;   // Зарезервированные байты

		// Свойства
		private DeviceBlockRielta _rielta = null;
		private DeviceBlockAstraM _astraM = null;
		private DeviceBlockLeo _leo = null;
		private DeviceBlockLivi _livi = null;
		private DeviceBlockPstn _pstn = null;
		private DeviceBlockBolid _bolid = null;
		private DeviceBlockAstra _astra = null;
		private DeviceBlockStrelec _strelec = null;
		private DeviceBlockSlan _slan = null;
		private DeviceBlockRubezh _rubezh = null;
		private DeviceBlockZe _ze = null;

		public MirevelProto Proto { get => _proto; set { if (_proto != value) { _proto = value; OnPropertyChanged(); } } }
		public DeviceSerialConfig SerialConfig { get => _serialConfig; set => _serialConfig = value; }
		public ushort TimeOut { get => _timeOut; set => _timeOut = value; }
		public ushort TimeCtrlRS485 { get => _timeCtrlRS485; set => _timeCtrlRS485 = value; }

		// Зарезервированный блок
		public byte[] Reserved { get => _reserved; set => _reserved = value; }

		// Свойства
		public DeviceBlockRielta Rielta { get => _rielta; set => _rielta = value; }
		public DeviceBlockAstraM AstraM { get => _astraM; set => _astraM = value; }
		public DeviceBlockLeo Leo { get => _leo; set => _leo = value; }
		public DeviceBlockLivi Livi { get => _livi; set => _livi = value; }
		public DeviceBlockPstn Pstn { get => _pstn; set => _pstn = value; }
		public DeviceBlockBolid Bolid { get => _bolid; set => _bolid = value; }
		public DeviceBlockAstra Astra { get => _astra; set => _astra = value; }
		public DeviceBlockStrelec Strelec { get => _strelec; set => _strelec = value; }
		public DeviceBlockSlan Slan { get => _slan; set => _slan = value; }
		public DeviceBlockRubezh Rubezh { get => _rubezh; set => _rubezh = value; }
		public DeviceBlockZe Ze { get => _ze; set => _ze = value; }

		// Rielta
		// 2 - 2021.10.26 - Добавлено новое для 4.3, датчик WTI-L
		public bool IsRielta2 { get; set; }
		// 3 - 2022.04.19 - Добавлено новое для 4.3, датчик OCSD01-400, OCBS-400, OCBSM-400
		public bool IsRielta3 { get; set; }
		// 4 - 2022.04.22 - Добавлено новое для 4.4, датчики OCSD01-85, OCSD01-100-VM,OCSD01-400-VM,
		//                  OCBSM-100-VM, OCBSM-400-VM, DA-08 и устройство 4-кн. ключ RWKA4
		public bool IsRielta4 { get; set; }
		// 5 - 2022.11.02 - Добавлено новое для 4.6, пульты RCAV и датчики, реагирующие на них
		public bool IsRielta5 { get; set; }

		// Livi
		// 2 - 2022.06.29 - Добавлены датчики LASP-P и LSD200-100
		public bool IsLivi2 { get; set; }
		// 3 - 2022.08.10 - Добавлен синий цвет индикации (датчиков 1.0 и 2.0) и датчик LEDW-WS601 – датчик протечки воды
		// &   2022.09.05 - Добавлены датчики LASP-S FLAX1 и LSD wireless
		public bool IsLivi3 { get; set; }
		// 4 - 2023.02.09 - Добавлен датчик LDWS-WS603 – датчик протечки воды провода
		public bool IsLivi4 { get; set; }
		// 5 - 2023.03.30 - Добавлены реле LRM-RL401/LRM-RL401.2, датчик открытия LDCG-DS301, дополнительный канал датчика LDWS-WS603.2
		public bool IsLivi5 { get; set; }
		// 6 - 2023.08.09 - Добавлена возможность регистрации звуковых сирен с питанием 24В
		public bool IsLivi6 { get; set; }

		// Livi - внешняя антенна
		public bool IsLiviExtRadioAntennaSupported { get; set; }
		// Поддежка расширения- ЛАДОГА
		public bool IsExtensionLadogaSupported { get; set; }
		// Поддежка расширения-ЩИТ
		public bool IsExtensionSKP12Supported { get; set; }
		// Поддержка регистрации сверх 99 датчиков Livi
		public bool IsUnLiviSupported { get; set; }
		// Поддержка регистрации сверх 99 шлейфов
		public bool IsUnLadogaSupported { get; set; }

		/// <summary>
		/// Наличие выхода
		/// </summary>
		public bool IsOutletExist
        {
			// Only the Livi protocol can report outputs. This assumes Livi is not null whenever
			// Proto is Livi, and that it holds at least GetRadioSensorsMaxCount() sensors (64
			// under Livi).
			get
            {
				if (Proto == MirevelProto.Livi) 
				{
					int count = GetRadioSensorsMaxCount();

					for (int i = 0; i < count; i++)
					{
						// LTyp 4118 is counted as an output because it is the relay type (see
						// GetRadioSensorsTypeStr).
						if (Livi.Sensors[i].LiviIsOutlet || Livi.Sensors[i].LiviIsSiren || Livi.Sensors[i].LiviIsRelay || Livi.Sensors[i].LTyp == 4118)
							return true;
					}
				}

				return false;
			}
        }

		// Конструктор
		public DeviceBlockDvnBase(DeviceBlockBaseTyp typ) : base(typ)
		{
			// Must be exactly RESERVED_SIZE bytes, because OnRead writes this length into the
			// fixed 24-byte header.
			Reserved = new byte[RESERVED_SIZE];          // зарезервированные байты
			SerialConfig = new DeviceSerialConfig
			(
				9600,                   // Baudrate
				8,                      // Data bits
				MirevelSerialParity.None, // Parity
				MirevelSerialStopbits.SB_10   // Stop bits
			);

			IsRielta2 = true;
			IsRielta3 = true;
			IsRielta4 = true;
			IsRielta5 = true;

			IsLivi2 = true;
			IsLivi3 = true;
			IsLivi4 = true;
			IsLivi5 = true;
			IsLivi6 = true;

			IsLiviExtRadioAntennaSupported = false;
			IsExtensionLadogaSupported = true;
			IsExtensionSKP12Supported = true;

			// Matches the value that OnFactory restores. TimeOut is not set here, so it stays 0
			// until a factory reset or a device read.
			TimeCtrlRS485 = 180;
			IsUnLiviSupported = false;
			IsUnLadogaSupported = false;
		}

		/// <summary>
		/// Panel types that support only one radio protocol always get that protocol, whatever
		/// protoElse is. Ze block typing is checked before device type, so a DvnZe block is always
		/// Ze.
		/// </summary>
		private void ApplyFixedProto(MirevelProto protoElse)
        {
			if (Typ == DeviceBlockBaseTyp.DvnZe)
			{
				Proto = MirevelProto.Ze;
			}
            else if (TypDevice == MirevelDeviceTyp.Mirag_SD_02)
            {
				Proto = MirevelProto.Bin;
			}
			else if (TypDevice == MirevelDeviceTyp.Mirag_A4_02 ||
					TypDevice == MirevelDeviceTyp.Mirag_GE_RX4_01 ||
					TypDevice == MirevelDeviceTyp.Mirag_GE_RX4_02 ||
					TypDevice == MirevelDeviceTyp.Mirag_AXR_01 ||
					TypDevice == MirevelDeviceTyp.Mirag_TR_433L)
			{
				Proto = MirevelProto.Rielta;
			}
			else if (TypDevice == MirevelDeviceTyp.Stemax_TR_Pyronix)
			{
				Proto = MirevelProto.Pyronix;
			}
			else if (TypDevice == MirevelDeviceTyp.Stemax_TR_Astra)
			{
				Proto = MirevelProto.AstraM;
			}
			else
			{
				Proto = protoElse;
			}

		}

		// Методы
		protected override void OnFactory()
		{
			// A new reserved array is created on factory reset, so whatever reserved bytes were
			// read from the device are dropped.
			Reserved = new byte[RESERVED_SIZE];
			// Mirag_GE_iX_01 falls back to ContactID, which selects the Pstn sub-block. All other
			// unfixed devices fall back to None, which means OnRead appends no sub-block.
			if (TypDevice == MirevelDeviceTyp.Mirag_GE_iX_01)
            {
				ApplyFixedProto(MirevelProto.ContactID);
			}
            else
            {
				ApplyFixedProto(MirevelProto.None);
			}
			
			SerialConfig.Baudrate = 9600;
			SerialConfig.Bits = 8;
			SerialConfig.Parity = MirevelSerialParity.None;
			SerialConfig.Stopbits = MirevelSerialStopbits.SB_10;
			TimeOut = TIMEOUT_DEFAULT;
			TimeCtrlRS485 = 180;

			// Factory
			Rielta?.Factory();
			AstraM?.Factory();
			Leo?.Factory();
			Livi?.Factory();
			Ze?.Factory();
			Astra?.Factory();
			Strelec?.Factory();
			Slan?.Factory();
			Bolid?.Factory();
			Pstn?.Factory();
			Rubezh?.Factory();

		}

		// 
		protected override byte[] OnRead()
		{
			ByteList bl = new ByteList();

			bl.AddByte8(Version);         // Версия устройства
			bl.AddByte8((byte)Proto);     // Тип протокола радиоканального датчика/извещателя
			bl.AddBuffer(SerialConfig.Buffer); // Структура описывает параметры порта
			bl.AddByte16(TimeOut, Endianess.Little); 	// Ограничение по времени приема сообщения от беспроводного датчика/извещателя, регистрации его
			bl.AddByte16(TimeCtrlRS485, Endianess.Little);	// Ограничение по времени контроля приема сообщения RS485
			bl.AddBufferLimited(Reserved, RESERVED_SIZE);   // Зарезервированные байты

            // The order of these device checks matches OnWrite: panel types with a fixed sub-block
            // are handled before the Proto switch, so the same bytes round-trip. Mirag_A8_03 is in
            // this list but not in ApplyFixedProto, so its Proto may be something other than
            // Rielta while Rielta data is still written.
            if (TypDevice == MirevelDeviceTyp.Mirag_A4_02 ||
				TypDevice == MirevelDeviceTyp.Mirag_A8_03 ||
				TypDevice == MirevelDeviceTyp.Mirag_GE_RX4_01 || 
				TypDevice == MirevelDeviceTyp.Mirag_GE_RX4_02 ||
				TypDevice == MirevelDeviceTyp.Mirag_AXR_01 || 
				TypDevice == MirevelDeviceTyp.Mirag_TR_433L)
			{
				// Сброс бита КТС
				if (TypDevice == MirevelDeviceTyp.Mirag_TR_433L)
                {
					// Only the first 32 Rielta sensor slots are scanned here, the same cap that
					// GetRadioSensorsMaxCount applies to Rielta, and this loop assumes Rielta is
					// not null, which SetSubblocks guarantees for Mirag_TR_433L.
					for (int i = 0; i < 32; i++)
                    {
						if (Rielta.Sensors[i].IsKts)
                        {
							byte value = Rielta.Sensors[i].Param;

							// Forces bits 4 and 5 on and clears bits 0-2 of Param for panic-button
							// sensors before the block is serialized. Example: Param 0x07 becomes
							// (0x07 | 0x30) & 0xF8 = 0x30. This changes the live sensor object, so
							// reading the block also changes the model.
							value = (byte)(value | 16);
							value = (byte)(value | 32);
							value = (byte)(value & 0b1111_1000);

							Rielta.Sensors[i].Param = value;
						}
					}
				}

				bl.AddBuffer(Rielta.Buffer); // Настройки радиодатчиков (Rielta)
			}
			else if (TypDevice == MirevelDeviceTyp.Stemax_TR_Astra)
            {
				bl.AddBuffer(AstraM.Buffer); // Настройки радиодатчиков (Астра)
			}
            else
            {
                // A Proto with no case here writes only the header. A null sub-block for the
                // chosen Proto throws a NullReferenceException.
                switch (Proto)
				{
					// Настройки радиодатчиков
					case MirevelProto.Rielta:
						bl.AddBuffer(Rielta.Buffer); // Настройки радиодатчиков (Rielta)
						break;
					case MirevelProto.AstraM:
						bl.AddBuffer(AstraM.Buffer); // Настройки радиодатчиков (Астра)
						break;
					case MirevelProto.Leo:
						bl.AddBuffer(Leo.Buffer); // Настройки радиодатчиков (LEO)
						break;
					case MirevelProto.Livi:
						bl.AddBuffer(Livi.Buffer); // Настройки радиодатчиков (LiVi)
						break;
					case MirevelProto.Ze:
						bl.AddBuffer(Ze.Buffer); // Настройки радиодатчиков (Ze)
						break;
					case MirevelProto.Astra:
						bl.AddBuffer(Astra.Buffer); // Настройки радиодатчиков (Astra)
						break;
					case MirevelProto.Strelec:
						bl.AddBuffer(Strelec.Buffer); // Настройки радиодатчиков (Стрелец)
						break;
					case MirevelProto.Bolid:
						bl.AddBuffer(Bolid.Buffer); // Настройки радиодатчиков (Болид)
						break;
					case MirevelProto.ContactID:
						bl.AddBuffer(Pstn.Buffer); // Настройки радиодатчиков (ContactID)
						break;
					case MirevelProto.Slan:
						bl.AddBuffer(Slan.Buffer); // Настройки радиодатчиков (Slan)
						break;
					case MirevelProto.Rubezh:
						bl.AddBuffer(Rubezh.Buffer); // Настройки радиодатчиков (Rubezh)
						break;
				}
			}
			
			
			return bl.Buffer;
		}

		protected override bool OnWrite(byte[] buffer)
		{
			ByteList bl = new ByteList(buffer);

			Version = bl.GetByte8();                                // Версия устройства
			MirevelProto proto = (MirevelProto)bl.GetByte8();           // Тип протокола радиоканального датчика/извещателя
			// The proto byte read from the device is overridden for panel types whose protocol is
			// fixed, so what gets stored can differ from the raw byte. Proto must be set before
			// the sub-block dispatch below, because the switch uses it.
			ApplyFixedProto(proto);

			// The serial config takes exactly 7 bytes. Together with version (1), proto (1), two
			// 16-bit timeouts (4) and reserved (11), the header is 1+1+7+2+2+11 = 24 bytes, and
			// OnRead writes it in this same order.
			SerialConfig.Buffer = bl.GetBuffer(7);                  // Структура описывает параметры порта

			TimeOut = bl.GetByte16(Endianess.Little);               // Ограничение по времени приема сообщения от беспроводного датчика/извещателя, регистрации его
			TimeCtrlRS485 = bl.GetByte16(Endianess.Little);         // Ограничение по времени контроля приема сообщения RS485
			Reserved = bl.GetBuffer(RESERVED_SIZE);                 // Зарезервированные байты

			if (TypDevice == MirevelDeviceTyp.Mirag_A4_02 ||
                TypDevice == MirevelDeviceTyp.Mirag_GE_RX4_01 ||
                TypDevice == MirevelDeviceTyp.Mirag_GE_RX4_02 ||
                TypDevice == MirevelDeviceTyp.Mirag_AXR_01 ||
                TypDevice == MirevelDeviceTyp.Mirag_TR_433L ||
                TypDevice == MirevelDeviceTyp.Mirag_A8_03)
            {
				// GetBuffer(0) takes every byte left after the 24-byte header, so the sub-block
				// always has to come last in the layout and the header length must stay fixed.
				Rielta.Buffer = bl.GetBuffer(0);          // Настройки радиодатчиков (Rielta) - все оставшиеся
			}
			else if (TypDevice == MirevelDeviceTyp.Stemax_TR_Astra)
            {
				AstraM.Buffer = bl.GetBuffer(0);          // Настройки радиодатчиков (Астра) - все оставшиеся
			}
			else
            {
				// Настройки радиодатчиков
				switch (Proto)
				{
					case MirevelProto.Rielta:
						Rielta.Buffer = bl.GetBuffer(0);          // Настройки радиодатчиков (Rielta) - все оставшиеся
						break;
					case MirevelProto.AstraM:
						AstraM.Buffer = bl.GetBuffer(0);            // Настройки радиодатчиков (Астра) - все оставшиеся
						break;
					case MirevelProto.Leo:
						Leo.Buffer = bl.GetBuffer(0);               // Настройки радиодатчиков (LEO) - все оставшиеся
						break;
					case MirevelProto.Livi:
						Livi.Buffer = bl.GetBuffer(0);              // Настройки радиодатчиков (LiVi) - все оставшиеся
						break;
					case MirevelProto.Ze:
						Ze.Buffer = bl.GetBuffer(0);                // Настройки радиодатчиков (Ze) - все оставшиеся
						break;
					case MirevelProto.Astra:
						Astra.Buffer = bl.GetBuffer(0);             // Настройки радиодатчиков (Astra) - все оставшиеся
						break;
					case MirevelProto.Strelec:
						Strelec.Buffer = bl.GetBuffer(0);           // Настройки радиодатчиков (Стрелец) - все оставшиеся
						break;
					case MirevelProto.Bolid:
						Bolid.Buffer = bl.GetBuffer(0);             // Настройки радиодатчиков (Болид) - все оставшиеся
						break;
					case MirevelProto.ContactID:
						Pstn.Buffer = bl.GetBuffer(0);              // Настройки радиодатчиков (ContactID) - все оставшиеся
						break;
					case MirevelProto.Slan:
						Slan.Buffer = bl.GetBuffer(0);              // Настройки радиодатчиков (Slan) - все оставшиеся
						break;
					case MirevelProto.Rubezh:
						Rubezh.Buffer = bl.GetBuffer(0);              // Настройки радиодатчиков (Rubezh) - все оставшиеся
						break;
				}
			}

			return true;
		}

		/// <summary>
		/// Установка доступных подблоков
		/// </summary>
		private void SetSubblocks()
		{
			switch (TypDevice)
			{
				case MirevelDeviceTyp.Mirag_T4_02:
				case MirevelDeviceTyp.Mirag_iT_01:
					if (Bolid == null) Bolid = new DeviceBlockBolid();
					if (Astra == null) Astra = new DeviceBlockAstra();
					if (Strelec == null) Strelec = new DeviceBlockStrelec();
					Rielta = null; AstraM = null; Leo = null; Livi = null; Ze = null; Pstn = null; Slan = null; Rubezh = null;
					break;
				case MirevelDeviceTyp.Mirag_T4_04:
					if (Bolid == null) Bolid = new DeviceBlockBolid();
					if (Rubezh == null) Rubezh = new DeviceBlockRubezh();
					Rielta = null; AstraM = null; Leo = null; Livi = null; Ze = null; Pstn = null; Astra = null; Strelec = null; Slan = null;
					break;
				case MirevelDeviceTyp.Mirag_GE_iX_01:
					if (Pstn == null) Pstn = new DeviceBlockPstn();
					if (Bolid == null) Bolid = new DeviceBlockBolid();
					if (Astra == null) Astra = new DeviceBlockAstra();
					if (Strelec == null) Strelec = new DeviceBlockStrelec();
					if (Rubezh == null) Rubezh = new DeviceBlockRubezh();
					Rielta = null; AstraM = null; Leo = null; Livi = null; Ze = null; Slan = null;
					break;
				case MirevelDeviceTyp.Mirag_M4_03:
				case MirevelDeviceTyp.Mirag_M8_03:
				case MirevelDeviceTyp.Mirag_M8_10:
				case MirevelDeviceTyp.Mirag_M8_11:
					if (Strelec == null) Strelec = new DeviceBlockStrelec();
					Rielta = null; AstraM = null; Leo = null; Livi = null; Ze = null; Pstn = null; Bolid = null; Astra = null; Slan = null; Rubezh = null;
					break;
				case MirevelDeviceTyp.Mirag_A8_01:
					if (Astra == null) Astra = new DeviceBlockAstra();
					if (Strelec == null) Strelec = new DeviceBlockStrelec();
					Rielta = null; AstraM = null; Leo = null; Livi = null; Ze = null; Pstn = null; Bolid = null; Slan = null; Rubezh = null;
					break;
				case MirevelDeviceTyp.Mirag_A4_02:
				case MirevelDeviceTyp.Mirag_GE_RX4_01:
				case MirevelDeviceTyp.Mirag_GE_RX4_02:
				case MirevelDeviceTyp.Mirag_TR_433L:
				case MirevelDeviceTyp.Mirag_AXR_01:
					if (Rielta == null) Rielta = new DeviceBlockRielta();
					AstraM = null;
					Leo = null;
					Livi = null;
					Ze = null;
					Pstn = null;
					Bolid = null; Astra = null; Strelec = null; Slan = null; Rubezh = null;
					break;
				case MirevelDeviceTyp.Mirag_A4_04:
				case MirevelDeviceTyp.STEMAX_SX410:
				case MirevelDeviceTyp.STEMAX_MX840:
				case MirevelDeviceTyp.STEMAX_ESP:
				case MirevelDeviceTyp.Mirag_S4:
				case MirevelDeviceTyp.LiviSmartHub:
				case MirevelDeviceTyp.STEMAX_RX410:
                case MirevelDeviceTyp.Mirag_M8_04:
					// These devices hold either a Livi or a Ze sub-block, never both. The block
					// type (DvnZe) decides which one, not the device.
					if(Typ == DeviceBlockBaseTyp.DvnZe)
                    {
						Livi = null;
						if (Ze == null) Ze = new DeviceBlockZe(); 
					}
					else
                    {
						if (Livi == null) Livi = new DeviceBlockLivi();
						Ze = null; 
					}
					Rielta = null; AstraM = null; Leo = null; Pstn = null; Bolid = null; Astra = null; Strelec = null; Slan = null; Rubezh = null;
					break;
				case MirevelDeviceTyp.STEMAX_MX810:
				case MirevelDeviceTyp.STEMAX_MX820:
				case MirevelDeviceTyp.STEMAX_MX830:
					if (Livi == null) Livi = new DeviceBlockLivi();
					Ze = null;
					if (Leo == null) Leo = new DeviceBlockLeo();
					Rielta = null; AstraM = null; Pstn = null; Bolid = null; Astra = null; Strelec = null; Slan = null; Rubezh = null;
					break;
				case MirevelDeviceTyp.STEMAX_SX810:
				case MirevelDeviceTyp.STEMAX_SX812:
				case MirevelDeviceTyp.STEMAX_SX820:
					if (Rielta == null) Rielta = new DeviceBlockRielta();
					if (Livi == null) Livi = new DeviceBlockLivi();
					Ze = null; AstraM = null; Leo = null; Pstn = null; Bolid = null; Astra = null; Strelec = null; Slan = null; Rubezh = null;
					break;
				case MirevelDeviceTyp.STEMAX_TX440:
					if (Bolid == null) Bolid = new DeviceBlockBolid();
					if (Rubezh == null) Rubezh = new DeviceBlockRubezh();
					Rielta = null; AstraM = null; Leo = null; Livi = null; Ze = null; Pstn = null; Astra = null; Strelec = null; Slan = null;
					break;
				case MirevelDeviceTyp.Stemax_TR_Pyronix:
					Rielta = null; AstraM = null; Leo = null; Livi = null; Ze = null; Pstn = null; Bolid = null; Astra = null; Strelec = null; Slan = null; Rubezh = null;
					break;
				case MirevelDeviceTyp.Stemax_TR_Astra:
					if (AstraM == null) AstraM = new DeviceBlockAstraM();
					Rielta = null; Leo = null; Livi = null; Ze = null; Pstn = null; Bolid = null; Astra = null; Strelec = null; Slan = null; Rubezh = null;
					break;
				case MirevelDeviceTyp.Mirag_A8_03:
					if (Rielta == null) Rielta = new DeviceBlockRielta();
					if (Slan == null) Slan = new DeviceBlockSlan();
					AstraM = null; Leo = null; Livi = null; Ze = null; Pstn = null; Bolid = null; Astra = null; Strelec = null; Rubezh = null;
					break;
				case MirevelDeviceTyp.Mirag_A8_04:
					if (Livi == null) Livi = new DeviceBlockLivi();
					Ze = null;
					if (Slan == null) Slan = new DeviceBlockSlan();
					Rielta = null; AstraM = null; Leo = null; Pstn = null; Bolid = null; Astra = null; Strelec = null; Rubezh = null;
					break;
				// Unknown device types get no sub-blocks at all, so any Proto-based access
				// elsewhere in this class will hit null.
				default:
					Rielta = null; AstraM = null; Leo = null; Livi = null; Ze = null; Pstn = null; Bolid = null; Astra = null; Strelec = null; Slan = null; Rubezh = null;
					break;
			}

		}

		/// <summary>
		/// Установка доступных функций по версии устройства
		/// </summary>
		protected override void OnSetVerDevice()
		{
			// Runs first so that the sub-blocks exist before any flags are derived from the device
			// type.
			SetSubblocks();

			IsLiviExtRadioAntennaSupported = TypDevice == MirevelDeviceTyp.STEMAX_ESP;

			if(TypDevice == MirevelDeviceTyp.Mirag_A4_02)
			{
				// Датчик WTI-L на данной версии устройства не поддерживается
				if (IsVerKnown() && IsVerBelow(1, 3, 1)) IsRielta2 = false; else IsRielta2 = true;

				// Датчик OCSD01-400, OCBS-400, OCBSM-400 на данной версии устройства не поддерживается
				if (IsVerKnown() && IsVerBelow(1, 4, 1)) IsRielta3 = false; else IsRielta3 = true;

				/* Релиз-кандидат 4.4 от 06.02.2023 */
				if (IsVerKnown() && IsVerBelow(1, 4, 3)) IsRielta4 = false; else IsRielta4 = true;

				// Релиз-кандидат 4.6
				if (IsVerKnown() && IsVerBelow(1, 5, 3)) IsRielta5 = false; else IsRielta5 = true;

				IsExtensionLadogaSupported = false;	// Нет "ЛАДОГИ"
				IsExtensionSKP12Supported = false; // Нет "ЩИТ"

				IsUnLiviSupported = false;          // Не поддержка регистрации более 99 датчиков Livi
				IsUnLadogaSupported = false;        // Не поддержка регистрации более 99 шлейфов ЛАДОГА "ЩИТ" "ЩИТ-В8"

				IsLivi2 = false;
				IsLivi3 = false;
				IsLivi4 = false;
				IsLivi5 = false;
				IsLivi6 = false;

			}
			else if (TypDevice == MirevelDeviceTyp.Mirag_A8_03)
			{
				IsRielta2 = true;

				IsRielta3 = true;

				// Датчики OCSD01-85..
				if (IsVerKnown() && IsVerBelow(0, 0, 2)) IsRielta4 = false; else IsRielta4 = true;

				// Пульты RCAV
				if (IsVerKnown() && IsVerBelow(1, 0, 2)) IsRielta5 = false; else IsRielta5 = true;

				IsExtensionLadogaSupported = true;	// Есть "ЛАДОГА"
				// SKP12 (ЩИТ) support for Mirag_A8_03 depends on firmware version, while Ladoga
				// support is always on for it.
				if (IsVerKnown() && IsVerBelow(1, 1, 2)) IsExtensionSKP12Supported = false; else IsExtensionSKP12Supported = true; // Есть "ЩИТ" "ЩИТ-В8"

				IsUnLiviSupported = false;          // Не поддержка регистрации более 99 датчиков Livi
				IsUnLadogaSupported = false;        // Не поддержка регистрации более 99 шлейфов ЛАДОГА "ЩИТ" "ЩИТ-В8"

				IsLivi2 = false;
				IsLivi3 = false;
				IsLivi4 = false;
				IsLivi5 = false;
				IsLivi6 = false;

			}
			else if (TypDevice == MirevelDeviceTyp.Mirag_GE_RX4_01)
			{
				if (IsVerKnown() && IsVerBelow(1, 1, 1)) IsRielta2 = false; else IsRielta2 = true;

				if (IsVerKnown() && IsVerBelow(1, 3, 12)) IsRielta3 = false; else IsRielta3 = true;

				/* Релиз-кандидат 4.4 от 06.02.2023 */
				if (IsVerKnown() && IsVerBelow(1, 3, 14)) IsRielta4 = false; else IsRielta4 = true;

				// Релиз-кандидат 4.6
				if (IsVerKnown() && IsVerBelow(1, 6, 1)) IsRielta5 = false; else IsRielta5 = true;

				IsExtensionLadogaSupported = false;	// Нет "ЛАДОГИ"
				IsExtensionSKP12Supported = false; // Нет "ЩИТ"

				IsUnLiviSupported = false;          // Не поддержка регистрации более 99 датчиков Livi
				IsUnLadogaSupported = false;        // Не поддержка регистрации более 99 шлейфов ЛАДОГА "ЩИТ" "ЩИТ-В8"

				IsLivi2 = false;
				IsLivi3 = false;
				IsLivi4 = false;
				IsLivi5 = false;
				IsLivi6 = false;

			}
			else if (TypDevice == MirevelDeviceTyp.Mirag_GE_RX4_02)
			{
				IsRielta2 = true;

				// Нет Pyronix v1.0.0
				if (IsVerKnown() && IsVerBelow(1, 0, 1)) IsRielta3 = false; else IsRielta3 = true;

				/* Релиз-кандидат 4.4 от 06.02.2023 */
				if (IsVerKnown() && IsVerBelow(1, 1, 1)) IsRielta4 = false; else IsRielta4 = true;

				// Релиз-кандидат 4.6
				if (IsVerKnown() && IsVerBelow(1, 3, 3)) IsRielta5 = false; else IsRielta5 = true;

				IsExtensionLadogaSupported = false;	// Нет "ЛАДОГИ"
				IsExtensionSKP12Supported = false; // Нет "ЩИТ"

				IsUnLiviSupported = false;          // Не поддержка регистрации более 99 датчиков Livi
				IsUnLadogaSupported = false;        // Не поддержка регистрации более 99 шлейфов ЛАДОГА "ЩИТ" "ЩИТ-В8"

				IsLivi2 = false;
				IsLivi3 = false;
				IsLivi4 = false;
				IsLivi5 = false;
				IsLivi6 = false;

			}
			else if(TypDevice == MirevelDeviceTyp.STEMAX_MX810)
			{
				IsRielta2 = false;
				IsRielta3 = false;
				IsRielta4 = false;
				IsRielta5 = false;

				IsExtensionLadogaSupported = false;	// Нет "ЛАДОГИ"
				IsExtensionSKP12Supported = false; // Нет "ЩИТ"

				// IsSupportedByFirmware is set only in some branches. Devices that do not set it
				// keep whatever value it had before.
				IsSupportedByFirmware = true;

				if (IsVerKnown() && IsVerBelow(1, 1, 1)) IsUnLiviSupported = false; else IsUnLiviSupported = true;
				IsUnLadogaSupported = false;				// Не поддержка регистрации более 99 шлейфов ЛАДОГА "ЩИТ" "ЩИТ-В8"
				if (IsVerKnown() && IsVerBelow(1, 1, 8)) IsLivi2 = false; else IsLivi2 = true;         // v1.1.8, Добавлен новый датчик LSP.
				if (IsVerKnown() && IsVerBelow(1, 2, 2)) IsLivi3 = false; else IsLivi3 = true;
				if (IsVerKnown() && IsVerBelow(1, 4, 1)) IsLivi4 = false; else IsLivi4 = true; // v1.4.1, Добавлен - PROTECT LSP. LSP - Бинарное кодирование
				if (IsVerKnown() && IsVerBelow(1, 6, 7)) IsLivi5 = false; else IsLivi5 = true; // v1.6.7, Добавлены реле LRM-RL401/LRM-RL401.2, датчик открытия LDCG-DS301, дополнительный канал датчика LDWS-WS603.2
				if (IsVerKnown() && IsVerBelow(1, 6, 1)) IsLivi6 = false; else IsLivi6 = true;

			}
			else if(TypDevice == MirevelDeviceTyp.STEMAX_ESP || TypDevice == MirevelDeviceTyp.STEMAX_MX840)
            {
				IsRielta2 = false;
				IsRielta3 = false;
				IsRielta4 = false;
				IsRielta5 = false;

				IsExtensionLadogaSupported = false;	// Нет "ЛАДОГИ"
				IsExtensionSKP12Supported = false; // Нет "ЩИТ"

				IsSupportedByFirmware = true;
				IsUnLiviSupported = true;           // v1.1.1, Поддежка регистрации сверх 99 датчиков Livi.
				IsUnLadogaSupported = false;        // Не поддержка регистрации более 99 шлейфов ЛАДОГА "ЩИТ" "ЩИТ-В8"
				IsLivi2 = true;                     // v1.1.8, Добавлен новый датчик LSP.
				IsLivi3 = true;                     // v1.2.2, Добавлен WTI Sobstro.
				IsLivi4 = true;                     // v1.4.1, Добавлен - PROTECT LSP. LSP - Бинарное кодирование
				IsLivi5 = true;						// v1.6.7, Добавлены реле LRM-RL401/LRM-RL401.2, датчик открытия LDCG-DS301, дополнительный канал датчика LDWS-WS603.2
				IsLivi6 = true;                     // v1.1.6, Дополнение к разделу «Добавление/редактирование зоны». В блок «Особенности» Добавлена зона LiVi уличная
													// v1.1.7, добавлены контроль регистрации : наличие «Охранной зоны LiVi»
													// v2.0.0 Добавлен цвет зелёный
			}
			else if(TypDevice == MirevelDeviceTyp.Mirag_M8_04)
            {
				IsRielta2 = false;
				IsRielta3 = false;
				IsRielta4 = false;
				IsRielta5 = false;

				IsExtensionLadogaSupported = false;	// Нет "ЛАДОГИ"
				IsExtensionSKP12Supported = false; // Нет "ЩИТ"

				IsSupportedByFirmware = true;
				IsUnLiviSupported = true;			// v1.1.1, Поддежка регистрации сверх 99 датчиков Livi.
				IsUnLadogaSupported = false;		// Не поддержка регистрации более 99 шлейфов ЛАДОГА "ЩИТ" "ЩИТ-В8"
				IsLivi2 = true;						// v2.1.8, Добавлен новый датчик LSP.
				IsLivi3 = true;						// v1.2.2, Добавлен WTI Sobstro.
				IsLivi4 = true;						// v1.4.1, Добавлен - PROTECT LSP. LSP - Бинарное кодирование
				if (IsVerKnown() && IsVerBelow(0, 0, 5)) IsLivi5 = false; else IsLivi5 = true;  // v1.0.2, добавлены реле LRM-RL401/LRM-RL401.2, датчик открытия LDCG-DS301, дополнительный канал датчика LDWS-WS603.2
				if (IsVerKnown() && IsVerBelow(1, 0, 1)) IsLivi6 = false; else IsLivi6 = true; // v1.0.2, Дополнение к разделу «Добавление/редактирование зоны». В блок «Особенности» Добавлена зона LiVi уличная
													// v1.1.7, добавлены контроль регистрации : наличие «Охранной зоны LiVi»
													// v2.0.0 Добавлен цвет зелёный
			}
			else if(TypDevice == MirevelDeviceTyp.STEMAX_MX820)
            {
				IsRielta2 = false;
				IsRielta3 = false;
				IsRielta4 = false;
				IsRielta5 = false;

				IsExtensionLadogaSupported = false;	// Нет "ЛАДОГИ"
				IsExtensionSKP12Supported = false; // Нет "ЩИТ"

				IsSupportedByFirmware = true;
				IsUnLiviSupported = true;			// v1.1.1, Поддежка регистрации сверх 99 датчиков Livi.
				IsUnLadogaSupported = false;        // Не поддержка регистрации более 99 шлейфов ЛАДОГА "ЩИТ" "ЩИТ-В8"
				if (IsVerKnown() && IsVerBelow(0, 0, 4)) IsLivi2 = false; else IsLivi2 = true;		// v2.1.8, Добавлен новый датчик LSP.
				if (IsVerKnown() && IsVerBelow(0, 0, 5)) IsLivi3 = false; else IsLivi3 = true;        // v1.2.2, Добавлен WTI Sobstro
				if (IsVerKnown() && IsVerBelow(1, 1, 1)) IsLivi4 = false; else IsLivi4 = true;        // v1.4.1, Добавлен - PROTECT LSP. LSP - Бинарное кодирование
				if (IsVerKnown() && IsVerBelow(1, 3, 6)) IsLivi5 = false; else IsLivi5 = true;        // v1.6.7, Добавлены реле LRM-RL401/LRM-RL401.2, датчик открытия LDCG-DS301, дополнительный канал датчика LDWS-WS603.2
				if (IsVerKnown() && IsVerBelow(1, 3, 1)) IsLivi6 = false; else IsLivi6 = true;		// v1.1.6, Дополнение к разделу «Добавление/редактирование зоны». В блок «Особенности» Добавлена зона LiVi уличная
				// v1.1.7, добавлены контроль регистрации : наличие «Охранной зоны LiVi»
				// v2.0.0 Добавлен цвет зелёный
			}
			else if(TypDevice == MirevelDeviceTyp.STEMAX_MX830)
			{
				IsRielta2 = false;
				IsRielta3 = false;
				IsRielta4 = false;
				IsRielta5 = false;

				IsExtensionLadogaSupported = false;	// Нет "ЛАДОГИ"
				IsExtensionSKP12Supported = false; // Нет "ЩИТ"

				IsSupportedByFirmware = true;
				IsUnLiviSupported = true;			// v1.1.1, Поддежка регистрации сверх 99 датчиков Livi.
				IsUnLadogaSupported = false;        // Не поддержка регистрации более 99 шлейфов ЛАДОГА "ЩИТ" "ЩИТ-В8"
				IsLivi2 = true;						// v2.1.8, Добавлен новый датчик LSP.
				IsLivi3 = true;						// v1.0.1, Добавлен WTI Sobstro
				IsLivi4 = true;						// v1.4.1, Добавлен - PROTECT LSP. LSP - Бинарное кодирование
				if (IsVerKnown() && IsVerBelow(0, 0, 3)) IsLivi5 = false; else IsLivi5 = true;        // v1.4.1, Добавлены реле LRM-RL401/LRM-RL401.2, датчик открытия LDCG-DS301, дополнительный канал датчика LDWS-WS603.2
				if (IsVerKnown() && IsVerBelow(0, 0, 3)) IsLivi6 = false; else IsLivi6 = true;		// v1.0.2, Дополнение к разделу «Добавление/редактирование зоны». В блок «Особенности» Добавлена зона LiVi уличная
				// v1.1.7, добавлены контроль регистрации : наличие «Охранной зоны LiVi»
				// v2.0.0 Добавлен цвет зелёный
			}
			else if(TypDevice == MirevelDeviceTyp.STEMAX_SX410)
			{
				IsRielta2 = false;
				IsRielta3 = false;
				IsRielta4 = false;
				IsRielta5 = false;

				IsExtensionLadogaSupported = false;	// Нет "ЛАДОГИ"
				IsExtensionSKP12Supported = false; // Нет "ЩИТ"
				// Firmware older than 1.3.2 turns off both support and over-99 Livi registration
				// together.
				if (IsVerKnown() && IsVerBelow(1, 3, 2)) {
					IsSupportedByFirmware = false;  // v1.3.2 добавлено устройство STEMAX SX410 v4.3.2 - MIREVEL TX - Стемакс SX410 Гибридное устройство предназначено для систем охранной сигнализации
					IsUnLiviSupported = false;
				} else {							
					IsSupportedByFirmware = true;   
					IsUnLiviSupported = true;		// v1.3.2, STEMAX SX410 поддержка регистрации сверх 99-и датчиков Liv
				}
				IsUnLadogaSupported = false;        // Не поддержка регистрации более 99 шлейфов ЛАДОГА "ЩИТ" "ЩИТ-В8"

				if (IsVerKnown() && IsVerBelow(1, 5, 1)) IsLivi2 = false; else IsLivi2 = true;        // v1.5.1, Добавлен новый датчик - LSP.
				if (IsVerKnown() && IsVerBelow(1, 5, 2)) IsLivi3 = false; else IsLivi3 = true;        // v1.5.2, Добавлен WTI Sobstro.
				if (IsVerKnown() && IsVerBelow(1, 7, 1)) IsLivi4 = false; else IsLivi4 = true;        // v1.7.1, Добавлен - PROTECT LSP. LSP - Бинарное кодирование
				if (IsVerKnown() && IsVerBelow(1, 8, 3)) IsLivi5 = false; else IsLivi5 = true;        // v1.8.3, Добавлены реле LRM-RL401/LRM-RL401.2, датчик открытия LDCG-DS301, дополнительный канал датчика LDWS-WS603.2
				if (IsVerKnown() && IsVerBelow(1, 9, 1)) IsLivi6 = false; else IsLivi6 = true;		// v1.9.1, Дополнение к разделу «Добавление/редактирование зоны». В блок «Особенности» Добавлена зона LiVi уличная
				// v1.1.7, добавлены контроль регистрации : наличие «Охранной зоны LiVi»
				// v2.0.0 Добавлен цвет зелёный
			}
			else if(TypDevice == MirevelDeviceTyp.Mirag_S4)
            {
				IsRielta2 = false;
				IsRielta3 = false;
				IsRielta4 = false;
				IsRielta5 = false;

				IsExtensionLadogaSupported = false;	// Нет "ЛАДОГИ"
				IsExtensionSKP12Supported = false; // Нет "ЩИТ"

				IsSupportedByFirmware = true;
				IsUnLiviSupported = true;			// v1.1.1, Поддежка регистрации сверх 99 датчиков Livi.
				IsUnLadogaSupported = false;        // Не поддержка регистрации более 99 шлейфов ЛАДОГА "ЩИТ" "ЩИТ-В8"
				IsLivi2 = true;						// v2.1.8, Добавлен новый датчик LSP.
				IsLivi3 = true;						// v1.2.2, Добавлен WTI Sobstro.
				IsLivi4 = true;						// v1.4.1, Добавлен - PROTECT LSP. LSP - Бинарное кодирование
				if (IsVerKnown() && IsVerBelow(1, 0, 1)) IsLivi5 = false; else IsLivi5 = true;		// v1.0.1, добавлены реле LRM-RL401/LRM-RL401.2, датчик открытия LDCG-DS301, дополнительный канал датчика LDWS-WS603.2
				if (IsVerKnown() && IsVerBelow(1, 0, 2)) IsLivi6 = false; else IsLivi6 = true;		// v1.0.2, Дополнение к разделу «Добавление/редактирование зоны». В блок «Особенности» Добавлена зона LiVi уличная
				// v1.1.7, добавлены контроль регистрации : наличие «Охранной зоны LiVi»
				// v2.0.0 Добавлен цвет зелёный
			}
			else if(TypDevice == MirevelDeviceTyp.LiviSmartHub)
            {
				IsRielta2 = false;
				IsRielta3 = false;
				IsRielta4 = false;
				IsRielta5 = false;

				IsExtensionLadogaSupported = false;	// Нет "ЛАДОГИ"
				IsExtensionSKP12Supported = false; // Нет "ЩИТ"

				IsSupportedByFirmware = true;
				IsUnLiviSupported = true;			// v1.1.1, Поддежка регистрации сверх 99 датчиков Livi.
				IsUnLadogaSupported = false;        // Не поддержка регистрации более 99 шлейфов ЛАДОГА "ЩИТ" "ЩИТ-В8"
				IsLivi2 = true;						// v2.1.8, Добавлен новый датчик LSP.
				IsLivi3 = true;						// v1.2.2, Добавлен WTI Sobstro.
				IsLivi4 = true;						// v1.4.1, Добавлен - PROTECT LSP. LSP - Бинарное кодирование
				IsLivi5 = true;						// v1.0.1, добавлены реле LRM-RL401/LRM-RL401.2, датчик открытия LDCG-DS301, дополнительный канал датчика LDWS-WS603.2
				if (IsVerKnown() && IsVerBelow(1, 10, 1)) IsLivi6 = false; else IsLivi6 = true;		// v1.10.1, Дополнение к разделу «Добавление/редактирование зоны». В блок «Особенности» Добавлена зона LiVi уличная
				// v1.1.7, добавлены контроль регистрации : наличие «Охранной зоны LiVi»
				// v2.0.0 Добавлен цвет зелёный
			}
			else if(TypDevice == MirevelDeviceTyp.STEMAX_RX410)
			{
				IsRielta2 = false;
				IsRielta3 = false;
				IsRielta4 = false;
				IsRielta5 = false;

				IsExtensionLadogaSupported = false;	// Нет "ЛАДОГИ"
				IsExtensionSKP12Supported = false; // Нет "ЩИТ"

				IsSupportedByFirmware = true;
				IsUnLiviSupported = true;			// v1.1.1, Поддежка регистрации сверх 99 датчиков Livi.
				IsUnLadogaSupported = false;        // Не поддержка регистрации более 99 шлейфов ЛАДОГА "ЩИТ" "ЩИТ-В8"
				IsLivi2 = true;                     // v1.0.3, Добавлен новый датчик LSP.
				IsLivi3 = true;                     // v1.0.3, Добавлен WTI Sobstro.
				IsLivi4 = true;                     // v1.0.3, Добавлен - PROTECT LSP. LSP - Бинарное кодирование
				IsLivi5 = true;                     // v1.0.3, добавлены реле LRM-RL401/LRM-RL401.2, датчик открытия LDCG-DS301, дополнительный канал датчика LDWS-WS603.2
				if (IsVerKnown() && IsVerBelow(0, 0, 3)) IsLivi6 = false; else IsLivi6 = true;       // v0.0.3, Дополнение к разделу «Добавление/редактирование зоны». В блок «Особенности» Добавлена зона LiVi уличная
			}
			else if(TypDevice == MirevelDeviceTyp.STEMAX_SX810)
			{
				IsRielta2 = true;
				IsRielta3 = true;
				IsRielta4 = true;
				IsRielta5 = true;

				IsExtensionLadogaSupported = false;	// Нет "ЛАДОГИ"
				IsExtensionSKP12Supported = false; // Нет "ЩИТ"

				if (IsVerKnown() && IsVerBelow(1, 1, 2)) IsUnLiviSupported = false; else IsUnLiviSupported = true;
				IsUnLadogaSupported = true;

				// One threshold controls both Livi2 and Livi3 on this device.
				if (IsVerKnown() && IsVerBelow(1, 1, 6)) { IsLivi2 = false; IsLivi3 = false; } else { IsLivi2 = true; IsLivi3 = true; }
				if (IsVerKnown() && IsVerBelow(1, 3, 1)) IsLivi4 = false; else IsLivi4 = true;
				if (IsVerKnown() && IsVerBelow(1, 5, 2)) IsLivi5 = false; else IsLivi5 = true;
				if (IsVerKnown() && IsVerBelow(1, 6, 2)) IsLivi6 = false; else IsLivi6 = true;

			}
			else if(TypDevice == MirevelDeviceTyp.STEMAX_SX812)
			{
				IsRielta2 = true;
				IsRielta3 = true;
				IsRielta4 = true;
				IsRielta5 = true;

				IsExtensionLadogaSupported = false;	// Нет "ЛАДОГИ"
				IsExtensionSKP12Supported = false; // Нет "ЩИТ"

				IsUnLiviSupported = true;
				IsUnLadogaSupported = false;

				IsLivi2 = true;
				IsLivi3 = true;
				IsLivi4 = true;
				IsLivi5 = true;
				IsLivi6 = true;

			}
			else if(TypDevice == MirevelDeviceTyp.STEMAX_SX820)
			{
				IsRielta2 = true;
				IsRielta3 = true;
				IsRielta4 = true;
				IsRielta5 = true;

				IsExtensionLadogaSupported = false; // Нет "ЛАДОГИ"
				IsExtensionSKP12Supported = false;  // Нет "ЩИТ"

				if (IsVerKnown() && IsVerBelow(1, 0, 2)) IsUnLiviSupported = false; else IsUnLiviSupported = true;
				IsUnLadogaSupported = true;

				if (IsVerKnown() && IsVerBelow(1, 0, 7)) { IsLivi2 = false; IsLivi3 = false; } else { IsLivi2 = true; IsLivi3 = true; }
				if (IsVerKnown() && IsVerBelow(1, 2, 1)) IsLivi4 = false; else IsLivi4 = true;
				if (IsVerKnown() && IsVerBelow(1, 4, 2)) IsLivi5 = false; else IsLivi5 = true;
				if (IsVerKnown() && IsVerBelow(1, 4, 3)) IsLivi6 = false; else IsLivi6 = true;

			}
			else if(TypDevice == MirevelDeviceTyp.Mirag_AXR_01)
			{
				IsRielta2 = true;		// WTI-L

				if (IsVerKnown() && IsVerBelow(1, 0, 1)) IsRielta3 = false; else IsRielta3 = true;	// Pyronix

				if (IsVerKnown() && IsVerBelow(1, 1, 4)) IsRielta4 = false; else IsRielta4 = true;  // OCSD01-85..

				// Пульты RCAV и датчики, реагирующие на них
				if (IsVerKnown() && IsVerBelow(1, 2, 2)) IsRielta5 = false; else IsRielta5 = true;

				IsExtensionLadogaSupported = false; // Нет "ЛАДОГИ"
				IsExtensionSKP12Supported = false;  // Нет "ЩИТ"

				IsUnLiviSupported = false;          // Не поддержка регистрации более 99 датчиков Livi
				IsUnLadogaSupported = false;        // Не поддержка регистрации более 99 шлейфов ЛАДОГА "ЩИТ" "ЩИТ-В8"

				IsLivi2 = false;
				IsLivi3 = false;
				IsLivi4 = false;
				IsLivi5 = false;
				IsLivi6 = false;
			}
			else if(TypDevice == MirevelDeviceTyp.Mirag_TR_433L)
			{
				IsRielta2 = true;		// WTI-L
				IsRielta3 = true;	// Pyronix

				if (IsVerKnown() && IsVerBelow(0, 0, 4)) IsRielta4 = false; else IsRielta4 = true;     // OCSD01-85..

				// Пульты RCAV и датчики, реагирующие на них
				if (IsVerKnown() && IsVerBelow(1, 0, 1)) IsRielta5 = false; else IsRielta5 = true;

				IsExtensionLadogaSupported = false; // Нет "ЛАДОГИ"
				IsExtensionSKP12Supported = false;  // Нет "ЩИТ"

				IsUnLiviSupported = false;          // Не поддержка регистрации более 99 датчиков Livi
				IsUnLadogaSupported = false;        // Не поддержка регистрации более 99 шлейфов ЛАДОГА "ЩИТ" "ЩИТ-В8"

				IsLivi2 = false;
				IsLivi3 = false;
				IsLivi4 = false;
				IsLivi5 = false;
				IsLivi6 = false;

			}
			else if (TypDevice == MirevelDeviceTyp.Stemax_TR_Pyronix ||
				TypDevice == MirevelDeviceTyp.Stemax_TR_Astra)
			{
				IsRielta2 = true;   // WTI-L
				IsRielta3 = true;   // Pyronix
				IsRielta4 = true;   // OCSD01-85..
				IsRielta5 = false;  // RCAV

				IsExtensionLadogaSupported = false; // Нет "ЛАДОГИ"
				IsExtensionSKP12Supported = false;  // Нет "ЩИТ"

				IsUnLiviSupported = false;          // Не поддержка регистрации более 99 датчиков Livi
				IsUnLadogaSupported = false;        // Не поддержка регистрации более 99 шлейфов ЛАДОГА "ЩИТ" "ЩИТ-В8"

				IsLivi2 = false;
				IsLivi3 = false;
				IsLivi4 = false;
				IsLivi5 = false;
				IsLivi6 = false;

			}
			else if(TypDevice == MirevelDeviceTyp.Mirag_A4_04)
			{
				IsRielta2 = false;
				IsRielta3 = false;
				IsRielta4 = false;
				IsRielta5 = false;

				IsExtensionLadogaSupported = false; // Нет "ЛАДОГИ"
				IsExtensionSKP12Supported = false;  // Нет "ЩИТ"

				IsUnLiviSupported = true;

				IsUnLadogaSupported = false;		// Не поддержка регистрации более 99 шлейфов ЛАДОГА "ЩИТ" "ЩИТ-В8"

				IsLivi2 = true;
				IsLivi3 = true;
				IsLivi4 = true;
				if (IsVerKnown() && IsVerBelow(1, 1, 2)) IsLivi5 = false; else IsLivi5 = true;		// v1.4.1, Добавлены реле LRM-RL401/LRM-RL401.2, датчик открытия LDCG-DS301, дополнительный канал датчика LDWS-WS603.2
				if (IsVerKnown() && IsVerBelow(1, 1, 2)) IsLivi6 = false; else IsLivi6 = true;		// v1.1.6, Дополнение к разделу «Добавление/редактирование зоны». В блок «Особенности» Добавлена зона LiVi уличная
				// v1.1.7, добавлены контроль регистрации : наличие «Охранной зоны LiVi»
				// v2.0.0 Добавлен цвет зелёный
			}
			else if(TypDevice == MirevelDeviceTyp.Mirag_A8_04)
            {
				IsRielta2 = false;
				IsRielta3 = false;
				IsRielta4 = false;
				IsRielta5 = false;

				IsExtensionLadogaSupported = false;		// Нет "ЛАДОГИ"
				IsExtensionSKP12Supported = true;		// Есть "ЩИТ"

				IsUnLiviSupported = true;
				IsUnLadogaSupported = false;				// Нет Не поддержка регистрации более 99 шлейфов ЛАДОГА "ЩИТ" "ЩИТ-В8"

				IsLivi2 = true;
				IsLivi3 = true;
				IsLivi4 = true;
				if (IsVerKnown() && IsVerBelow(1, 0, 1)) IsLivi5 = false; else IsLivi5 = true;		// v1.0.1, Добавлены реле LRM-RL401/LRM-RL401.2, датчик открытия LDCG-DS301, дополнительный канал датчика LDWS-WS603.2
				if (IsVerKnown() && IsVerBelow(1, 0, 1)) IsLivi6 = false; else IsLivi6 = true;		// v1.0.1, Дополнение к разделу «Добавление/редактирование зоны». В блок «Особенности» Добавлена зона LiVi уличная
				// v1.1.7, добавлены контроль регистрации : наличие «Охранной зоны LiVi»
				// v2.0.0 Добавлен цвет зелёный
			}
			else
			{
				IsRielta2 = false;
				IsRielta3 = false;
				IsRielta4 = false;
				IsRielta5 = false;

				IsExtensionLadogaSupported = false; // Нет "ЛАДОГИ"
				IsExtensionSKP12Supported = false;  // Нет "ЩИТ"

				IsUnLiviSupported = false;
				IsUnLadogaSupported = false;

				IsLivi2 = false;
				IsLivi3 = false;
				IsLivi4 = false;
				IsLivi5 = false;
				IsLivi6 = false;
			}
		}

		/// <summary>
		/// Количество частей
		/// </summary>
		public override int GetPartialParts()
		{
			// Uses ceiling division. Example: Size 1024 with a part size of 205 gives 4 full parts
			// plus a remainder of 204 bytes, so 5 parts.
			int fullParts = Size / GetPartialSize();
			int plus = (((Size % GetPartialSize()) > 0) ? (1) : (0));
			return fullParts + plus;
		}

		/// <summary>
		/// Размер частей PART_SIZE
		/// </summary>
		public override int GetPartialSize()
		{
			// Each part sent to the device is 205 bytes, and GetPartialParts splits the block on
			// this size.
			return 205;
		}

		/// <summary>
		/// Получение списка индексов радиосенсоров
		/// </summary>
		/// <returns></returns>
		public List<int> GetRadioSensorsList(bool isIncludeHidden = false)
        {
			List<int> list = new List<int>();

			int count = GetRadioSensorsMaxCount();

			// Indices in this list are sensor slots in use. A type or Clver value of 0 marks an
			// empty slot.
			if (TypDevice == MirevelDeviceTyp.Stemax_TR_Astra)
			{
				for (int i = 0; i < count; i++)
					if (AstraM.Sensors[i].AstraMType != 0)
						list.Add(i);

			}
			else if (Proto == MirevelProto.Livi)
			{
				for (int i = 0; i < count; i++)
					if (Livi.Sensors[i].LTyp != 0)
						if (isIncludeHidden || !Livi.Sensors[i].LiviIsKeyFob || Livi.Sensors[i].LNumCh == 0)
							list.Add(i);

			}
			else if (Proto == MirevelProto.Leo)
			{
				for (int i = 0; i < count; i++)
					if (Leo.Sensors[i].LeoType != 0)
						list.Add(i);
			}
			else if (Proto == MirevelProto.Slan || Proto == MirevelProto.Rubezh)
			{

			}
			else
			{
				// Rielta may be null for devices whose Proto falls into this branch. In that case
				// the list is empty instead of throwing.
				if (Rielta != null)
					for (int i = 0; i < count; i++)
						if (Rielta.Sensors[i].Clver != 0)
							list.Add(i);
			}

			return list;
		}

		/// <summary>
		/// Получение максимального количества радиосенсоров
		/// </summary>
		/// <returns></returns>
		public int GetRadioSensorsMaxCount()
        {
			// MX840 always has 64 radio slots. Every other device has 64 slots minus its wired
			// loops, then a cap that depends on protocol.
			if (TypDevice == MirevelDeviceTyp.STEMAX_MX840)
				return 64;

			// Example: a device with 8 wired loops leaves 56 slots. That becomes 48 for TR_Astra
			// and 32 for Rielta and other protocols, while Livi is forced to 64 and Leo to 99,
			// ignoring the loops.
			int count = 64 - MirevelDeviceModelConst.GetShlsCount(TypDevice);

			// Pyronix returns the raw remainder with no cap.
			if (TypDevice == MirevelDeviceTyp.Stemax_TR_Pyronix)
				return count;
			else if (TypDevice == MirevelDeviceTyp.Stemax_TR_Astra)
			{
				count = (count > 48) ? 48 : count;
			}
			else if (Proto == MirevelProto.Livi)
            {
				count = 64;
			}
			else if (Proto == MirevelProto.Leo)
			{
				count = 99;
			}
			else
			{
				count = (count > 32) ? 32 : count;
			}

			return count;
		}

		/// <summary>
		/// Получение типа структуры сенсора по индексу
		/// </summary>
		/// <param name="idx"></param>
		/// <returns></returns>
		public DeviceBlockShl GetRadioSensorsBlockShl(int idx)
		{
			DeviceBlockShl shl;

			// Returns null for Rubezh. Callers have to handle a null result.
			if (TypDevice == MirevelDeviceTyp.Stemax_TR_Astra)
				shl = AstraM.Sensors[idx].Shl;
			else if (Proto == MirevelProto.Livi)
				shl = Livi.Sensors[idx].Shl;
			else if (Proto == MirevelProto.Leo)
				shl = Leo.Sensors[idx].Shl;
			else if (Proto == MirevelProto.Slan)
				shl = Slan.Sensors[idx];
			else if (Proto == MirevelProto.Rubezh)
				shl = null;
			else
				shl = Rielta.Sensors[idx].Shl;

			return shl;
		}

		/// <summary>
		/// Получение наименования типа радиодатчика
		/// </summary>
		/// <param name="idx"></param>
		/// <returns></returns>
		public string GetRadioSensorsTypeStr(int idx)
		{
			if (TypDevice == MirevelDeviceTyp.Stemax_TR_Astra)
            {
				var sensor = AstraM.Sensors[idx];
				var type = RadioSensorsTypes.GetRadioSensorsByType(0, sensor.AstraMType, this);
				return type.Title;
			}
			else if(Proto == MirevelProto.Livi)
            {
				DeviceBlockLiviSensor liviSensor = Livi.Sensors[idx];

				if (liviSensor.LTyp != 0)
				{
					RadioSensor sensor = RadioSensorsTypes.GetRadioSensorsByType(0, liviSensor.LTyp, this);

					// LTyp 4111 is labeled by channel A/B in the same way as water-leak sensors.
					if (liviSensor.LiviIsWaterLeak || liviSensor.LTyp == 4111)
					{
						return sensor.Title + " (" + Application.Current.FindResource("ch").ToString() + " " + ((liviSensor.LNumCh == 0) ? ("A") : ("B")) + ")";
					}
					else if (liviSensor.LiviIsGlass)
					{
						return sensor.Title + " (" + ((liviSensor.LNumCh == 0) ? (Application.Current.FindResource("breaking").ToString()) : (Application.Current.FindResource("reedSwitch").ToString())) + ")";
					}
					else if (liviSensor.LTyp == 4118)   // RELAY
					{
						return sensor.Title + " (" + Application.Current.FindResource("liviRel").ToString() + " " + ((liviSensor.LNumCh == 0) ? ("R") : ("L")) + ")";
					}
					else
					{
						return sensor.Title;
					}
				}
			}
			else if(Proto == MirevelProto.Leo)
            {
				DeviceBlockLeoSensor leoSensor = Leo.Sensors[idx];

				if (leoSensor.LeoType != 0)
				{
					RadioSensor sensor = RadioSensorsTypes.GetRadioSensorsByType(0, leoSensor.LeoType, this);

					return sensor.Title;
				}
			}
			else if (Proto == MirevelProto.Slan)
			{
				DeviceBlockShl shl = Slan.Sensors[idx];

				return RadioSensorsTypes.GetRadioSensorsByType(0, (int)shl.Typ, this).Title;
			}
			else if (Proto != MirevelProto.Rubezh)
			{
				DeviceBlockRieltaSensor rieltaSensor = Rielta.Sensors[idx];

				if (rieltaSensor.Clver != 0)
				{
					// From IsRielta2 onward, Rielta names come from the shared radio sensor table.
					// Older firmware uses the Rielta-specific table, which also needs Desc.
					if (IsRielta2)
						return RadioSensorsTypes.GetRadioSensorsByType(rieltaSensor.Clver, rieltaSensor.Info, this).Title;
					else
						return RieltaSensorsTypes.GetRieltaSensorsByType(rieltaSensor.Clver, rieltaSensor.Info, rieltaSensor.Desc).Title;
				}
			}

			// An empty slot, or Proto Rubezh, gives an empty name.
			return "";
		}

		/// <summary>
		/// Конвертация уровня шума в деления
		/// </summary>
		/// <param name="rssi"></param>
		/// <returns></returns>
		public sbyte ConvNoiseToSticks(sbyte rssi)
		{
			// Pyronix noise is a positive scale. Values of 100 and above, and all negative sbyte
			// values (raw bytes 128 and up), give 0 bars.
			if (TypDevice == MirevelDeviceTyp.Stemax_TR_Pyronix)
			{
				// Возвращается 1, 2, 3, 4, 5
				if (rssi < 20) return 1;  
				else if (rssi < 40) return 2;    
				else if (rssi < 60) return 3;    
				else if (rssi < 80) return 4;          
				else if (rssi < 100) return 5;     
				else return 0;
			}
			else if( TypDevice == MirevelDeviceTyp.STEMAX_SX410 ||
					 TypDevice == MirevelDeviceTyp.Mirag_S4 ||		 
					 TypDevice == MirevelDeviceTyp.LiviSmartHub ||
					 TypDevice == MirevelDeviceTyp.STEMAX_RX410 ||
					 TypDevice == MirevelDeviceTyp.STEMAX_SX810 ||
					 TypDevice == MirevelDeviceTyp.STEMAX_SX812 ||
					 TypDevice == MirevelDeviceTyp.STEMAX_SX820 ||
					 TypDevice == MirevelDeviceTyp.STEMAX_MX810 ||
					 TypDevice == MirevelDeviceTyp.STEMAX_ESP ||
					 TypDevice == MirevelDeviceTyp.Mirag_M8_04 ||
					 TypDevice == MirevelDeviceTyp.STEMAX_MX820 ||
					 TypDevice == MirevelDeviceTyp.STEMAX_MX830 ||
					 TypDevice == MirevelDeviceTyp.STEMAX_MX840 ||
					 TypDevice == MirevelDeviceTyp.Mirag_A4_04 ||
					 TypDevice == MirevelDeviceTyp.Mirag_A8_04)
			{
				// On these devices only the Livi protocol is mapped. Any other protocol falls
				// through to 0, meaning no data.
				if(Proto == MirevelProto.Livi)
                {
					// Если noiseLeft меньше или равно -110, то уровень шумов отображается одним делением красного цвета
					if (rssi < -110) return 1;
					// Если noiseLeft меньше или равно -105 ,то уровень шумов отображается двумя делением красного цвета
					else if (rssi < -105) return 2;
					// Если noiseLeft меньше или равно -100 ,то уровень шумов отображается тремя делением желтого цвета
					else if (rssi < -100) return 3;
					// Если noiseLeft меньше или равно -95 ,то уровень шумов отображается четырьмя делением зелёного цвета
					else if (rssi < -95) return 4;
					// Если noiseLeft не 0, то уровень шумов отображается пятью делением зелёного цвета
					else if (rssi < 0) return 5;
					// Если noiseLeft 0, то ставим уровень 0 – нет данных
					else return 0;
				}
			}

			return 0;
		}

		/// <summary>
		/// Конвертация уровня шума в текст
		/// </summary>
		/// <param name="rssi"></param>
		/// <returns></returns>
		public string ConvNoiseToText(sbyte rssi)
		{
			if(TypDevice == MirevelDeviceTyp.Stemax_TR_Pyronix)
            {
				// The Pyronix value is an unsigned byte sent in an sbyte. Example: sbyte -56
				// becomes 200, which gives 200*100/255 = 78 %. Raw values 0 and 1 mean not
				// determined.
				byte rssiWithoutSign = (byte)rssi;

				if (rssiWithoutSign > 1)
					return ((rssiWithoutSign * 100) / 255).ToString() + " %";
			}
			else if(rssi < 0)
            {
				return rssi.ToString() + " " + Application.Current.FindResource("leveldB").ToString();
			}
			
			return Application.Current.FindResource("notDetermined").ToString();
		}

		/// <summary>
		/// Конвертация уровня RSSI в деления
		/// </summary>
		/// <param name="rssi"></param>
		/// <returns></returns>
		public sbyte ConvRssiToSticks(sbyte rssi)
		{
			if (TypDevice == MirevelDeviceTyp.STEMAX_SX410 ||
				TypDevice == MirevelDeviceTyp.Mirag_S4 || 
				TypDevice == MirevelDeviceTyp.LiviSmartHub ||
				TypDevice == MirevelDeviceTyp.STEMAX_RX410 ||
				TypDevice == MirevelDeviceTyp.STEMAX_SX810 ||
				TypDevice == MirevelDeviceTyp.STEMAX_SX812 ||
				TypDevice == MirevelDeviceTyp.STEMAX_SX820 ||
				TypDevice == MirevelDeviceTyp.STEMAX_MX810 ||
				TypDevice == MirevelDeviceTyp.STEMAX_ESP ||
				TypDevice == MirevelDeviceTyp.Mirag_M8_04 ||
				TypDevice == MirevelDeviceTyp.STEMAX_MX820 ||
				TypDevice == MirevelDeviceTyp.STEMAX_MX830 ||
				TypDevice == MirevelDeviceTyp.STEMAX_MX840 ||
				TypDevice == MirevelDeviceTyp.Mirag_A4_04 ||
				TypDevice == MirevelDeviceTyp.Mirag_A8_04)
			{
				if(Proto == MirevelProto.Livi)
                {
					if (rssi < -100) return 1;
					else if (rssi < -95) return 2;
					else if (rssi < -90) return 3;
					else if (rssi < -85) return 4;
					else if (rssi < 0) return 5;
					else return 0;
                }
				else if(Proto == MirevelProto.Rielta || Proto == MirevelProto.Slan)
                {
					if (rssi < -110) return 1;
					else if (rssi < -100) return 2;
					else if (rssi < -90) return 3;
					else if (rssi < -80) return 4;
					else if (rssi < 0) return 5;
					else return 0;
				}

				return 0;
			}
			else if(TypDevice == MirevelDeviceTyp.Mirag_AXR_01 ||
				TypDevice == MirevelDeviceTyp.Mirag_GE_RX4_02 ||
				TypDevice == MirevelDeviceTyp.Mirag_TR_433L ||
				TypDevice == MirevelDeviceTyp.Mirag_A8_03)
            {
				if (rssi < -110) return 1;
				else if (rssi < -100) return 2;
				else if (rssi < -90) return 3;
				else if (rssi < -80) return 4;
				else if (rssi < 0) return 5;
				else return 0;
			}
			else if(TypDevice == MirevelDeviceTyp.Stemax_TR_Pyronix)
            {
				// Pyronix RSSI is read as an unsigned byte 0-255. Values 0 and 1 fall outside
				// every band and give 0 bars, matching IsRssiValidForGraph.
				byte rssiWithoutSign = (byte)rssi;

				if (2 <= rssiWithoutSign && rssiWithoutSign <= 6) return 1;
				else if (7 <= rssiWithoutSign && rssiWithoutSign <= 16) return 2;
				else if (17 <= rssiWithoutSign && rssiWithoutSign <= 69) return 3;
				else if (70 <= rssiWithoutSign && rssiWithoutSign <= 79) return 4;
				else if (80 <= rssiWithoutSign && rssiWithoutSign <= 255) return 5;
				else return 0;
			}
			else if(TypDevice == MirevelDeviceTyp.Stemax_TR_Astra)
            {
				// The Astra scale tops out at 13. Raw 0 gives 0 bars, and anything from 13 to 255
				// gives 5.
				byte rssiWithoutSign = (byte)rssi;

				if (0 < rssiWithoutSign && rssiWithoutSign <= 3)
					return 1;
				else if (4 <= rssiWithoutSign && rssiWithoutSign <= 6)
					return 2;
				else if (7 <= rssiWithoutSign && rssiWithoutSign <= 9)
					return 3;
				else if (10 <= rssiWithoutSign && rssiWithoutSign <= 12)
					return 4;
				else if (13 <= rssiWithoutSign && rssiWithoutSign <= 255)
					return 5;
				else
					return 0;
			}
			else if(TypDevice == MirevelDeviceTyp.Mirag_GE_RX4_01)
            {
				if (rssi < -103) return 1;
				else if (rssi < -86) return 2;
				else if (rssi < -69) return 3;
				else if (rssi < -52) return 4;
				else if (rssi < 0) return 5;
				else return 0;
			}

			// The default dBm scale uses 20 dB steps and is used for every device not matched
			// above.
			if (rssi < -100) return 1;
			else if (rssi < -80) return 2;
			else if (rssi < -60) return 3;
			else if (rssi < -40) return 4;
			else if (rssi < 0) return 5;
			else return 0;
		}

		/// <summary>
		/// Конвертация уровня RSSI в текст
		/// </summary>
		/// <param name="rssi"></param>
		/// <returns></returns>
		public string ConvRssiToText(sbyte rssi)
		{
			if(TypDevice == MirevelDeviceTyp.Stemax_TR_Pyronix)
            {
				byte rssiWithoutSign = (byte)rssi;

				if (rssiWithoutSign > 1)
					return ((rssiWithoutSign * 100) / 255).ToString() + " %";
			}
			else if(TypDevice == MirevelDeviceTyp.Stemax_TR_Astra)
            {
				byte rssiWithoutSign = (byte)rssi;

				// Values above 13 are clamped so the percentage never goes over 100. Example: raw
				// 7 gives 7*100/13 = 53 %.
				if (rssiWithoutSign > 13) rssiWithoutSign = 13;

				if (rssiWithoutSign > 0)
					return ((rssiWithoutSign * 100) / 13).ToString() + " %";
			}
			else if(rssi < 0)
            {
				return rssi.ToString() + " " + Application.Current.FindResource("leveldB").ToString();
			}

			// Unlike ConvNoiseToText, an unreadable value gives an empty string here, not the
			// "notDetermined" resource.
			return "";
		}

		/// <summary>
		/// Признак плохого сигнала
		/// </summary>
		/// <param name="rssi"></param>
		/// <returns></returns>
		public bool IsRssiBad(sbyte rssi)
		{
			// The "bad" thresholds match the 1-bar band of ConvRssiToSticks for each device type.
			// Elsewhere in this class, Pyronix 2-6 is the 1-bar band and Astra 1-3 is the 1-bar
			// band.
			if(TypDevice == MirevelDeviceTyp.Stemax_TR_Pyronix)
            {
				byte rssiWithoutSign = (byte)rssi;
				if (2 <= rssiWithoutSign && rssiWithoutSign <= 6)
				{
					return true;
				}
			}
			else if(TypDevice == MirevelDeviceTyp.Stemax_TR_Astra)
            {
				byte rssiWithoutSign = (byte)rssi;
				if (0 < rssiWithoutSign && rssiWithoutSign <= 3)
				{
					return true;
				}
			}
			else if(TypDevice == MirevelDeviceTyp.Mirag_GE_RX4_01)
            {
				if (rssi < -103)
				{
					return true;
				}
			}
            else
            {
				// This uses -100 for all other devices. Devices whose 1-bar band in
				// ConvRssiToSticks is below -110 are still flagged from -101 down.
				if (rssi < -100)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Признак, что уровень RSSI пригоден для вывода в диаграмму
		/// </summary>
		/// <param name="rssi"></param>
		/// <returns></returns>
		public bool IsRssiValidForGraph(sbyte rssi)
		{
			// Only raw values 0 and 1 are excluded for Pyronix. For other devices 0 means no
			// reading, so any other value, positive ones included, is plotted.
			if(TypDevice == MirevelDeviceTyp.Stemax_TR_Pyronix)
            {
				byte rssiWithoutSign = (byte)rssi;
				if (rssiWithoutSign == 0 || rssiWithoutSign == 1)
				{
					return false;
				}
			}
			else if (rssi == 0) return false;

			return true;
		}
	}
}
